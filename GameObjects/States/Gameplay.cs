/*
 * Runs a match of a falling-orb puzzle on 18 by 10 grids, either one player against a ComputerAI
 * or two players. It is an IGameState: Update returns the state to run next and Draw paints the
 * current stage. Update moves stage from Initialize (build everything) to Ready (wait for A,
 * reset) to Running, then on to Fireworks and GameOver, which hand over to the Menu state. A
 * landed piece is written into Fields, AreaCheck floods groups of nine or more matching orbs,
 * element handlers add nearby cells, and InformAnimationDone later removes them, collapses columns
 * and looks for chained groups. Gold earned from clears buys queue pieces whose price doubles with
 * repeated buying.
 */
using System;
using System.Timers;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Storage;
using DorteNia.Utilities;


namespace DorteNia.GameObjects.States
{
    /// <summary>
    /// Keeps both players' state in parallel arrays indexed 0 and 1. In single player only index 0
    /// of fields, clear lists and sprites is filled. The p, holdp and PieceQueue arrays still have
    /// two slots, but the second is left null.
    /// </summary>
    public class Gameplay : IGameState
    {
        private const int NUM_ROWS = 18;
        private const int NUM_COLS = 10;
        /// <summary>
        /// Smallest connected group, as counted by AreaCheck, that clears. It is used both when a
        /// piece lands and when previewing the glow for the falling piece.
        /// </summary>
        private const int NUM_SQUARES_NEEDED_FOR_CLEAR = 9;

        /// <summary>
        /// Counts frames whose graphics step was skipped because the game was running slowly.
        /// DoUpdateRunning traces it and resets it about once a second.
        /// </summary>
        int skips = 0;
        /// <summary>
        /// Set true at the end of the Initialize stage and false by CollectResources. While it is
        /// false, Update skips its input and pause handling, and Draw and UpdateTextsLists return
        /// at once.
        /// </summary>
        bool initialized = false;
        /// <summary>
        /// Flips on each hold and is true while holdp carries a piece set aside. Together with
        /// holdingLock it decides whether holdp is drawn and whether StartNewPieceFalling refills
        /// the next slot from it.
        /// </summary>
        private bool[] holdingPiece = new bool[2];
        /// <summary>
        /// Set by HoldPiece and cleared at every spawn, so a player can hold only once per falling
        /// piece.
        /// </summary>
        private bool[] holdingLock = new bool[2];
        /// <summary>
        /// Set on the receiving player after a Death purchase. While set, bought pieces stop
        /// recolouring queue slot 0 and go to later slots, and a spawn does not reset greed. It is
        /// cleared by a random refill of slot 0 in StartNewPieceFalling, by a new round, or by
        /// ElementLock(player, 0).
        /// </summary>
        private bool[] elementLock = new bool[2];
        /// <summary>
        /// Set when StartNewPieceFalling had to refill slot 0 with a random piece rather than a
        /// queued one. It is cleared at the start of each spawn and each round.
        /// </summary>
        private bool[] randomPieceInQueue = new bool[2];
        /// <summary>
        /// Pause state. Values 0 to 3 name the controller that paused, 5 is the start or resume
        /// countdown and 6 is normal play. 4 is what Ready sets just before PauseGame turns it into
        /// 5. Update returns early for any value below 6 except in GameOver.
        /// </summary>
        private int gamePausedInfo = 6;
        /// <summary>
        /// Purchases since this player's last spawn without elementLock. Divided by the greed
        /// period (5, or 7 for the handicap-favoured player), it is the exponent of the price
        /// multiplier. Its remainder sets the height of the greed indicator.
        /// </summary>
        public int[] numPiecesBoughtSinceRegularDrop = new int[2];
        /// <summary>
        /// Death pieces spawned in a row for this player, reset together with the greed counter.
        /// Each one adds a point to the score of a landing Death piece and 30 pixels to the death
        /// indicator.
        /// </summary>
        private int[] numConsecutiveDeathDrop = new int[2];
        /// <summary>
        /// Per player, the field cells that would clear if the falling piece dropped straight down
        /// from where it is. DrawSquares draws those cells glowing.
        /// </summary>
        private List<Point>[] GlowList = new List<Point>[2];
        /// <summary>
        /// Per player, every cell claimed by a group found in the current clear pass. AreaCheck
        /// refuses these cells, so a second orb of the same piece does not count the same group
        /// twice.
        /// </summary>
        private List<Point>[] AreaRemovalList = new List<Point>[2];
        /// <summary>
        /// Per player, the groups being cleared, keyed 0, 1, 2 in the order found, because each key
        /// is the Count at insertion. Each value holds two lists: [0] is the group's own cells and
        /// [1] the nearby cells its element handler added. Cleared after the animations finish.
        /// </summary>
        public Dictionary<int, List<Point>[]>[] ElementsClearListGroup = new Dictionary<int, List<Point>[]>[2];
        /// <summary>
        /// Base price per element index. Every live price table is this one scaled by a single
        /// power of two, so entry 0 divided by its base gives the greed multiple. For example, a
        /// table built with multiple 4 holds 4000000 there, and 4000000 / 1000000 = 4.
        /// </summary>
        private readonly int[] InitialElementalPieceCost = new int [] {1000000, 5, 5, 10, 20, 40, 10};
        //status
        private GameStates states;
        private GraphicsDevice graphics;

        //Graphics and Audio
        public Stage stage;

        //Text
        private TextHelper gameFont;
        private TextHelper gameFontLarge;
        private TextHelper buttonFont;
        
        //GFX
        private SquareDraw squareDraw;
        /// <summary>
        /// Runs the clear and firework animations. While it reports InProgress for a player, that
        /// player's piece is neither updated nor drawn.
        /// </summary>
        private ElementalAnimations eAnimations;
        private bool firsttime = true;
        /// <summary>
        /// Texts that rise and fade: the countdown, pause, level, greed and feat messages.
        /// UpdateTextsLists also reads finished countdown texts to drive the pause state.
        /// </summary>
        private System.Collections.Generic.List<DorteNia.Utilities.RisingText> RisingTexts;
        /// <summary>
        /// Texts that slide from one point to another, used for score gains and Death multipliers.
        /// </summary>
        private System.Collections.Generic.List<DorteNia.Utilities.ScrollingText> ScrollingTexts;

        //Data
        public GameData data;
        /// <summary>
        /// One shared generator for shapes, orb elements, texture variants and the random chances
        /// of music cues.
        /// </summary>
        private Random rand;

        //Sprites
        private SimpleSprite background;

        //Neons
        Effect neon;
        Texture2D neonborderfield;
        Texture2D neonborderqueue3;
        Texture2D neonborderlowerdata;
        Texture2D neonborderelement6;
        Texture2D neonborderupperdata;
        Texture2D neonborderlowerdatacomp;
        Texture2D neonborderlowerdata2;
        Texture2D neonbordertop2;
        /// <summary>
        /// Light colour passed to the neon shader. ChangeNeonColor flickers W within 150 to 255. X,
        /// Y and Z are swapped out only for the duration of DrawNeonTextureColor.
        /// </summary>
        Vector4 neonColor;
        
        /// <summary>
        /// One flag per tutorial message 0 to 7, set once that message has been shown so it does
        /// not repeat. Message 6 opens when messages 0 to 5 have all occurred.
        /// </summary>
        private bool[] tutorialEventOccured = new bool[8];
        /// <summary>
        /// Index of the tutorial message on screen, or -1 for none. While it is 0 or more in
        /// tutorial mode, Update returns before the game advances.
        /// </summary>
        private int tutorialEvent = -1;
        
        //orbs
        private SimpleSprite[] elementRedout;
        /// <summary>
        /// Twelve buy icons: slots 0 to 5 for player 1 and 6 to 11 for player 2, each showing
        /// element slot % 6 + 1. elementRedout holds the matching grey overlays. Only slots 0 to 5
        /// exist in single player.
        /// </summary>
        private Square[] elementBuy;
        private SimpleSprite[] goldBag;
        /// <summary>
        /// Column sprites whose drawn height DrawGameData crops each frame. The death column grows
        /// 30 pixels per consecutive Death piece. The greed column grows per purchase within the
        /// current greed period.
        /// </summary>
        private SimpleSprite[] deathIndicator;
        private SimpleSprite[] greedIndicator;

        //Fields & Pieces
        private Piece[] p;
        /// <summary>
        /// The piece set aside by HoldPiece, one per player.
        /// </summary>
        private Piece[] holdp;
        /// <summary>
        /// Three queue slots per player. Slot 0 is always active and spawns next. Slots 1 and 2
        /// become active only when purchases or Death pieces push pieces into them, and
        /// StartNewPieceFalling shifts them forward.
        /// </summary>
        internal Piece[][] PieceQueue;
        private int gamePausedTimeOut = 0;
        /// <summary>
        /// Indexed Fields[player][row][col], 18 rows by 10 columns with row 0 at the top. Each
        /// square's UpperLeft holds the row's pixel offset in X and the column's in Y. Drawing code
        /// therefore uses UpperLeft.Y for screen x and UpperLeft.X for screen y.
        /// </summary>
        internal Square[][][] Fields;
        /// <summary>
        /// Scratch grid into which GetGlowList copies a field and drops a copy of the falling
        /// piece, so the preview never touches the real field.
        /// </summary>
        private Square[][] testField;
        /// <summary>
        /// Groups found by CheckForNewArea since the last spawn. Each one adds 5 to the clear size
        /// returned; StartNewPieceFalling resets it.
        /// </summary>
        private int[] chaining = new int[2];
        /// <summary>
        /// Current per-player price table, indexed by element. It is replaced, not edited, when the
        /// greed multiple changes, and reset to the base table at an unlocked spawn.
        /// </summary>
        private int[][] ElementalPieceCost;

        //SFX
        private List<Cue> EffectsCues = new List<Cue>();

        public int NumRows
        {
            get { return NUM_ROWS; }
        }

        public int NumCols
        {
            get { return NUM_COLS; }
        }


        /// <summary>
        /// Returns group i's own cells for the animation code. It indexes the dictionary directly,
        /// so it throws KeyNotFoundException when no group i exists.
        /// </summary>
        public List<Point> AreaLocs(int player, int i)
        {
            return ElementsClearListGroup[player][i][0];
        }

        /// <summary>
        /// Returns group i's nearby cells: those its element handler added that are not part of any
        /// group.
        /// </summary>
        public List<Point> NearbyLocs(int player, int i)
        {
            return ElementsClearListGroup[player][i][1];
        }

        /// <summary>
        /// Setter and getter in one: 0 clears the lock, 1 sets it, and any other value only reads
        /// it. The current lock is returned in every case.
        /// </summary>
        public bool ElementLock(int player, byte value)
        {
            if (value == 0)
            {
                this.elementLock[player] = false;
            }
            if (value == 1)
            {
                this.elementLock[player] = true;
            }
            return this.elementLock[player];
        }
        /// <summary>
        /// Player 1's gold, read and written straight through data, the same value that purchases
        /// deduct from and DrawGameData shows.
        /// </summary>
        internal int CurrentGold1
        {

            get
            {
                return this.data.Gold[0];
            }
            set
            {
                this.data.Gold[0] = value;
            }
        }

        internal int CurrentGold2
        {

            get
            {
                return this.data.Gold[1];
            }
            set
            {
                this.data.Gold[1] = value;
            }
        }
        private Game1 game;

        /// <summary>
        /// Created only in single player, by the Initialize stage. Every use of it in this class is
        /// guarded by game.singlePlayer.
        /// </summary>
        private ComputerAI computerAI;
        #region Constructors
        //__________________________________________________________________________
        /// <summary>
        /// Constructor that takes the owning game.
        /// </summary>
        /// <param name="g">The game</param>
        public Gameplay(Game1 g)
        {
            this.game = g;
            rand = new Random();
            // Only the owner is stored here. stage starts at Initialize, so the first Update
            // builds fields, pieces and sprites before Draw does any work.
            stage = Stage.Initialize;
        }
        #endregion

        #region Abstract Method Implementations
        //__________________________________________________________________________
        public void Initialize(GameStates States, GraphicsDevice gd)
        {
            // Stores the state table and the device and creates the three fonts. Nothing else is
            // built until Update runs the Initialize stage.
            states = States;
            graphics = gd;
            

            // Initialize gfx
            this.gameFont = new TextHelper();
            this.gameFont.Initialize(game, game.ModeNineFont);
            this.gameFont.TextColor = Color.Yellow;
            this.gameFontLarge = new TextHelper();
            this.gameFontLarge.Initialize(game, game.TitleModeNineFont);
            this.buttonFont = new TextHelper();
            this.buttonFont.Initialize(game, game.XBoxButtonsFont);

        }
        /// <summary>
        /// Once initialized, each frame first checks controllers, sign-in and tutorial prompts; any
        /// of these can return another state or freeze play. Then the stage switch runs. The return
        /// value is the state the caller runs next: this, or the Menu state for pause, sign-out and
        /// game over.
        /// </summary>
        public IGameState Update(GameTime gametime, IGameState LastActiveState)
        {
            // Stays true only if every player in PlayersList is connected. The reconnect check
            // below relies on it.
            bool allInputsConnected = true;

            if (this.initialized)
            {
                // Check input buttons
                foreach (int playerNum in XBCInput.PlayersList())
                {
                    allInputsConnected = allInputsConnected && XBCInput.IsConnected(playerNum);
                    // Pause the game if something is disconnected.
                    if (!game.tutorialMode || tutorialEvent < 0)
                    {// Disable this code if in tutorial mode and displaying message
                        // A disconnect pauses only when the game is not already paused (states 5
                        // and 6). The controller recorded in gamePausedInfo is therefore the first
                        // one lost.
                        if (!XBCInput.IsConnected(playerNum) && this.gamePausedInfo > 4)
                        {
                            this.PauseGame(playerNum, true);
                        }
                        else if (Guide.IsVisible)
                        {
                            // The system guide overlay also pauses the game, recording the player
                            // being checked.
                            this.PauseGame(playerNum, true);
                        }
                    }
                    // Start through pause
                    if (XBCInput.IsActionTriggered(playerNum, "Start"))
                    {
                        // Start pauses the game under this player's index, switches the Menu to
                        // its pause screen and hands control to it. The stored index is what lets
                        // the reconnect check below resume with a countdown.
                        GC.Collect();
                        ((Menu)states[GameState.Menu]).CurrentScreen = Menu.Screens.Pause;
                        ((Menu)states[GameState.Menu]).titleBouncingText.Initialize(this.game, game.LargeModeNineFont);
                        game.MenuVisible = true;
                        PauseGame(playerNum, true);
                        return states[GameState.Menu];
                    }
                }

                // Reconnect
                if (allInputsConnected && gamePausedInfo < 4)
                {
                    // Any stored controller index (below 4) with all inputs connected goes through
                    // PauseGame with false. That sets 5 and starts the 'Starting in 3' countdown
                    // rather than resuming at once.
                    this.PauseGame(this.gamePausedInfo ,false);
                }
                // Check to ensure that if multiple controllers are needed they are all connected
                if (Gamer.SignedInGamers.Count < (game.singlePlayer ? 1 : 2))
                {
                    // Signed-in gamers plus players named 'Guest ' must reach the needed player
                    // count, 1 or 2. If they do not, the match is abandoned to the Title screen.
                    if ((XBCInput.Player1Name == "Guest " ? 1 : 0) + (XBCInput.Player2Name == "Guest " ? 1 : 0) +
                        Gamer.SignedInGamers.Count < (game.singlePlayer ? 1 : 2))
                    {
                        ((Menu)states[GameState.Menu]).CurrentScreen = Menu.Screens.Title;
                        ((Menu)states[GameState.Menu]).CollectGameplayInitializeMenu();
                        return states[GameState.Menu];
                    }
                }
                // Check to create note pane when gamer's profile change
                if (CheckAndPerformGamerStatusChange() != this)
                {
                    // A named player who is no longer signed in ends the match. stage goes back to
                    // Initialize so the next entry rebuilds everything.
                    this.stage = Stage.Initialize;
                    ((Menu)states[GameState.Menu]).CurrentScreen = Menu.Screens.Title;
                    ((Menu)states[GameState.Menu]).CollectGameplayInitializeMenu();
                    return states[GameState.Menu];
                }
                // In tutorial mode an open message blocks play until A is pressed. Returning this
                // inside the loop skips all later updating for the frame.
                if (game.singlePlayer && game.tutorialMode && tutorialEvent >= 0)
                {
                    foreach (int playerNum in XBCInput.PlayersList())
                    {
                        
                        // Continue past the tutorial message
                        if (XBCInput.IsActionTriggered(playerNum, "A"))
                        {
                            tutorialEvent = -1;
                            // End tutorial
                            if (tutorialEventOccured[6])
                            {
                                // Dismissing the final message clears flags 0 to 6 and leaves
                                // tutorial mode. The loop stops before the last index, so flag 7
                                // is left as it was.
                                for ( int i = 0; i < tutorialEventOccured.Length -1; i++)
                                {
                                    tutorialEventOccured[i] = false;
                                }
                                game.tutorialMode = false;
                                game.FirstTime = false;

                            }
                        }
                        if (tutorialEvent >= 0) return this;
                        
                    }
                }
                // Start tutorial over
                else if (tutorialEvent == 7 && game.singlePlayer && !game.tutorialMode && tutorialEvent >= 0)
                {
                    // Outside tutorial mode only message 7 (no purchases after 15 pieces) is
                    // shown. Y restarts the match in tutorial mode through the Title screen; A
                    // just dismisses the message.
                    foreach (int playerNum in XBCInput.PlayersList())
                    {

                        // Start game over
                        if (XBCInput.IsActionTriggered(playerNum, "Y"))
                        {
                            tutorialEvent = -1;
                            game.tutorialMode = true;
                            game.FirstTime = true;
                            stage = Stage.Initialize;
                            ((Menu)states[GameState.Menu]).CurrentScreen = Menu.Screens.Title;
                            ((Menu)states[GameState.Menu]).CollectGameplayInitializeMenu();
                            return states[GameState.Menu];

                        }
                        // Finish end without starting over
                        if (XBCInput.IsActionTriggered(playerNum, "A"))
                        {
                            tutorialEvent = -1;
                            
                        }
                        if (tutorialEvent >= 0) return this;

                    }
                }

                // Update Texts
                this.UpdateTextsLists(gametime.ElapsedGameTime.TotalMilliseconds);
                
                // Exit if game is paused
                if (this.gamePausedInfo < 6 && this.stage != Stage.GameOver)
                {
                    // Below 6 the game is paused or counting down, so play stops here. The rising
                    // texts were already updated above, which is what lets the countdown finish
                    // and call PauseGame to resume. GameOver is let through so its stage can hand
                    // over to the menu.
                    return this;
                }

                // TOTAL GAME TIME
                game.TotalGameTimeMs += gametime.ElapsedGameTime.TotalMilliseconds;
            }


            // Do individual updates
            switch (this.stage)
            {
                // Builds both players' objects, marks the state initialized, releases Menu
                // resources and sets the music. It also clears feat counters and, in single
                // player, creates the computer opponent and starts tutorial message 0 when
                // tutorial mode is on.
                case Stage.Initialize:
                    this.InitializePlayer1();

                    this.InitializePlayer2();

                    this.gamePausedInfo = 6;
                    this.initialized = true;
                    ((Menu)game.gameStates[GameState.Menu]).CollectResources();
                    GC.Collect();
                    // With Options[3] at 0 and the media player under game control, a cue already
                    // playing in slot 0 is restarted as 'BaseLine1' at volume 50. Otherwise any
                    // cue playing in slot 0 is stopped.
                    if (game.Options != null && game.Options[3] == 0 && Microsoft.Xna.Framework.Media.MediaPlayer.GameHasControl)
                    {
                        if (game.PlayingMusic != null && game.PlayingMusic[0].IsPlaying)
                        {
                            game.PlayingMusic[0].Stop(AudioStopOptions.Immediate);
                            game.PlayingMusic[0] = game.MSBank.GetCue("BaseLine1");
                            game.PlayingMusic[0].SetVariable("Volume", 50f);
                            game.PlayingMusic[0].Play();
                        }

                    }
                    else
                    {
                        if (game.PlayingMusic != null && game.PlayingMusic[0].IsPlaying)
                        {
                            game.PlayingMusic[0].Stop(AudioStopOptions.Immediate);
                        }
                    }

                    // Forty fresh feat counters per player for each match. Index 20 counts settled
                    // pieces, 21 to 26 count purchases per element, 27 and 28 count clearing
                    // landings and cleared squares, and 29 counts wins.
                    game.FeatCounts[0] = new int[40];
                    // A tutorial message left by an earlier match would hide the scores.
                    tutorialEvent = -1;
                    if (!this.game.singlePlayer)
                    {
                        game.FeatCounts[1] = new int[40];
                    }
                    else
                    {
                        computerAI = new ComputerAI(game, this);
                        if (game.tutorialMode)
                        {
                            tutorialEvent = 0;
                            tutorialEventOccured[0] = true;
                            // Marks only message 0 as shown and clears flags 1 to 6; the loop
                            // stops before the last flag.
                            for ( int i = 1; i < tutorialEventOccured.Length - 1; i++)
                            {
                                tutorialEventOccured[i] = false;
                            }
                        }
                    }
                    this.stage = Stage.Ready;
                    break;

                // Player 1's A always starts the round; player 2's A counts only in two-player
                // mode.
                case Stage.Ready:
                    // START
                    if (XBCInput.IsActionTriggered((int)XBCInput.Player1, "A")
                        || !game.singlePlayer && XBCInput.IsActionTriggered((int)XBCInput.Player2, "A"))
                    {
                        if (this.game.singlePlayer)
                        {
                            this.computerAI.Initialize();
                        }
                        // Order matters. Fields are emptied and data reset (gold and prices)
                        // before the overlays and pieces are refreshed. gamePausedInfo is set to 4
                        // before PauseGame so that the call steps it to 5.
                        this.ClearField();
                        this.DataReset();
                        // In single-player mode 2 the newest GoldRushGold slot is seeded with the
                        // starting gold.
                        if (game.singlePlayer && game.singlePlayerMode == 2)
                            game.GoldRushGold[0] = data.Gold[0];
                        this.UpdateRedout();
                        ResetPieces();
                        // Setting 4 and then calling PauseGame with pause false moves the state to 5
                        // and queues "Starting in 3". Play begins when the "Starting in 1" text
                        // ends.
                        this.gamePausedInfo = 4;  // Forces the countdown before start
                        this.PauseGame(6, false);

                        // Resets per-player round state: feat counters, chain count, the base fall
                        // speed of 2 (which UpdateScores raises at each level), animation
                        // resources, pending clears, the Death lock and the random-refill flag.
                        for (int player = 0; player < XBCInput.PlayersList().Count; player++)
                        {
                            game.FeatCounts[player] = new int[40];
                            chaining[player] = 0;
                            p[player].Velocity = 2f;
                            eAnimations.CollectResources(player);
                            AreaRemovalList[player].Clear();
                            ElementsClearListGroup[player].Clear();
                            elementLock[player] = false;
                            this.randomPieceInQueue[player] = false;


                        }
                        // The game clock restarts here, so the DoUpdateRunning pacing and the
                        // GoldRushGold history begin from zero each round.
                        game.TotalGameTimeMs = 0.0;
                        this.stage = Stage.Running;
                    }
                    break;

                case Stage.Running:
                    this.DoUpdateRunning(gametime);
                    break;

                // Two-player games, and single-player mode 0 while fireworks remain, animate
                // fireworks for the winner. The winner is player 1 when their counter 29 is set,
                // otherwise player 2. Every other case moves straight to GameOver.
                case Stage.Fireworks:
                     if (!game.singlePlayer || (game.singlePlayerMode == 0 && !eAnimations.FireworksDone))
                    {
                        // Update fireworks in the winner's domain
                        this.eAnimations.UpdateFireworks(gametime.ElapsedGameTime.Milliseconds, game.FeatCounts[0][29] > 0 ? 0 : 1);
                    }
                    else
                    {
                        this.stage = Stage.GameOver;
                    }
                    if (eAnimations.FireworksDone)
                        this.stage = Stage.GameOver;
                    break;

                case Stage.GameOver:
                    // Start sets stage back to Ready for the next entry. The Menu's GameOver
                    // screen is returned on every GameOver frame either way.
                    foreach (int playerNum in XBCInput.PlayersList())
                    {
                        XBCInput.PlayerNumber(playerNum);
                        // START
                        if (XBCInput.IsActionTriggered(playerNum, "Start"))
                        {
                            this.stage = Stage.Ready;
                        }
                    }
                    ((Menu)this.states[GameState.Menu]).CurrentScreen = Menu.Screens.GameOver;
                    return this.states[GameState.Menu];
            }
            return this;
        }

        /// <summary>
        /// Advances one frame of play. First a throttled graphics and computer-opponent step runs,
        /// then each player's purchases, piece movement and animation, then the buy overlays.
        /// </summary>
        private void DoUpdateRunning(GameTime gametime)
        {
            double gametimeMili = gametime.ElapsedGameTime.TotalMilliseconds;
            // data.Gametime is in seconds; it feeds the on-screen clock and the ten-minute feat.
            data.Gametime += (float)(gametimeMili / 1000.0);
            // GFX section of update
            if (this.game.TotalGameTimeMs % 100 < 16)
            {
                // Only frames starting in the first 16 ms of each 100 ms of game time reach here;
                // with frames of about 16 ms, that is about once per 100 ms. When the game is
                // running slowly, the block runs only while skips % 3 is 2, and other frames
                // increment skips instead.
                if (!gametime.IsRunningSlowly || skips % 3 == 2)
                {
                    if (game.singlePlayer)
                    {
                        computerAI.Update(gametimeMili);
                    }
                    // Redo Gfx for Element Buy Options
                    UpdateElementBuyGfx();


                    // Update Orbs
                    foreach (int playerNum in XBCInput.PlayersList())
                    {
                        int player = XBCInput.PlayerNumber(playerNum);
                        for (int r = 0; r < NUM_ROWS; r++)
                        {
                            for (int c = 0; c < NUM_COLS; c++)
                            {
                                if (!this.Fields[player][r][c].IsEmpty)
                                {
                                    // Advances each orb's animation frame, wrapping at the
                                    // element's frame count.
                                    this.Fields[player][r][c].PicIndex += 1;
                                    
                                    // Elements numbered below 4 have 4 frames, Death 3, Quake 2
                                    // and any other element 4. For example, a Death orb on frame 2
                                    // goes to 3 % 3 = 0.
                                    this.Fields[player][r][c].PicIndex =
                                        this.Fields[player][r][c].PicIndex % (
                                        (int)this.Fields[player][r][c].Element < 4 ? 4
                                        : this.Fields[player][r][c].Element == Element.Elements.Death ? 3 : this.Fields[player][r][c].Element == Element.Elements.Quake ? 2 : 4);  // Check for quake, only 2 pics

                                }
                                
                            }
                        }
                        this.p[player].UpdateGfx();
                        if (this.holdingLock[player] || this.holdingPiece[player])
                        {
                            this.holdp[player].UpdateGfx();
                        }
                        // Only active queue slots animate; inactive slots 1 and 2 hold placeholder
                        // pieces.
                        for (int piece = 0; piece < 3; piece++)
                        {
                            if (this.PieceQueue[player][piece].IsInQueueAndActive)
                            {
                                this.PieceQueue[player][piece].UpdateGfx();
                            }
                        }
                    }

                    if (game.singlePlayer && game.singlePlayerMode == 2)
                    {
                        // Every 2 seconds of game time the 11-entry GoldRushGold history shifts
                        // one place older, dropping the oldest entry. Slot 0 always mirrors
                        // current gold.
                        if (game.TotalGameTimeMs % 2000 < 16)
                        {
                            for (int i = 10; i > 0; i--)
                                game.GoldRushGold[i] = game.GoldRushGold[i - 1];

                        }
                        game.GoldRushGold[0] = data.Gold[0];
                    }


                }
                else
                {
                    skips++;
                    // About once per second the skip count is written to the trace and reset.
                    if (game.TotalGameTimeMs % 1000 < 16)
                    {
                        System.Diagnostics.Trace.WriteLine("Time: " + game.TotalGameTimeMs + " Skips: " + skips.ToString());
                        skips = 0;
                    }
                }
                
                
            }

            //  Pieces, Animations, Area Clear
            foreach (int playerNum in XBCInput.PlayersList())
            {
                // Purchases are handled per player before the piece moves, so a piece bought this
                // frame can already be in the queue when the piece settles.
                int player = XBCInput.PlayerNumber(playerNum);
                // Check for pieces available for buying
                Element.Elements nextElement = this.PieceQueue[player][0].UpdateQueue0();
                // UpdateQueue0 gives this frame's element for slot 0. Death takes the branch below
                // that targets the opponent. None maps to cost entry 0, at least 1000000, so it
                // fails this test unless gold reaches that amount, and AddElementToQueue refuses
                // it anyway.
                if (this.data.Gold[player] >= this.CostForElement(player, nextElement) && nextElement != Element.Elements.Death)
                {
                    if (this.AddElementToQueue(player, nextElement))
                    {
                        // Gold is taken only after the queue accepted the piece, at the current
                        // greed-scaled price.
                        this.data.Gold[player] -= ElementalPieceCost[player][(int)nextElement];
                        // When AddElementToQueue shifted the whole queue it already decremented
                        // this counter, so that purchase leaves the count unchanged.
                        this.numPiecesBoughtSinceRegularDrop[player]++;
                        // Counters 21 and up count purchases per element, at 20 plus the element's
                        // index.
                        game.FeatCounts[player][20 + (int)nextElement]++;
                        // The handicap-favoured player (Handicap below 0 for player 1, above 0 for
                        // player 2) gets a greed period of 7 instead of 5.
                        int subHandicap = game.Handicap < 0 && player == 0 || game.Handicap > 0 && player == 1 ? 2 : 0;
                        // A purchase that completes a period raises the multiple and runs the
                        // greed effects. With period 5, the 5th purchase gives 2^(5/5) = x2 and
                        // the 10th gives x4.
                        if (numPiecesBoughtSinceRegularDrop[player] % (5 + subHandicap) == 0)
                        {
                            this.PerformGreedEffects(player);
                        }
                        else
                        {
                            // Between periods the multiple is recomputed, and the table is rebuilt
                            // only if it differs from the current one, read back from entry 0. For
                            // example, purchases 6 to 9 with period 5 give 2^1 = 2, the same as
                            // after the 5th, so nothing changes.
                            int greedMultiple = (int)Math.Pow(2.0, numPiecesBoughtSinceRegularDrop[player] / (5 + subHandicap));
                            if (greedMultiple != ElementalPieceCost[player][0] / InitialElementalPieceCost[0])
                            {
                                int[] tempCosts = new int[7];
                                for (int i = 0; i < 7; i++)
                                    tempCosts[i] = InitialElementalPieceCost[i] * greedMultiple;
                                // In trial mode, element index 4 stays priced out of reach after
                                // every rebuild.
                                if (Guide.IsTrialMode)
                                {
                                    tempCosts[4] = 9999999;
                                }
                                ElementalPieceCost[player] = tempCosts;
                            }
                            this.PerformBuyEffects(player);
                        }
                        // A bought Acid piece has a one-in-two chance of cueing music list entry 3
                        // in slot 4.
                        if (nextElement == Element.Elements.Acid && rand.Next(2) == 0)
                        {
                            this.CueMusic(4, 3);
                        }

                    }
                }
                else if (nextElement == Element.Elements.Death)
                {
                    // The Death price doubles for each Death already waiting in the opponent's
                    // queue. Slot 0 always counts; slots 1 and 2 count only when active. In single
                    // player the computer's NumBoughtLast7 takes the place of that count.
                    int numOfBoughtPiecesByOpponent;
                    if (!game.singlePlayer)
                    {
                        numOfBoughtPiecesByOpponent = (this.PieceQueue[1 - player][0].ElementEnumNum(0) == Element.Elements.Death ? 1 : 0) +
                            ((this.PieceQueue[1 - player][1].IsInQueueAndActive && this.PieceQueue[1 - player][1].ElementEnumNum(0) == Element.Elements.Death ? 1 : 0) +
                            (this.PieceQueue[1 - player][2].IsInQueueAndActive && this.PieceQueue[1 - player][2].ElementEnumNum(0) == Element.Elements.Death ? 1 : 0));
                    }
                    else
                    {
                        numOfBoughtPiecesByOpponent = computerAI.NumBoughtLast7;
                    }
                    // The && means AddDeathToQueue is called only when the player can pay. For
                    // example, two Deaths already queued make the price 2^2 = 4 times the table
                    // price.
                    if (this.data.Gold[player] >= this.CostForElement(player, nextElement) * (int)Math.Pow(2, numOfBoughtPiecesByOpponent)
                        && this.AddDeathToQueue(1 - player, nextElement))
                    {
                        // Locks the receiver, so their next spawn does not reset greed and their
                        // own purchases stop recolouring slot 0.
                        elementLock[1 - player] = true;
                        int deathMult = (int)Math.Pow(2, numOfBoughtPiecesByOpponent);
                        this.data.Gold[player] -= ElementalPieceCost[player][(int)nextElement] * deathMult;
                        this.numPiecesBoughtSinceRegularDrop[player]++;
                        game.FeatCounts[player][20 + (int)nextElement]++;
                        int subHandicap = game.Handicap < 0 && player == 0 || game.Handicap > 0 && player == 1 ? 2 : 0;
                        if (this.numPiecesBoughtSinceRegularDrop[player] % (5 + subHandicap) == 0)
                        {
                            this.PerformGreedEffects(player);
                        }
                        else
                        {
                            int greedMultiple = (int)Math.Pow(2.0, numPiecesBoughtSinceRegularDrop[player] / (5 + subHandicap));
                            if (greedMultiple != ElementalPieceCost[player][0] / InitialElementalPieceCost[0])
                            {
                                int[] tempCosts = new int[7];
                                for (int i = 0; i < 7; i++)
                                    tempCosts[i] = InitialElementalPieceCost[i] * greedMultiple;
                                if (Guide.IsTrialMode)
                                {
                                    tempCosts[4] = 9999999;
                                }
                                ElementalPieceCost[player] = tempCosts;
                            }
                            this.PerformBuyEffects(player);
                        }


                        // Update Deaths
                        if (deathMult > 1)
                        {
                            // A Death bought at a multiple above 1 shows that multiple beside the
                            // buyer's queue.
                            this.PerformDeathGreedEffects(player, deathMult);
                        }
                        // A bought Death has a one-in-five chance of cueing music list entry 2 in
                        // slot 4.
                        if (rand.Next(5) == 0)
                        {
                            this.CueMusic(4, 2);
                        }
                    }

                }

                // Update piece If no animation is happening
                if (!this.eAnimations.InProgress(player))
                {
                    // Pieces stay frozen while a clear animation runs for that player.
                    this.p[player].Update(gametimeMili);
                }
                
                // Update animation if in progress
                if (this.eAnimations.InProgress(player))
                {
                    // Player 2's elapsed time is passed negated; the sign is the only player
                    // information this call carries.
                    this.eAnimations.Update(player == 0 ? gametimeMili : -1.0 * gametimeMili);
                }
                else if (this.p[player].ChangedColumn)
                {
                    // With no animation running, a column change recomputes the glow preview once,
                    // and the flag is cleared so it is not recomputed every frame.
                    GlowList[player] = GetGlowList(player);
                    p[player].ChangedColumn = false;
                }

            }

            // Update Gold Bag Redout
            this.UpdateGoldBag();
        }

        /// <summary>
        /// Starts music list entry sound in slot at volume 50, only when music is on and the slot
        /// is empty or finished, so a cue already playing there is never cut off.
        /// </summary>
        private void CueMusic(int slot, int sound)
        {
            // Options[3] == 0 means music is off.
            if (game.Options[3] == 0) return;  // Music off, don't cue

            if ((game.PlayingMusic[slot] == null) || (!game.PlayingMusic[slot].IsPlaying))
            {
                game.PlayingMusic[slot] = game.MSBank.GetCue(game.MusicList[sound]);
                this.game.PlayingMusic[slot].SetVariable("Volume", 50f);
                game.PlayingMusic[slot].Play();
            }
        }
        private void PerformDeathGreedEffects(int player, int deathMult)
        {

            // Shows 'X' and the Death multiple. Its start and end points are equal, so the text
            // stays in place for its 1000 ms.
            ScrollingText text = new ScrollingText();
            text.Initialize(this.game, this.game.ModeNineFont);

            // Player 2's text sits 38 pixels left of the right edge of their queue; player 1's
            // sits 38 pixels left of their queue.
            int startX = game.OffsetX_TitleSafeAreaLeft + (player > 0 ? game.OffsetX_Player2QueueP + game.OffsetX_QueueWidth - 38 : game.OffsetX_QueueP - 38);
            int startY = game.OffsetY_TitleSafeAreaTop + 15;
            text.StartScrollingText("X" + deathMult.ToString() + " ", startX, startY, startX, startY, Color.Silver, 1000);
            ScrollingTexts.Add(text);
        }

        /// <summary>
        /// Steps every buy icon through 4 animation frames. Slot s shows element s + 1 for player 1
        /// and s - 6 + 1 for player 2, whose icons exist only in two-player mode.
        /// </summary>
        private void UpdateElementBuyGfx()
        {
            for (int element = 0; element < 6; element++)  // Player One
            {
                elementBuy[element].PicIndex = (elementBuy[element].PicIndex + 1) % 4;
                elementBuy[element].SetNewTexture((Element.Elements)(element + 1), elementBuy[element].PicIndex);
            }
            if (!this.game.singlePlayer)
            {
                for (int element = 6; element < 12; element++)
                {
                    elementBuy[element].PicIndex = (elementBuy[element].PicIndex + 1) % 4;
                    elementBuy[element].SetNewTexture((Element.Elements)(element - 6 + 1), elementBuy[element].PicIndex);
                }
            }

        }

        private IGameState CheckAndPerformGamerStatusChange()
        {
            // Builds a PlayerIndex-to-gamertag map of signed-in gamers; a later gamer with the
            // same index replaces an earlier one. The do-while runs only when at least one gamer
            // is signed in.
            int i = 0;
            Dictionary<PlayerIndex, string> gamerList = new Dictionary<PlayerIndex, string>();
            if (Gamer.SignedInGamers.Count > 0)
            {
                do
                {
                    if (gamerList.ContainsKey(Gamer.SignedInGamers[i].PlayerIndex))
                    {
                        gamerList.Remove(Gamer.SignedInGamers[i].PlayerIndex);
                    }
                    gamerList.Add(Gamer.SignedInGamers[i].PlayerIndex, Gamer.SignedInGamers[i].Gamertag);
                    i++;
                } while (i < Gamer.SignedInGamers.Count);
            }

            // A player named 'Guest ' needs no signed-in profile. Any other player 1 whose index
            // is missing from the map sends the match back to the menu, and so does player 2 in
            // two-player mode.
            if (!gamerList.ContainsKey(XBCInput.Player1) && XBCInput.Player1Name != "Guest ")
            {
                // Gamer P1 is gone, return to menu
                return this.states[GameState.Menu];
            }
            if (!game.singlePlayer && !gamerList.ContainsKey(XBCInput.Player2) && XBCInput.Player2Name != "Guest ")
            {
                // Gamer P2 is gone, return to menu
                return this.states[GameState.Menu];
            }

            return this;

        }

        /// <summary>
        /// Advances rising and scrolling texts and acts on rising texts that have ended. Each
        /// finished countdown text starts the next, 'Starting in 1' ends the pause, and a finished
        /// greed text can open tutorial message 5. Only one finished text from each list is removed
        /// per call; others wait for later calls.
        /// </summary>
        private void UpdateTextsLists(double ElapsedMilliseconds)
        {
            // RisingTexts is created in the Initialize stage, so nothing here runs before it
            // exists.
            if (!this.initialized || this.RisingTexts == null)
            {
                return;
            }

            // Update Lists:
            int nextCountdown = 0;
            RisingText finishedRisingText = null;
            
            // An InvalidOperationException raised while walking RisingTexts, such as from a change
            // to the list during the loop, ends this pass quietly. The removal and the next
            // countdown text below still follow.
            try
            {
                if (RisingTexts.Count > 0)
                {
                    foreach (RisingText text in RisingTexts)
                    {
                        if (!text.MoveEnded)
                        {
                            text.Update(ElapsedMilliseconds);
                        }
                        else
                        {
                            finishedRisingText = text;
                            if (text.Text == "Starting in 3")
                            {
                                nextCountdown = 2;
                            }
                            if (text.Text == "Starting in 2")
                            {
                                nextCountdown = 1;
                            }
                            // When 'Starting in 1' finishes, PauseGame is called with false from
                            // state 5, which sets 6 and lets play run.
                            if (text.Text == "Starting in 1")
                            {
                                PauseGame(4, false);
                            }
                            if (text.Text.Contains("Greed") && game.singlePlayer && game.tutorialMode && !tutorialEventOccured[5])
                            {
                                tutorialEvent = 5;
                                tutorialEventOccured[5] = true;
                            }
                        }
                    }
                    

                }
            }
            catch (InvalidOperationException)
            {
            }
            // The finished text is removed only after the loop, because a List cannot change while
            // it is being enumerated.
            if (finishedRisingText != null)
                RisingTexts.Remove(finishedRisingText);
            // Replace Number With nextCountdown
            if (nextCountdown > 0)
            {
                // The countdown is a chain of 1000 ms texts: 3 ends and starts 2, then 2 ends and
                // starts 1.
                StartNewRisingText("Starting in " + nextCountdown.ToString(), -75, 0, Color.White, 1000);
            }

            ScrollingText finishedScrollingText = null;
            foreach (ScrollingText scrollText in ScrollingTexts)
            {
                if (!scrollText.MoveEnded)
                {
                    scrollText.Update(ElapsedMilliseconds);
                }
                else
                {
                    finishedScrollingText = scrollText;
                }
            }
            if (finishedScrollingText != null)
                ScrollingTexts.Remove(finishedScrollingText);
            
        }

        /// <summary>
        /// Plays the purchase sound and keeps the cue, so StartNewPieceFalling can dispose of it
        /// once it stops.
        /// </summary>
        public void PerformBuyEffects(int player)
        {
  
            Cue buyCue = game.ESBank.GetCue("sound70");
            buyCue.Play();
            this.EffectsCues.Add(buyCue);
        }

        /// <summary>
        /// Rebuilds the player's price table at the new greed multiple. When fewer than 8 rising
        /// texts are active, it also shows 'Greed Cost X' with the multiple on the player's side,
        /// plays the greed cue and runs the controller motors harder for larger multiples.
        /// </summary>
        private void PerformGreedEffects(int player)
        {

            float subHandicap = game.Handicap < 0 && player == 0 || game.Handicap > 0 && player == 1 ? 2 : 0;
            // Float division then truncation gives the period count. For example, 10 purchases
            // with period 5 give 2, so the multiple is 2^2 = 4; with period 7, 14 purchases give
            // the same.
            int greedMultiple = (int)Math.Pow(2.0, (int)(numPiecesBoughtSinceRegularDrop[player] / (5f + subHandicap)));
            int[] tempCosts = new int[7];
            for (int i = 0; i < 7; i++)
                tempCosts[i] = InitialElementalPieceCost[i] * greedMultiple;
            if (Guide.IsTrialMode)
            {
                tempCosts[4] = 9999999;
            }
            ElementalPieceCost[player] = tempCosts;
            if (this.RisingTexts.Count < 8)
            {
                // (player - 0.5) * 700 gives -350 for player 1 and 350 for player 2, before the
                // extra -30.
                StartNewRisingText(" Greed \nCost X"+greedMultiple.ToString(), ((int)((player - 0.5f) * 700)) - 30, -50, Color.Red, 1000);

                RisingText text = new RisingText();
                text.Initialize(this.game, this.game.ModeNineFont);
                Cue greedCue = game.ESBank.GetCue("greed");
                greedCue.Play();
                this.EffectsCues.Add(greedCue);
                // Motor strength grows with the multiple and is capped. x2 gives 0.4 and 0.2 with
                // a last argument of 400; x10 and above give 1.2 and 1.0.
                XBCInput.StartMotorsQueue(XBCInput.PlayerIndexNum(player), Math.Min(1.0f, greedMultiple / 10.0f) + .2f, Math.Min(1.0f, greedMultiple / 10.0f), greedMultiple * 100 + 200);
            }
            
        }

        // Stuff for starting/Ready mode
        private void ResetPieces()
        {
            // Reset All Pieces
            foreach (int playerNum in XBCInput.PlayersList())
            {
                // Gives each player a fresh random falling piece and next piece, clears any hold
                // and deactivates queue slots 1 and 2.
                int player = XBCInput.PlayerNumber(playerNum);
                Element.Elements[] elements = new Element.Elements[4];
                for (int element = 0; element < 4; element++)
                {
                    // Each orb's element comes from Piece.RandElement applied to a number drawn
                    // from 0 to 49.
                    elements[element] = Piece.RandElement(rand.Next(0, 50));
                }
                this.p[player].Reset((Piece.Shapes)rand.Next(0, 7), elements);
                this.holdingPiece[player] = false;
                this.holdingLock[player] = false;

                for (int element = 0; element < 4; element++)
                {
                    elements[element] = Piece.RandElement(rand.Next(0, 50));
                }
                this.PieceQueue[player][0].Reset((Piece.Shapes)rand.Next(0, 7), elements);
                this.PieceQueue[player][0].IsInQueueAndActive = true;
                for (int piece = 1; piece < 3; piece++)
                {
                    this.PieceQueue[player][piece].IsInQueueAndActive = false;
                }
            }
        }

        /// <summary>
        /// Puts a bought piece of four orbs of one element into this player's queue. It returns
        /// false only for None or Death. Queued Death pieces decide the placement first; with none
        /// queued, elementLock and which slots are active choose how slot 0 is replaced or pushed
        /// back.
        /// </summary>
        private bool AddElementToQueue(int player, Element.Elements element)
        {
            // Ensures not death, see AddDeathToQueue()
            if (element == Element.Elements.None || element == Element.Elements.Death) return false;
            // Determine Option.
            int pieceToSwapWith = 3; // replace all
            int firstDeathSlot = 3;
            // pieceToSwapWith: 0 overwrites the next piece, 1 inserts at slot 1, 2 inserts at slot
            // 2, 3 shifts every slot back. elementLock and which slots are active decide which one
            // applies.
            if (!elementLock[player])
            {
                pieceToSwapWith = 0;  // replace next
            }
            else if (!PieceQueue[player][1].IsInQueueAndActive)
            {
                pieceToSwapWith = 1; // replace element 2
            }
            else if (!PieceQueue[player][2].IsInQueueAndActive)
            {
                pieceToSwapWith = 2; // replace element 3
            }

            // Find the first Death piece in the queue
            for (int p = 2; p >= 0; p--)
            {
                // Scanning from slot 2 down to 0 leaves firstDeathSlot at the lowest active slot
                // holding a Death, or at 3 for none.
                if ((this.PieceQueue[player][p].ElementEnums[0] == Element.Elements.Death && this.PieceQueue[player][p].IsInQueueAndActive))
                {
                    firstDeathSlot = p;
                }
            }
            // Give space to welcome the new piece.
            if (firstDeathSlot == 0)
            {
                // With a Death in slot 0, slot 1 moves to slot 2 (only if active, overwriting slot
                // 2) and slot 0 moves to 1. The new piece takes slot 0 with a random shape,
                // pushing the Death back.
                if (this.PieceQueue[player][1].IsInQueueAndActive)
                {

                    this.PieceQueue[player][2].Reset(PieceQueue[player][1].Shape, PieceQueue[player][1].ElementEnums);
                    this.PieceQueue[player][2].IsInQueueAndActive = PieceQueue[player][1].IsInQueueAndActive;
                    
                }
                PieceQueue[player][1].Reset(PieceQueue[player][0].Shape, PieceQueue[player][0].ElementEnums);
                PieceQueue[player][1].IsInQueueAndActive = true;
                this.PieceQueue[player][0].Reset((Piece.Shapes)rand.Next(0, 7), 
                    new Element.Elements[]{element,element,element,element});
            }
            else if (firstDeathSlot == 1)
            {
                // With the first Death in slot 1, it moves to slot 2 and the new piece takes slot
                // 1 ahead of it; slot 0 is untouched.
                this.PieceQueue[player][2].Reset(PieceQueue[player][1].Shape, PieceQueue[player][1].ElementEnums);
                PieceQueue[player][2].IsInQueueAndActive = true;

                this.PieceQueue[player][1].Reset((Piece.Shapes)rand.Next(0, 7),
                    new Element.Elements[] { element, element, element, element });
            }
            else if (firstDeathSlot == 2)
            {
                // A Death only in slot 2 has its orbs replaced by the bought element, keeping its
                // shape.
                this.PieceQueue[player][2].Reset(PieceQueue[player][2].Shape, 
                    new Element.Elements[] { element, element, element, element });
            }
            else
            {
                // Unlocked: slot 0 keeps its shape, and all four orbs become the bought element.
                if (pieceToSwapWith == 0)  // replace next piece
                {
                    this.PieceQueue[player][0].Reset(PieceQueue[player][0].Shape,
                    new Element.Elements[] { element, element, element, element });

                }
                else if (pieceToSwapWith == 1)  // push next piece to slot 2
                {
                    // Slot 0's orbs move to slot 1 with a new random shape, and slot 0 is
                    // recoloured.
                    this.PieceQueue[player][1].Reset((Piece.Shapes)rand.Next(0,7), PieceQueue[player][0].ElementEnums);
                    this.PieceQueue[player][1].IsInQueueAndActive = true;
                    this.PieceQueue[player][0].Reset(PieceQueue[player][0].Shape,
                    new Element.Elements[] { element, element, element, element });
                }
                else if (pieceToSwapWith == 2)
                {
                    // Piece Flood options
                    this.PieceQueue[player][2].Reset((Piece.Shapes)rand.Next(0, 7), PieceQueue[player][1].ElementEnums);
                    // Slot 1's orbs move to slot 2 with a new shape, slot 0's orbs move to slot 1
                    // keeping slot 1's shape, and slot 0 is recoloured.
                    this.PieceQueue[player][2].IsInQueueAndActive = true;
                    this.PieceQueue[player][1].Reset(PieceQueue[player][1].Shape, PieceQueue[player][0].ElementEnums);
                    this.PieceQueue[player][1].IsInQueueAndActive = true;
                    this.PieceQueue[player][0].Reset(PieceQueue[player][0].Shape,
                    new Element.Elements[] { element, element, element, element });
                }
                else if (pieceToSwapWith == 3)
                {
                    // Shift all pieces over 1
                    for (int i = 2; i > 0; i--)
                    {
                        // Copying from slot 2 downward keeps each source unread-over: slot 2 is
                        // lost, 1 moves to 2 and 0 moves to 1 before slot 0 gets the new piece.
                        PieceQueue[player][i].Reset(PieceQueue[player][i - 1].Shape, PieceQueue[player][i - 1].ElementEnums);
                    }
                    this.PieceQueue[player][0].Reset((Piece.Shapes)rand.Next(0, 7), 
                        new Element.Elements[] { element, element, element, element });
                    // Cancels the caller's increment, so a shift-all purchase does not advance
                    // greed.
                    this.numPiecesBoughtSinceRegularDrop[player]--;
                }
            }
            
            return true;
        }
        /// <summary>
        /// Places a Death piece in the receiving player's queue; the caller passes the opponent.
        /// Returns false when the queue cannot take it, in which case the caller takes no gold.
        /// </summary>
        public bool AddDeathToQueue(int player, Element.Elements element)
        {
            // Ensures is death, see AddElementToQueue()
            if (element != Element.Elements.Death) return false;
            // In single player the computer decides for itself whether it accepts a Death. When
            // player 1 receives one in tutorial mode, the first time opens message 2.
            if (game.singlePlayer)
            {
                if (player == 1)
                {
                    return this.computerAI.AttemptAddDeath();
                }
                else if (game.tutorialMode)
                {
                    if (!tutorialEventOccured[2])
                    {
                        tutorialEventOccured[2] = true;
                        tutorialEvent = 2;
                    }

                }
            }
            // Determine Option.
            int pieceToSwapWith = 3; // replace all
            int firstDeathSlot = 3;
            // When unlocked with no Death in slot 0, slot 0 is recoloured. Otherwise the first
            // inactive slot, 1 then 2, receives a new Death with a random shape.
            if (!elementLock[player] && this.PieceQueue[player][0].ElementEnums[0] != Element.Elements.Death)
            {
                pieceToSwapWith = 0;  // replace next
            }
            else if (!PieceQueue[player][1].IsInQueueAndActive)
            {
                pieceToSwapWith = 1; // replace element 2
            }
            else if (!PieceQueue[player][2].IsInQueueAndActive)
            {
                pieceToSwapWith = 2; // replace element 3
            }

            // Find the first Death piece in the queue
            for (int p = 2; p >= 0; p--)
            {
                if ((this.PieceQueue[player][p].ElementEnums[0] == Element.Elements.Death && this.PieceQueue[player][p].IsInQueueAndActive))
                {
                    firstDeathSlot = p;
                }
            }
            
            // Give space to welcome the new piece.
            if (pieceToSwapWith == 0)  // replace next piece
            {
                    this.PieceQueue[player][0].Reset(PieceQueue[player][0].Shape,
                    new Element.Elements[] { element, element, element, element });
                

            }
            else if (pieceToSwapWith == 1)  // add as piece 2
            {
                    this.PieceQueue[player][1].Reset((Piece.Shapes)rand.Next(0,7), new Element.Elements[] { element, element, element, element });
                    this.PieceQueue[player][1].IsInQueueAndActive = true;

            }
            else if (pieceToSwapWith == 2)
            {
                    // Piece Flood options
                    this.PieceQueue[player][2].Reset((Piece.Shapes)rand.Next(0, 7), new Element.Elements[] { element, element, element, element });
                    this.PieceQueue[player][2].IsInQueueAndActive = true;

            }
            else
            {
                // With all three slots active: no Death queued recolours slot 2, and a Death only
                // in slot 2 recolours slot 1. A Death in slot 0, or in slot 1 while locked,
                // refuses the purchase.
                if (firstDeathSlot == 3)
                {
                    this.PieceQueue[player][2].Reset(this.PieceQueue[player][2].Shape,
                    new Element.Elements[] { element, element, element, element });

                }
                else if (firstDeathSlot == 2)
                {
                    this.PieceQueue[player][1].Reset(this.PieceQueue[player][1].Shape,
                    new Element.Elements[] { element, element, element, element });
                }
                else
                {
                    if (firstDeathSlot == 1 && elementLock[player])
                    {
                        return false;
                    }
                    if (firstDeathSlot == 0)
                    {
                        return false;
                    }
                }
            }

            
            return true;
        }

        /// <summary>
        /// Data collecting subroutine.
        /// </summary>
        private void AddSavePieceMoveEBuy(int player, Element.Elements element, Piece.Shapes shape, int job)
        {
            // Builds a replay record of a bought piece. Move is the element plus 6 and TimeStamp
            // is the game time in whole milliseconds.
            SaveReplayPieceMoveData move = new SaveReplayPieceMoveData();
            move.Move = (byte)((int)element + 6);
            move.TimeStamp = (int)game.TotalGameTimeMs;
            move.Visible = true;
            // Packs job * 32 + shape * 4 with the low two bits left 0; for example, job 1 and
            // shape 3 give 44. All four orb bytes equal the element.
            move.JobShapeOrientation = (byte)(job * 32 + (int)shape * 4);
            move.Elements = new byte[] { (byte)element, (byte)element, (byte)element, (byte)element };

        }
        private void AddSavePieceMoveEEEE(int player, Element.Elements[] elements, Piece.Shapes shape, int job)
        {
            // The same record for a piece with four separate orbs, marked by Move 14 and carrying
            // each orb's element.
            SaveReplayPieceMoveData move = new SaveReplayPieceMoveData();
            move.Move = 14;
            move.TimeStamp = (int)game.TotalGameTimeMs;
            move.Visible = true;
            move.JobShapeOrientation = (byte)(job * 32 + (int)shape * 4);
            move.Elements = new byte[] { (byte)elements[0], (byte)elements[1], (byte)elements[2], (byte)elements[3] };

        }

        private void DataReset()
        {
            // Per round: starting gold is 250 times Options[0], set before data.Reset is called.
            // Sideways speed is 3 times Options[2]. Greed, Death streak and price table return to
            // their base values, and player 2's copy is skipped in single player.
            data.GoldStartValue = 250 * game.Options[0];
            data.Reset();
            p[0].MoveVelocity = game.Options[2] * 3;
            numPiecesBoughtSinceRegularDrop[0] = 0;
            numConsecutiveDeathDrop[0] = 0;
            ElementalPieceCost[0] = InitialElementalPieceCost;
            if (Guide.IsTrialMode)
            {
                ElementalPieceCost[0][4] = 9999999;
            }
            if (!game.singlePlayer)
            {
                p[1].MoveVelocity = game.Options[2] * 3;
                numPiecesBoughtSinceRegularDrop[1] = 0;
                numConsecutiveDeathDrop[1] = 0;
                ElementalPieceCost[1] = InitialElementalPieceCost;
                if (Guide.IsTrialMode)
                {
                    ElementalPieceCost[1][4] = 9999999;
                }
            }
        }
        #endregion

        //__________________________________________________________________________
        /// <summary>
        /// Paints the graphics based on the current state.
        /// </summary>
        public void Draw()
        {
            // Draws the background, neon borders, tutorial panel, buy icons, then the stage's
            // content. The device viewport is changed for each element and restored to the full
            // screen between them.
            graphics.Clear(Color.Black);
            if (!this.initialized)
            {
                return;
            }
            // Draw Background
            background.Draw();
            Viewport globalvp = graphics.Viewport;

            // Create Field Borders:
            Viewport vpBorder = new Viewport();
            vpBorder.Width = globalvp.TitleSafeArea.Width + game.OffsetX_BorderWidth * 2;
            vpBorder.Height = globalvp.TitleSafeArea.Height + game.OffsetX_BorderWidth * 2;
            // DrawBorders receives this Viewport by value (it is a struct) and sets its own copy's
            // size and position for each box.
            vpBorder.X = 128 - game.OffsetX_BorderWidth;
            vpBorder.Y = 72 - game.OffsetX_BorderWidth;
            graphics.Viewport = vpBorder;
            graphics.Viewport = globalvp;
            DrawBorders(vpBorder);
            graphics.Viewport = globalvp;

            // tutorialEvent
            if (game.singlePlayer && game.tutorialMode && !game.MenuVisible)
            {
                // Tutorial messages are drawn over player 2's area in a menu-style panel whose
                // height fits each message's text.
                if (tutorialEvent >= 0)
                {
                    switch (tutorialEvent) 
                    {
                        case 0:
                            vpBorder.Height = 125 + 100;
                            break;
                        case 1:
                            vpBorder.Height = 350 + 50;
                            break;
                        case 2:
                            vpBorder.Height = 215;
                            break;
                        case 3:
                            vpBorder.Height = 215;
                            break;
                        case 4:
                            vpBorder.Height = 110;
                            break;
                        case 5:
                            vpBorder.Height = 215;
                            break;
                        
                        default:
                            vpBorder.Height = 135;
                            break;
                    }
                    vpBorder.Width = 480;
                    vpBorder.X = game.OffsetX_Player2 - game.OffsetX_BorderWidth * 2;
                    vpBorder.Y = game.OffsetY_TitleSafeAreaTop + 143;
                    graphics.Viewport = vpBorder;
                    ((Menu)states[GameState.Menu]).DrawMenu(vpBorder, true, true, true);
                    graphics.Viewport = globalvp;
                    this.DrawTutorialEvent(globalvp);
                }
                else if (!tutorialEventOccured[6] && tutorialEventOccured[0] && tutorialEventOccured[1] && tutorialEventOccured[2]
                    && tutorialEventOccured[3] && tutorialEventOccured[4] && tutorialEventOccured[5])
                {
                    // The closing message opens here, during drawing, on the first frame after
                    // messages 0 to 5 have all been shown.
                    tutorialEventOccured[6] = true;
                    tutorialEvent = 6;
                }
            } // 7
            else if (game.singlePlayer && !game.tutorialMode && !game.MenuVisible && tutorialEvent == 7)
            {
                // Outside tutorial mode, message 7 uses the same panel with its own size.
                vpBorder.Height = 138;
                vpBorder.Width = 484;
                vpBorder.X = game.OffsetX_Player2 - game.OffsetX_BorderWidth * 2;
                vpBorder.Y = game.OffsetY_TitleSafeAreaTop + 143;
                graphics.Viewport = vpBorder;
                ((Menu)states[GameState.Menu]).DrawMenu(vpBorder, true, true, true);
                graphics.Viewport = globalvp;
                this.DrawTutorialEvent(globalvp);
            }

            // Draw selector buttons
            this.DrawElementBuy();

            // Mode Select
            switch (this.stage)
            {
                case Stage.Ready:
                    // The 'Press to begin' prompt is hidden while tutorial message 0 is on screen.
                    // The button glyph is drawn into the gap left in the text.
                    if (!game.tutorialMode || tutorialEvent != 0)
                    {
                        // Text
                        gameFont.DrawText("Press    to begin.", (globalvp.TitleSafeArea.Center.X - 80) + (game.singlePlayerLayout ? game.OffsetX_SinglePlayer : 0), game.OffsetY_ElementRow2 + game.OffsetX_BorderElement * 4 + 20);
                        buttonFont.DrawText("'", (globalvp.TitleSafeArea.Center.X - 20) + (game.singlePlayerLayout ? game.OffsetX_SinglePlayer : 0), game.OffsetY_ElementRow2 + game.OffsetX_BorderElement * 4 - 8, .4f, .4f, false);
                    }
                    break;
                case Stage.GameOver:
                    this.DrawFieldAndPieces();
                    break;
                case Stage.Fireworks:
                    this.DrawFieldAndPieces();
                    this.eAnimations.DrawFireworks(game.FeatCounts[0][29] > 0 ? 0 : 1);
                    break;
                // Running draws field and pieces, then score data, then texts on top, then any
                // clear animation.
                case Stage.Running:
                    //renders Field Squares, Pieces
                    this.DrawFieldAndPieces();
                    this.DrawGameData();
                    foreach (ScrollingText text in ScrollingTexts)
                        text.Draw();
                    foreach (RisingText text in RisingTexts)
                    {
                        text.Draw();
                    }
                    // eAnimations.Draw is called once for each player whose animation is in
                    // progress.
                    if (eAnimations.InProgress(0))
                    {
                        eAnimations.Draw();
                    }
                    if (eAnimations.InProgress(1))
                    {
                        eAnimations.Draw();
                    }
                    break;
            }
        }

        /// <summary>
        /// Draws each neon frame by pointing the viewport at the box and drawing the texture at (0,
        /// 0) inside it, stepping the flicker once per call. Single player draws a computer panel
        /// where two-player mode draws player 2's field, top bar, queue, element and data frames.
        /// </summary>
        private void DrawBorders(Viewport vp)
        {
            ChangeNeonColor();
            // Draw Glowy Borders //
            // Notice each method changes ViewPort //
            //__Border for Field____________________________

            vp.Height = 591;
            vp.Width = 340;
            vp.X = game.OffsetX_TitleSafeAreaLeft - 10;
            vp.Y = game.OffsetY_TitleSafeAreaTop - 5;
            graphics.Viewport = vp;
            this.DrawNeonTexture(neonborderfield);
            
            //__Border for Queue____________________________
            // This border shows the three pieces you are allowed to see.
            vp.Height = 248;
            vp.Width = 148;
            vp.X = game.OffsetX_QueueP + game.OffsetX_TitleSafeAreaLeft - 10;
            vp.Y = game.OffsetY_TitleSafeAreaTop + game.OffsetY_QueueP - 10;
            graphics.Viewport = vp;
            this.DrawNeonTexture(neonborderqueue3);
            //__Border for Elements 1-6_____________________       3x2 of the elements above the buy section
            vp.Height = 100;
            vp.Width = 150;
            vp.Y = game.OffsetY_TitleSafeAreaTop + game.OffsetY_ElementRow1 - 10;
            vp.X = game.OffsetX_QueueP - 10 + game.OffsetX_TitleSafeAreaLeft;
            graphics.Viewport = vp;
            this.DrawNeonTexture(neonborderelement6);
            //__Border fo LowerData Box
            vp.Height = 82;
            vp.Width = 148;
            vp.X = game.OffsetX_QueueP + game.OffsetX_TitleSafeAreaLeft - 10;
            vp.Y = game.OffsetY_TitleSafeAreaTop + game.OffsetY_ElementRow1 + game.OffsetX_BorderElement * 2 - 10;
            graphics.Viewport = vp;
            this.DrawNeonTextureColor(neonborderlowerdata, Color.Turquoise);
            // Border for Time, Level, Clears Box
            vp.Height = 70;
            vp.Width = 322;
            vp.X = game.OffsetX_QueueP + game.OffsetX_TitleSafeAreaLeft - 10;
            vp.Y = game.OffsetY_TitleSafeAreaTop + game.OffsetY_ElementRow1 + game.OffsetX_BorderElement * 2 + 60;
            graphics.Viewport = vp;
            this.DrawNeonTexture(neonborderlowerdata2);
            if (game.singlePlayer)
            {
                vp.Height = 74;
                vp.Width = 200;
                vp.X = game.OffsetX_Player2QueueP + game.OffsetX_TitleSafeAreaLeft - 40;
                vp.Y = game.OffsetY_TitleSafeAreaTop + game.OffsetY_ElementRow1 + game.OffsetX_BorderElement * 2 - 10;
                graphics.Viewport = vp;
                this.DrawNeonTextureColor(neonborderlowerdatacomp, Color.White);
            }
            else
            {
                //__Border for Field Two____________________________
                vp.Height = 591;
                vp.Width = 340;
                vp.X = game.OffsetX_Player2 + game.OffsetX_TitleSafeAreaLeft - 10;
                vp.Y = game.OffsetY_TitleSafeAreaTop - 5;
                graphics.Viewport = vp;
                this.DrawNeonTexture(neonborderfield);
                //__Border for Field Two Score and Gold Display____________________________
                vp.Height = 22;
                vp.Width = 387;
                vp.X = game.OffsetX_TitleSafeAreaLeft - 10 + 326;
                vp.Y = game.OffsetY_TitleSafeAreaTop - 5 - 22;
                graphics.Viewport = vp;
                this.DrawNeonTexture(neonbordertop2);

                //__Border for Queue____________________________
                vp.Height = 248;
                vp.Width = 148;
                vp.X = game.OffsetX_Player2QueueP + game.OffsetX_TitleSafeAreaLeft - 10;
                vp.Y = game.OffsetY_TitleSafeAreaTop + game.OffsetY_QueueP - 10;
                graphics.Viewport = vp;
                this.DrawNeonTexture(neonborderqueue3);
                //__Border for Elements 1-6_____________________
                vp.Height = 100;
                vp.Width = 150;
                vp.Y = game.OffsetY_TitleSafeAreaTop + game.OffsetY_ElementRow1 - 10;
                vp.X = game.OffsetX_Player2QueueP - 10 + game.OffsetX_TitleSafeAreaLeft;
                graphics.Viewport = vp;
                this.DrawNeonTexture(neonborderelement6);
                //__Border fo LowerData Box
                vp.Height = 74;
                vp.Width = 148;
                vp.X = game.OffsetX_Player2QueueP + game.OffsetX_TitleSafeAreaLeft - 10;
                vp.Y = game.OffsetY_TitleSafeAreaTop + game.OffsetY_ElementRow1 + game.OffsetX_BorderElement * 2 - 10;
                graphics.Viewport = vp;
                this.DrawNeonTextureColor(neonborderlowerdata, Color.Yellow);
            }
        }

        /// <summary>
        /// Draws border as neon effect.
        /// </summary>
        /// <param name="texture"></param>
        public void DrawNeonTexture(Texture2D texture)
        {
            // lightColor is set before Begin. With Deferred sorting the sprite is drawn at
            // spriteBatch.End, which happens while the effect pass is active, so the shader
            // applies to it.
            neon.Parameters["lightColor"].SetValue(neonColor);
            game.spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None);
            neon.Begin();
            neon.CurrentTechnique.Passes[0].Begin();


            game.spriteBatch.Draw(texture, new Vector2(0,0), Color.White);
            game.spriteBatch.End();
            neon.CurrentTechnique.Passes[0].End();
            neon.End();
        }
        /// <summary>
        /// Draws border as Neon Effect with a Color change
        /// </summary>
        /// <param name="texture"></param>
        public void DrawNeonTextureColor(Texture2D texture, Color color)
        {
            // For one draw, X, Y and Z temporarily hold a mix of the given colour, scaled by X.
            float alphaSave = neonColor.X;
            Color mix = Color.Lerp(Color.TransparentBlack, color, neonColor.X);
            neonColor.X = mix.R;
            neonColor.Y = mix.G;
            neonColor.Z = mix.B;
            neon.Parameters["lightColor"].SetValue(neonColor);
            game.spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None);
            neon.Begin();
            neon.CurrentTechnique.Passes[0].Begin();

            game.spriteBatch.Draw(texture, new Vector2(0, 0), color);
            game.spriteBatch.End();
            neon.CurrentTechnique.Passes[0].End();
            neon.End();
            // Afterwards X is restored and Y and Z end at 0, as in the starting (255, 0, 0, 255).
            neonColor.X = alphaSave;
            neonColor.Y = 1f;
            neonColor.Y = 0;
            neonColor.Z = 0;

        }
        public void ChangeNeonColor()
        {
            // change is an even number from -20 to 18. For example, W at 160 with change -20 is
            // clamped back to 150.
            int change = (rand.Next(20) - 10) * 2;
            neonColor.W = MathHelper.Clamp(neonColor.W + change, 150, 255);
        }

        private void DrawTutorialEvent(Viewport currentViewport)
        {
            // Draws the 'Press to continue' strip, then the current message. Button glyphs are
            // single characters of the button font placed over spaces left in the text, with
            // posfactor scaling some of their offsets.
            float posfactor = 1.0f;
            //Create Box
            Viewport vp = new Viewport();
            vp.Height = 32;
            vp.Width = 232;
            vp.X = game.OffsetX_Player2;
            vp.Y = game.OffsetY_TitleSafeAreaTop + 90;
            graphics.Viewport = vp;

            Texture2D neonShadow = game.Content.Load<Texture2D>(game.Content.RootDirectory + "\\Textures\\Misc\\neonShadow");

            this.DrawNeonTexture(neonShadow);

            //Create Message
            graphics.Viewport = currentViewport;
            
            gameFont.DrawText("Press    to continue.", game.OffsetX_Player2, game.OffsetY_TitleSafeAreaTop + 100);
            buttonFont.DrawText("'", game.OffsetX_Player2 + 66, game.OffsetY_TitleSafeAreaTop + 72, .4f, .4f, false);
            switch (tutorialEvent)
            {
                case 0:
                    gameFont.DrawText("Welcome to DorteNia Tutorial.", game.OffsetX_Player2, game.OffsetY_TitleSafeAreaTop + 155);
                    gameFont.DrawText("Your first piece is beginning to fall.\n\nUse     or    to move the piece left and\nright.  Use      and      to rotate the\npiece.  Holding Down will increase the\nspeed pieces drop.  The main goal is to\ncontinuously clear areas by grouping 9\nadjacent elemental orbs of the same kind.", game.OffsetX_Player2, game.OffsetY_TitleSafeAreaTop + 200);
                    buttonFont.DrawText("!", game.OffsetX_Player2 + (int)(45 * posfactor), game.OffsetY_TitleSafeAreaTop + 224, .18f, .18f, false);
                    buttonFont.DrawText(" ", game.OffsetX_Player2 + (int)(120 * posfactor), game.OffsetY_TitleSafeAreaTop + 224, .18f, .18f, false);
                    buttonFont.DrawText("-", game.OffsetX_Player2 + (int)(225 * posfactor), game.OffsetY_TitleSafeAreaTop + 248, .18f, .18f, false);
                    buttonFont.DrawText("*", game.OffsetX_Player2 + (int)(140 * posfactor), game.OffsetY_TitleSafeAreaTop + 248, .18f, .18f, false);
                    break;
                case 1:
                    gameFont.DrawText("You have enough gold to purchase your\nfirst piece.  To purchase elements, hold\n   and press the element specific button.", game.OffsetX_Player2, game.OffsetY_TitleSafeAreaTop + 155);
                    gameFont.DrawText("Each element has a different cost and\neffect.  These effects can clear out\norbs around them.  Fire for example,\nburns an orb directly above it.  Try out\neach element to find out it's effect.", game.OffsetX_Player2, game.OffsetY_TitleSafeAreaTop + 430);
                    gameFont.DrawText("   +        Acid", game.OffsetX_Player2, game.OffsetY_TitleSafeAreaTop + 315);
                    gameFont.DrawText("   +        Bomb", game.OffsetX_Player2, game.OffsetY_TitleSafeAreaTop + 395);
                    gameFont.DrawText("   +        Water", game.OffsetX_Player2, game.OffsetY_TitleSafeAreaTop + 275);
                    gameFont.DrawText("   +        Fire", game.OffsetX_Player2, game.OffsetY_TitleSafeAreaTop + 235);
                    gameFont.DrawText("   +        Quake", game.OffsetX_Player2, game.OffsetY_TitleSafeAreaTop + 355);
                    buttonFont.DrawText(",", game.OffsetX_Player2, game.OffsetY_TitleSafeAreaTop + 190, .18f, .18f, false);
                    buttonFont.DrawText(",", game.OffsetX_Player2, game.OffsetY_TitleSafeAreaTop + 235, .18f, .18f, false);
                    buttonFont.DrawText(",", game.OffsetX_Player2, game.OffsetY_TitleSafeAreaTop + 275, .18f, .18f, false);
                    buttonFont.DrawText(",", game.OffsetX_Player2, game.OffsetY_TitleSafeAreaTop + 315, .18f, .18f, false);
                    buttonFont.DrawText(",", game.OffsetX_Player2, game.OffsetY_TitleSafeAreaTop + 355, .18f, .18f, false);
                    buttonFont.DrawText(",", game.OffsetX_Player2, game.OffsetY_TitleSafeAreaTop + 395, .18f, .18f, false);
                    buttonFont.DrawText("'", game.OffsetX_Player2 + (int)(55 * posfactor), game.OffsetY_TitleSafeAreaTop + 292, .4f, .4f, false);
                    buttonFont.DrawText(")", game.OffsetX_Player2 + (int)(55 * posfactor), game.OffsetY_TitleSafeAreaTop + 372, .4f, .4f, false);
                    buttonFont.DrawText("&", game.OffsetX_Player2 + (int)(55 * posfactor), game.OffsetY_TitleSafeAreaTop + 252, .4f, .4f, false);
                    buttonFont.DrawText("(", game.OffsetX_Player2 + (int)(55 * posfactor), game.OffsetY_TitleSafeAreaTop + 212, .4f, .4f, false);
                    buttonFont.DrawText("\"", game.OffsetX_Player2 + (int)(55 * posfactor), game.OffsetY_TitleSafeAreaTop + 352, .18f, .18f, false);
                    break;
                case 2:
                    gameFont.DrawText("The Death piece is a special piece.  It\nis bought to punish the opponent.  This\npiece can not be cleared by grouping them\ntogether.  Once it is bought it will\nappear in the opposing players queue.\nTo buy one you press    +\n\nNote that you can buy over an opponent's\nbought pieces unless it is the first\n(Next) piece in queue.", game.OffsetX_Player2, game.OffsetY_TitleSafeAreaTop + 155);
                    buttonFont.DrawText(",", game.OffsetX_Player2 + 235, game.OffsetY_TitleSafeAreaTop + 248, .18f, .18f, false);
                    buttonFont.DrawText("+", game.OffsetX_Player2 + 290, game.OffsetY_TitleSafeAreaTop + 248, .18f, .18f, false);
                    break;
                case 3:
                    gameFont.DrawText("You cleared an area. Note that you got\nextra gold for doing so.  The more orbs\ncleared at one time, the larger the gold\nreward will be.  You can clear multiple\nelements at one time or even combo them\ninto each other.  Pay attention to how\nyou pack pieces together because with the\neffects the elemental orbs have you can\nclear out other orbs.  Bomb's effect can\neven trigger other nearby bombs.", game.OffsetX_Player2, game.OffsetY_TitleSafeAreaTop + 155);
                    break;
                case 4:
                    gameFont.DrawText("You have reached level 2. Levels are a\ncombined effort of both players.  Each\nlevel is obtained by clearing 8 areas.\nOnce a level is hit, the speed at which\nthe pieces fall will increase.", game.OffsetX_Player2, game.OffsetY_TitleSafeAreaTop + 150);
                    break;
                case 5:
                    gameFont.DrawText("You bought               pieces in a row\nwithout letting a normal random piece\ndrop and it doubled the piece costs.  Be\ncareful as each   more consecutive\npieces will double cost again.  To get\nout of the Greed effect, just let a\nnormal piece drop on your side.  Your\nopponent may have other plans however and\nattempt to keep you in the Greed effect\nby buying Death pieces.", game.OffsetX_Player2, game.OffsetY_TitleSafeAreaTop + 155);
                    gameFont.TextColor = Color.LawnGreen;
                    // A second pass in green overwrites the counts: 7 or 5, depending on whether
                    // player 1 is handicap-favoured.
                    gameFont.DrawText("           " + (game.Handicap < 0 ? "7 (5 in Even)" : "5 (7 in Easy)") + "\n\n\n                " + (game.Handicap < 0 ? 7 : 5).ToString(), game.OffsetX_Player2, game.OffsetY_TitleSafeAreaTop + 155);
                    break;
                // Message 7 adds a second strip offering to quit and restart in tutorial mode,
                // matching the Y check in Update.
                case 7:
                    gameFont.DrawText("You have earned plenty of gold now but \nhave yet to buy a piece.\n", game.OffsetX_Player2, game.OffsetY_TitleSafeAreaTop + 155);
                    gameFont.DrawText("\n\n\n\nBuying pieces is an integral part of\nbeing sucessful in EleMental Orbs.\n", game.OffsetX_Player2, game.OffsetY_TitleSafeAreaTop + 155);
                    vp.Height = 32;
                    vp.Width = 400;
                    vp.X = game.OffsetX_Player2;
                    vp.Y = game.OffsetY_TitleSafeAreaTop + 290;
                    graphics.Viewport = vp;

                    this.DrawNeonTexture(neonShadow);
                    graphics.Viewport = currentViewport;
                    gameFont.DrawText("Press    to quit now and run tutorial.", game.OffsetX_Player2, game.OffsetY_TitleSafeAreaTop + 300);
                    buttonFont.DrawText("(", game.OffsetX_Player2 + 66, game.OffsetY_TitleSafeAreaTop + 272, .4f, .4f, false);
                    break;
                default:
                    if (tutorialEvent == 6)
                    {
                        gameFont.DrawText("Congratulations!  You have finished the\ntutorial.  You are on your own to beat\nyour opponents into EleMental submission.", game.OffsetX_Player2, game.OffsetY_TitleSafeAreaTop + 155);
                        gameFont.DrawText("Good Luck!" , game.OffsetX_Player2, game.OffsetY_TitleSafeAreaTop + 250);
                    }
                    break;
            }

        }
        /// <summary>
        /// For each buy icon, sets a 32 by 32 viewport at its position and draws the icon greyed
        /// when its overlay is visible. Otherwise it draws the icon normally and, while that player
        /// holds Buy, prints how many of that piece the gold covers ('9+' from 10 up) with the
        /// button glyph.
        /// </summary>
        private void DrawElementBuy()
        {
            Viewport globalvp = graphics.Viewport;
            Viewport fieldvp = new Viewport();
            fieldvp.Width = 32;
            fieldvp.Height = 32;
            for (int player = 0; player < (game.singlePlayer ? 1 : 2); player ++)
            {
                for (int element = 0; element < 6; element++)
                {
                    if (!elementBuy[player*6 + element].IsEmpty)
                    {
                        // UpperLeft.Y is the horizontal offset and UpperLeft.X the vertical one,
                        // as for field squares.
                        fieldvp.X = game.OffsetX_TitleSafeAreaLeft - game.OffsetX_BorderWidth + elementBuy[player*6 + element].UpperLeft.Y;
                        fieldvp.Y = game.OffsetY_TitleSafeAreaTop - game.OffsetX_BorderWidth + elementBuy[player*6 + element].UpperLeft.X;
                        graphics.Viewport = fieldvp;
                        int affordableCount = 0;
                        if (elementRedout[player*6 + element].Visible)
                        {
                            elementBuy[player*6 + element].DrawGray();
                        }
                        else
                        {
                            elementBuy[player*6 + element].Draw();
                            // Slots 0-5 are player 1 and slots 6-11 are player 2; slot % 6 + 1 is
                            // the element index, so slot 5 (and 11) is Death. affordableCount is how
                            // many of that piece the gold buys.
                            affordableCount = this.data.Gold[player*6 + element < 6 ? 0 : 1] / this.ElementalPieceCost[player*6 + element < 6 ? 0 : 1][(player*6 + element) % 6 + 1];
                            if (!game.singlePlayer)
                            {
                                if (element == 5)  // Item 6 is the death buy....
                                {
                                    int numOfBoughtPiecesByOpponent = (this.PieceQueue[player*6 + element < 6 ? 1 : 0][0].ElementEnumNum(0) == Element.Elements.Death ? 1 : 0) +
                                        ((this.PieceQueue[player*6 + element < 6 ? 1 : 0][1].IsInQueueAndActive && this.PieceQueue[player*6 + element < 6 ? 1 : 0][1].ElementEnumNum(0) == Element.Elements.Death ? 1 : 0) +
                                        (this.PieceQueue[player*6 + element < 6 ? 1 : 0][2].IsInQueueAndActive && this.PieceQueue[player*6 + element < 6 ? 1 : 0][2].ElementEnumNum(0) == Element.Elements.Death ? 1 : 0));
                                    // The Death count uses the same doubling as purchasing. For
                                    // example, 45 gold, Death priced at 10 and one Death in the
                                    // opponent's queue give 45 / (10 * 2) = 2.
                                    affordableCount = this.data.Gold[player * 6 + element < 6 ? 0 : 1] / 
                                        (this.ElementalPieceCost[player * 6 + element < 6 ? 0 : 1][(player * 6 + element) % 6 + 1] * 
                                        (int)Math.Pow(2.0f,numOfBoughtPiecesByOpponent));
                                }
                            }
                            else
                            {
                                if (element == 5)  // Item 6 is the death buy....
                                {
                                    affordableCount = this.data.Gold[player * 6 + element < 6 ? 0 : 1] /
                                        (this.ElementalPieceCost[player * 6 + element < 6 ? 0 : 1][(player * 6 + element) % 6 + 1] *
                                        (int)Math.Pow(2.0f, this.computerAI.NumBoughtLast7));
                                }

                            }
                        }
                        // The viewport grows to 46 by 46 around the icon, so the count and glyph
                        // can sit at its edges.
                        fieldvp.X -= game.OffsetX_BorderWidth;
                        fieldvp.Y -= game.OffsetX_BorderWidth;
                        fieldvp.Width = 46;
                        fieldvp.Height = 46;
                        graphics.Viewport = fieldvp;
                        // affordableCount stays 0 for greyed icons, so no count is printed over
                        // them.
                        if (affordableCount > 0)
                        {
                            if (XBCInput.IsActionPressed((int)(player*6 + element < 6 ? XBCInput.Player1 : XBCInput.Player2), "Buy"))
                            {
                                this.gameFont.DrawText(affordableCount < 10 ? affordableCount.ToString() : "9+",6,1);
                                switch (element)
                                {
                                    case 0:
                                        this.buttonFont.DrawText("(", 16, -5, .4f, .4f, false);
                                        break;
                                    case 1:
                                        this.buttonFont.DrawText("&", 16, -5, .4f, .4f, false);
                                        break;
                                    case 2:
                                        this.buttonFont.DrawText("'", 16, -5, .4f, .4f, false);
                                        break;
                                    case 3:
                                        this.buttonFont.DrawText("\"", 18, 14, .18f, .18f, false);
                                        break;
                                    case 4:
                                        this.buttonFont.DrawText(")", 16, -5, .4f, .4f, false);
                                        break;
                                    case 5:
                                        this.buttonFont.DrawText(",", 25, 18, .18f, .18f, false); // death
                                        break;
                                }
                            }

                        }
                    }
                }
            }
            graphics.Viewport = globalvp;
        }
        /// <summary>
        /// DrawSquares queues the field orbs on squareDraw. The falling piece is skipped during
        /// that player's animation, and the final squareDraw.Draw renders what was queued.
        /// </summary>
        private void DrawFieldAndPieces()
        {
            this.DrawSquares();
            if (game.singlePlayer && tutorialEvent < 0)
                computerAI.Draw();

            // Draw Pieces
            
            foreach (int playerNum in XBCInput.PlayersList())
            {
                int player = XBCInput.PlayerNumber(playerNum);
                if (!this.eAnimations.InProgress(player))
                {
                    this.p[player].Draw();
                }
                for (int piece = 0; piece < 3; piece++)
                {
                    if (this.PieceQueue[player][piece].IsInQueueAndActive)
                    {
                        this.PieceQueue[player][piece].Draw();
                    }
                }
                if (this.holdingPiece[player] || this.holdingLock[player])
                {
                    this.holdp[player].Draw();
                }
            }
            this.squareDraw.Draw(); // do the drawing from squareDraw's resources
        }
        /// <summary>
        /// Draws the greed multiple, the death and greed columns, names, score, gold, clock, level
        /// and clears. Score, gold and the status line are hidden while a tutorial message is open.
        /// </summary>
        protected void DrawGameData()
        {
            this.gameFont.TextColor = Color.White;
            int x = game.OffsetX_TitleSafeAreaLeft + (game.singlePlayerLayout ? game.OffsetX_SinglePlayer : 0) + game.OffsetX_QueueP - 22;
            int y = game.OffsetY_TitleSafeAreaTop + game.OffsetY_ElementRow2 + 49;

            // Draw element purchase multiplier indicator
            int greedMultiple = this.ElementalPieceCost[0][0] / InitialElementalPieceCost[0];
            // Entry 0 divided by its base gives the multiple; for example, 8000000 / 1000000 = 8
            // shows ' X8'.
            if (greedMultiple > 1)
            {
                gameFontLarge.DrawText(" X" + greedMultiple.ToString(), x, game.OffsetY_TitleSafeAreaTop + 35);
            }
            if (this.numConsecutiveDeathDrop[0] > 0)
            {
                // 30 pixels per consecutive Death, capped at 540, that is 18 Deaths. The source
                // rectangle is rebuilt only when the height changed.
                this.deathIndicator[0].Height = this.numConsecutiveDeathDrop[0] * 30;
                if (deathIndicator[0].Height > 540)
                {
                    deathIndicator[0].Height = 540;
                }
                if (this.deathIndicator[0].SourceRectangle.Height != (int)this.deathIndicator[0].Height)
                    this.deathIndicator[0].SourceRectangle = new Rectangle(0, 0, 18, (int)this.deathIndicator[0].Height);
                this.deathIndicator[0].Draw();
                
            }

            // The greed column shows purchases within the current period: 78 pixels each for
            // period 7, 110 for period 5. For example, 3 purchases with period 5 draw 330 pixels.
            if (this.numPiecesBoughtSinceRegularDrop[0] % (game.Handicap < 0 ? 7 : 5) > 0)
            {
                this.greedIndicator[0].Height = (this.numPiecesBoughtSinceRegularDrop[0] % (game.Handicap < 0 ? 7 : 5)) * (game.Handicap < 0 ? 78 : 110);
                if (this.greedIndicator[0].SourceRectangle.Height != (int)greedIndicator[0].Height)
                    this.greedIndicator[0].SourceRectangle = new Rectangle(0, 0, 13, (int)this.greedIndicator[0].Height);
                this.greedIndicator[0].Draw();
            }
            // Draw Player 1
            x = game.OffsetX_TitleSafeAreaLeft + game.OffsetX_QueueP + 1;
            this.gameFont.TextColor = Color.Turquoise;
            this.gameFont.DrawText(XBCInput.Player1Name, x - 30, game.OffsetY_TitleSafeAreaTop - 5);
            this.gameFont.TextColor = Color.White;
            string val = this.data.Score[0].ToString();
            if (tutorialEvent < 0)
            {
                
                // Centred on x + 64 by subtracting half the measured text width.
                this.gameFont.DrawText(val, x + 64 - (int)this.game.ModeNineFont.MeasureString(val).X / 2, y);
                this.gameFont.TextColor = Color.Gold;
                val = this.data.Gold[0].ToString();
                this.gameFont.DrawText(val, x + 64 - (int)this.game.ModeNineFont.MeasureString(val).X / 2, y + 30);
                this.gameFont.TextColor = Color.White;
            }


            if (!this.game.singlePlayer)
            {
                this.gameFont.TextColor = Color.Yellow;
                this.gameFont.DrawText(XBCInput.Player2Name, x + 225, game.OffsetY_TitleSafeAreaTop - 5, 1.0f, 1.0f, true);
                this.gameFont.TextColor = Color.White;
                greedMultiple = this.ElementalPieceCost[1][0] / InitialElementalPieceCost[0];
                if (greedMultiple > 1)
                {
                    // Multiples of 10 and above shift further left to leave room for the extra
                    // digit.
                    if (greedMultiple < 10)
                    {
                        gameFontLarge.DrawText("X" + greedMultiple.ToString(), x + 200 - 58, game.OffsetY_TitleSafeAreaTop + 35, 1.0f, 1.0f, true);
                    }
                    else
                    {
                        gameFontLarge.DrawText("X" + greedMultiple.ToString(), x + 200 - 87, game.OffsetY_TitleSafeAreaTop + 35, 1.0f, 1.0f, true);
                    }
                }
                if (this.numConsecutiveDeathDrop[1] > 0)
                {
                    this.deathIndicator[1].Height = this.numConsecutiveDeathDrop[1] * 30;
                    if (deathIndicator[1].Height > 540)
                    {
                        deathIndicator[1].Height = 540;
                    }
                    if (this.deathIndicator[1].SourceRectangle.Height != (int)this.deathIndicator[1].Height)
                        this.deathIndicator[1].SourceRectangle = new Rectangle(0, 0, 18, (int)this.deathIndicator[1].Height);
                    this.deathIndicator[1].Draw();
                }

                if (this.numPiecesBoughtSinceRegularDrop[1] % (game.Handicap > 0 ? 7 : 5) > 0)
                {
                    this.greedIndicator[1].Height = (this.numPiecesBoughtSinceRegularDrop[1] % (game.Handicap > 0 ? 7 : 5)) * (game.Handicap > 0 ? 78 : 110);
                    if (this.greedIndicator[1].SourceRectangle.Height != (int)greedIndicator[1].Height)
                        this.greedIndicator[1].SourceRectangle = new Rectangle(0, 0, 13, (int)this.greedIndicator[1].Height);
                    this.greedIndicator[1].Draw();
                }
                if (tutorialEvent < 0)
                {
                    val = this.data.Score[1].ToString();
                    this.gameFont.DrawText(val, x + 235 - (int)this.game.ModeNineFont.MeasureString(val).X / 2, y);
                    this.gameFont.TextColor = Color.Gold;
                    val = this.data.Gold[1].ToString();
                    this.gameFont.DrawText(val, x + 235 - (int)this.game.ModeNineFont.MeasureString(val).X / 2, y + 30);
                    this.gameFont.TextColor = Color.White;
                }
            }

            // Game Status / Level / Timer
            if (tutorialEvent < 0)
            {
                // Gametime in seconds is shown as two-digit minutes and seconds; for example,
                // 125.7 gives 02:05.
                this.gameFont.DrawText((((int)this.data.Gametime) / 60).ToString("D2") + ":" + (((int)this.data.Gametime) % 60).ToString("D2"), x + 120, y + 70);
                this.gameFont.DrawText("Level: " + this.data.Level.ToString(), x + 2, y + 100);
                this.gameFont.DrawText("Clears: " + this.data.Clears.ToString(), x + 196, y + 100, 1.0f, 1.0f, true);
            }

        }
        /// <summary>
        /// Queues every visible, non-empty orb of each field on squareDraw at its screen position,
        /// flagged to glow when GlowList holds its cell. The device viewport is set per square and
        /// restored per player.
        /// </summary>
        internal void DrawSquares()
        {
            for (int player = 0; player < (game.singlePlayer ? 1 : 2); player ++)
            {
                Viewport fieldvp = graphics.Viewport;
                Viewport fieldvpSquare = new Viewport();
                fieldvpSquare.Width = 32;
                fieldvpSquare.Height = 32;
                for (int r = 0; r < NUM_ROWS; r++)
                {
                    for (int c = 0; c < NUM_COLS; c++)
                    {
                        if (!this.Fields[player][r][c].IsEmpty)
                        {
                            int fieldX = (game.OffsetX_TitleSafeAreaLeft + this.Fields[player][r][c].UpperLeft.Y);
                            // Single-player layout shifts the field by OffsetX_SinglePlayer;
                            // otherwise player 2's field is offset by OffsetX_Player2.
                            if (game.singlePlayerLayout)
                                fieldvpSquare.X = fieldX + game.OffsetX_SinglePlayer;
                            else
                                fieldvpSquare.X = fieldX + (player > 0 ? game.OffsetX_Player2 : 0);
                            fieldvpSquare.Y = game.OffsetY_TitleSafeAreaTop + this.Fields[player][r][c].UpperLeft.X;
                            graphics.Viewport = fieldvpSquare;

                            // Hidden squares stay in the field but are not drawn.
                            if (this.Fields[player][r][c].IsVisible)
                                this.squareDraw.QueueSquare(Fields[player][r][c].Element, Fields[player][r][c].PicIndex,
                                    new Vector2(fieldvpSquare.X, fieldvpSquare.Y), this.GlowList[player].Contains(new Point(r, c)), this.Fields[player][r][c].WhiteSaturation);
                            
                        }
                    }
                }
                graphics.Viewport = fieldvp;
            }
            
        }
        //__________________________________________________________________________
        /// <summary>
        /// Resets all resources.
        /// </summary>
        public void Dispose()
        {
            // Each block swallows its own exceptions, so a failure in the first block still lets
            // the buy icons and sprites be disposed.
            try
            {
                this.squareDraw.Dispose();
                this.gameFont.Dispose();
                this.gameFontLarge.Dispose();
                this.buttonFont.Dispose();
                this.background.Dispose();
            }
            catch
            {
            }
            
            try
            {
                // Disposes all 12 buy slots; in single player, slots 6-11 and player 2's sprites
                // are never created.
                for (int i = 0; i < 12; i++)
                {
                    // ?. skips slots that were never created.
                    this.elementBuy[i]?.Dispose();
                    this.elementRedout[i]?.Dispose();
                    
                }
                for (int i = 0; i < 2; i++)
                {
                    this.goldBag[i]?.Dispose();
                    this.deathIndicator[i]?.Dispose();
                    this.greedIndicator[i]?.Dispose();
                }
            }
            catch
            {  }
        }
        #region Initialize
        //–––––––––––––––––––––––––––––––––––––––
        private void InitializePlayer1()
        {
            // INIT DATA
            this.data = new GameData();
            // Builds everything player 1 needs plus the shared objects: data, drawing, animations,
            // texts, neon textures, arrays sized for two players and the scratch field. It must
            // run before InitializePlayer2, which fills the second slots of these arrays.
            this.squareDraw = new SquareDraw();
            this.squareDraw.Initialize(game);
            this.eAnimations = new ElementalAnimations(this.game, this);
            this.eAnimations.Initialize();
            this.RisingTexts = new List<RisingText>();
            this.ScrollingTexts = new List<ScrollingText>();

            // INIT SPRITE OBJECTS (ORB SPRITES)
            this.background = new SimpleSprite(this.game);

            // Initialize Neon borders
            neon = game.Content.Load<Effect>(game.Content.RootDirectory + "\\Textures\\Effects\\neon");
            neonborderfield = game.Content.Load<Texture2D>(game.Content.RootDirectory + "\\Textures\\Misc\\neonborderfield");
            neonborderupperdata = game.Content.Load<Texture2D>(game.Content.RootDirectory + "\\Textures\\Misc\\neonborderqueue1");
            neonborderqueue3 = game.Content.Load<Texture2D>(game.Content.RootDirectory + "\\Textures\\Misc\\neonborderqueue3");
            neonborderlowerdata = game.Content.Load<Texture2D>(game.Content.RootDirectory + "\\Textures\\Misc\\neonborderqueue1");
            neonborderelement6 = game.Content.Load<Texture2D>(game.Content.RootDirectory + "\\Textures\\Misc\\neonborderelement6");
            neonborderlowerdatacomp = game.Content.Load<Texture2D>(game.Content.RootDirectory + "\\Textures\\Misc\\neonbordercomputer");
            neonborderlowerdata2 = game.Content.Load<Texture2D>(game.Content.RootDirectory + "\\Textures\\Misc\\neonbordertimelevelclears");
            neonbordertop2 = game.Content.Load<Texture2D>(game.Content.RootDirectory + "\\Textures\\Misc\\neonbordertop2");
            // Starts as red at full W; ChangeNeonColor varies W from here.
            neonColor = new Vector4(255, 0, 0, 255);

            //Counters
            this.ElementalPieceCost = new int[2][];
            this.elementRedout = new SimpleSprite[12];
            this.elementBuy = new Square[12];
            this.goldBag = new SimpleSprite[2];
            this.deathIndicator = new SimpleSprite[2];
            this.greedIndicator = new SimpleSprite[2];

            // INIT FIELDS
            this.testField = new Square[NUM_ROWS][];
            // testField is a single 18 by 10 grid, reused by GetGlowList for either player.
            this.Fields = new Square[2][][];
            this.Fields[0] = new Square[NUM_ROWS][];
            for (int r = 0; r < NUM_ROWS; r++)
            {
                this.Fields[0][r] = new Square[NUM_COLS];
                testField[r] = new Square[NUM_COLS];
                for (int c = 0; c < NUM_COLS; c++)
                {
                    this.Fields[0][r][c] = new Square(this.game);
                    this.Fields[0][r][c].Initialize();

                    // Row offset in X and column offset in Y, 32 pixels per cell.
                    this.Fields[0][r][c].UpperLeft = new Point(r * 32, c * 32);
                    this.Fields[0][r][c].Size = new Vector2(32, 32);
                    testField[r][c] = new Square(game);
                }
            }
            this.AreaRemovalList = new List<Point>[2];
            this.AreaRemovalList[0] = new List<Point>();
            this.ElementsClearListGroup = new Dictionary<int, List<Point>[]> [ 2];
            this.ElementsClearListGroup[0] = new Dictionary<int, List<Point>[]>();
            this.GlowList = new List<Point>[2];
            this.GlowList[0] = new List<Point>();

            //____________GraphicsObjects_____________________________     

            // sprites for myBackground
            background.SourceTexture = game.textureManager.textureContent["bg1"];

            background.Initialize();
            background.Size = new Vector2(graphics.PresentationParameters.BackBufferWidth, graphics.PresentationParameters.BackBufferHeight);

            // sprites for elementBuy - along right side of field
            int elementYOffSet;
            // Buy icons for elements 1 to 3 go along ElementRow1 and, in the next loop, elements 4
            // to 6 along ElementRow2, spaced OffsetX_BorderElement apart. The vertical offset goes
            // in UpperLeft.X, as for field squares.
            for (int s = 0; s < 3; s++)
            {
                elementYOffSet = game.OffsetX_QueueP + s * game.OffsetX_BorderElement;
                this.elementBuy[s] = new Square(game);
                this.elementBuy[s].Element = (Element.Elements)(s+1);
                this.elementBuy[s].Initialize();
                this.elementBuy[s].SetNewTexture((Element.Elements)(s + 1), 0);
                this.elementBuy[s].PicIndex = 0;
                this.elementBuy[s].IsEmpty = false;
                this.elementBuy[s].UpperLeft = new Point(game.OffsetX_BorderWidth + game.OffsetY_ElementRow1, game.OffsetX_BorderWidth + elementYOffSet);
                this.elementBuy[s].Size = new Vector2(32, 32);
                this.elementRedout[s] = new SimpleSprite(this.game);
                this.elementRedout[s].TextureName = "Textures\\Misc\\elementredout";
                this.elementRedout[s].Initialize();
                this.elementRedout[s].PosY = 0f;
                this.elementRedout[s].PosX = 0f;
                this.elementRedout[s].Height = 32f;
                this.elementRedout[s].Width = 32f;
                this.elementRedout[s].Visible = false;
            }
            for (int s = 0; s < 3; s++)
            {
                elementYOffSet = game.OffsetX_QueueP + s * game.OffsetX_BorderElement;
                this.elementBuy[s + 3] = new Square(game);
                this.elementBuy[s + 3].Element = (Element.Elements)(s + 3 + 1);
                this.elementBuy[s + 3].Initialize();
                this.elementBuy[s + 3].PicIndex = 0;
                this.elementBuy[s + 3].SetNewTexture((Element.Elements)(s + 3 + 1), 0);
                this.elementBuy[s + 3].IsEmpty = false;
                this.elementBuy[s + 3].UpperLeft = new Point(game.OffsetX_BorderWidth + game.OffsetY_ElementRow2, game.OffsetX_BorderWidth + elementYOffSet);
                this.elementBuy[s + 3].Size = new Vector2(32, 32);
                this.elementRedout[s + 3] = new SimpleSprite(this.game);
                this.elementRedout[s + 3].TextureName = "Textures\\Misc\\elementredout";
                this.elementRedout[s + 3].Initialize();
                this.elementRedout[s + 3].PosY = 0f;
                this.elementRedout[s + 3].PosX = 0f;
                this.elementRedout[s + 3].Height = 32f;
                this.elementRedout[s + 3].Width = 32f;
                this.elementRedout[s + 3].Visible = false;
            }
            // Initiate Gold Cost
            this.ElementalPieceCost[0] = InitialElementalPieceCost;
            // In trial mode element index 4 is priced out of reach from the start.
            if (Guide.IsTrialMode)
            {
                this.ElementalPieceCost[0][4] = 9999999;
            }

            this.goldBag[0] = new SimpleSprite(this.game);
            this.goldBag[0].TextureName = "Textures\\Misc\\goldbag";
            this.goldBag[0].Initialize();
            this.goldBag[0].Visible = true;
            this.goldBag[0].PosY = game.OffsetY_TitleSafeAreaTop - 3;
            this.goldBag[0].PosX = game.OffsetX_TitleSafeAreaLeft + game.OffsetX_QueueP;
            this.goldBag[0].Height = 30f;
            this.goldBag[0].Width = 30f;

            this.deathIndicator[0] = new SimpleSprite(this.game);

            this.deathIndicator[0].SourceTexture = game.Content.Load<Texture2D>(game.Content.RootDirectory + "\\Textures\\Misc\\Column20Death");
            this.deathIndicator[0].Initialize();
            this.deathIndicator[0].Visible = true;
            this.deathIndicator[0].PosY = game.OffsetY_TitleSafeAreaTop + 30;
            this.deathIndicator[0].PosX = game.OffsetX_TitleSafeAreaLeft + game.OffsetX_QueueP - 22;

            this.greedIndicator[0] = new SimpleSprite(this.game);
            // The greed column texture matches the greed period: the 7-step texture for a
            // handicap-favoured player 1, otherwise the 5-step one.
            if (game.Handicap < 0)
            {
                this.greedIndicator[0].SourceTexture = game.Content.Load<Texture2D>(game.Content.RootDirectory + "\\Textures\\Misc\\Column7");

            }
            else
            {

                this.greedIndicator[0].SourceTexture = game.Content.Load<Texture2D>(game.Content.RootDirectory + "\\Textures\\Misc\\Column5");
            }
            this.greedIndicator[0].Initialize();
            this.greedIndicator[0].Visible = true;
            this.greedIndicator[0].PosY = game.OffsetY_TitleSafeAreaTop + 30;
            this.greedIndicator[0].PosX = game.OffsetX_TitleSafeAreaLeft + game.OffsetX_QueueP - 35;

            // Both p and holdp get two slots, but only slot 0 is filled here.
            p = new Piece[2];
            holdp = new Piece[2];
            PieceQueue = new Piece[2][];
            PieceQueue[0] = new Piece[3];
            int player = 0;
            Element.Elements[] elements = new Element.Elements[4];
            for (int i = 0; i < 4; i++)
            {
                elements[i] = Piece.RandElement(rand.Next(0, 50));
            }
            // Player 1's falling piece, next piece and held piece each get a random shape and four
            // random orbs; queue slot 0 starts active.
            p[player] = new Piece(this.game, 
                (Piece.Shapes)rand.Next(0, 7),
                elements,
                 this, Piece.Jobs.Fall, this.squareDraw);
            p[player].IsPlayer2 = player > 0;
            for (int i = 0; i < 4; i++)
            {
                elements[i] = Piece.RandElement(rand.Next(0, 50));
            }
            this.PieceQueue[player][0] = new Piece(this.game, 
                (Piece.Shapes)rand.Next(0, 7),
                elements,
                this, Piece.Jobs.Q1, this.squareDraw);
            this.PieceQueue[player][0].IsPlayer2 = player > 0;
            this.PieceQueue[player][0].IsInQueueAndActive = true;
            // Slots 1-2 start inactive with empty orbs and shape I; they only become visible once
            // a purchase fills them.
            this.PieceQueue[player][1] = new Piece(this.game, Piece.Shapes.I, new Element.Elements[4], this, Piece.Jobs.Q2, this.squareDraw);
            this.PieceQueue[player][1].IsPlayer2 = player > 0;
            this.PieceQueue[player][2] = new Piece(this.game, Piece.Shapes.I, new Element.Elements[4], this, Piece.Jobs.Q3, this.squareDraw);
            this.PieceQueue[player][2].IsPlayer2 = player > 0;
            for (int i = 0; i < 4; i++)
            {
                elements[i] = Piece.RandElement(rand.Next(0, 50));
            }
            this.holdp[player] = new Piece(this.game, 
                (Piece.Shapes)rand.Next(0, 7),
                elements  , this, Piece.Jobs.Hold, this.squareDraw);
            this.holdp[player].IsPlayer2 = player > 0;

            this.holdingPiece[player] = false;
            p[player].Initialize();
            for (int i = 0; i < 3; i++)
            {
                PieceQueue[player][i].Initialize();
            }
            this.holdp[player].Initialize();

            // Single-player mode 2 keeps 11 gold samples; other modes set GoldRushGold to null.
            if (game.singlePlayer && game.singlePlayerMode == 2)
            {
                game.GoldRushGold = new int[11];
            }
            else
            {
                game.GoldRushGold = null;
            }
        }
        private void InitializePlayer2()
        {
            // In two-player mode, builds player 2's field, clear lists, background, buy icons,
            // pieces, price table and indicator sprites. In single player it does nothing.
            if (!game.singlePlayer)
            {
                this.Fields[1] = new Square[NUM_ROWS][];
                for (int r = 0; r < NUM_ROWS; r++)
                {
                    this.Fields[1][r] = new Square[NUM_COLS];
                    for (int c = 0; c < NUM_COLS; c++)
                    {
                        this.Fields[1][r][c] = new Square(this.game);
                        this.Fields[1][r][c].Initialize();

                        this.Fields[1][r][c].UpperLeft = new Point(r * 32, c * 32);
                        this.Fields[1][r][c].Size = new Vector2(32, 32);
                    }
                }
                this.AreaRemovalList[1] = new List<Point>();
                ElementsClearListGroup[1] = new Dictionary<int, List<Point>[]>();
                this.GlowList[1] = new List<Point>();


                //____________GraphicsObjects_____________________________     

                // sprites for myBackground
                background.SourceTexture = game.textureManager.textureContent["bg2"];

                background.Initialize();
                background.Size = new Vector2(graphics.PresentationParameters.BackBufferWidth, graphics.PresentationParameters.BackBufferHeight);
                neonborderupperdata = game.Content.Load<Texture2D>(game.Content.RootDirectory + "\\Textures\\Misc\\neonborderqueuewide");

                // sprites for elementBuy - along right side of field
                // Second Player
                for (int s = 0; s < 6; s++)
                {
                    
                    // Player 2's icons copy player 1's element and row and are shifted right by
                    // OffsetX_QueueWidth.
                    this.elementBuy[s + 6] = new Square(this.game);
                    this.elementBuy[s + 6].Element = this.elementBuy[s].Element;
                    this.elementBuy[s + 6].Initialize();
                    this.elementBuy[s + 6].PicIndex = 0;
                    this.elementBuy[s + 6].SetNewTexture((Element.Elements)(s + 1), 0);
                    this.elementBuy[s + 6].UpperLeft = new Point(this.elementBuy[s].UpperLeft.X, this.elementBuy[s].UpperLeft.Y + game.OffsetX_QueueWidth);
                    this.elementBuy[s + 6].Size = new Vector2(32, 32);
                    this.elementBuy[s + 6].IsEmpty = false;
                    this.elementRedout[s + 6] = new SimpleSprite(this.game);
                    this.elementRedout[s + 6].TextureName = "Textures\\Misc\\elementredout";
                    this.elementRedout[s + 6].Initialize();
                    this.elementRedout[s + 6].Visible = false;
                    this.elementRedout[s + 6].PosY = 0f;
                    this.elementRedout[s + 6].PosX = 0f;
                    this.elementRedout[s + 6].Height = 32f;
                    this.elementRedout[s + 6].Width = 32f;


                }
                // Setup 
                this.PieceQueue[1] = new Piece[3];
                Element.Elements[] elements = new Element.Elements[4];
                for (int i = 0; i < 4; i++)
                {
                    elements[i] = Piece.RandElement(rand.Next(0, 50));
                }
                p[1] = new Piece(this.game, (Piece.Shapes)rand.Next(0, 7), elements, this, Piece.Jobs.Fall, this.squareDraw);
                p[1].IsPlayer2 = true;
                for (int i = 0; i < 4; i++)
                {
                    elements[i] = Piece.RandElement(rand.Next(0, 50));
                }
                this.PieceQueue[1][0] = new Piece(this.game, (Piece.Shapes)rand.Next(0, 7), elements, this, Piece.Jobs.Q1, this.squareDraw);
                this.PieceQueue[1][0].IsPlayer2 = true;
                this.PieceQueue[1][0].IsInQueueAndActive = true;
                this.PieceQueue[1][1] = new Piece(this.game, Piece.Shapes.I, new Element.Elements[4], this, Piece.Jobs.Q2, this.squareDraw);
                this.PieceQueue[1][1].IsPlayer2 = true;
                this.PieceQueue[1][2] = new Piece(this.game, Piece.Shapes.I, new Element.Elements[4], this, Piece.Jobs.Q3, this.squareDraw);
                this.PieceQueue[1][2].IsPlayer2 = true;
                for (int i = 0; i < 4; i++)
                {
                    elements[i] = Piece.RandElement(rand.Next(0, 50));
                }
                this.holdp[1] = new Piece(this.game, (Piece.Shapes)rand.Next(0, 7), elements, this, Piece.Jobs.Hold, this.squareDraw);
                this.holdp[1].IsPlayer2 = true;
                this.holdingPiece[1] = false;
                p[1].Initialize();
                for (int i = 0; i < 3; i++)
                {
                    PieceQueue[1][i].Initialize();
                }
                this.holdp[1].Initialize();

                this.ElementalPieceCost[1] = InitialElementalPieceCost;
                if (Guide.IsTrialMode)
                {
                    this.ElementalPieceCost[1][4] = 9999999;
                }

                this.goldBag[1] = new SimpleSprite(this.game);
                this.goldBag[1].TextureName = "Textures\\Misc\\goldbag";
                this.goldBag[1].Initialize();
                this.goldBag[1].Visible = true;
                this.goldBag[1].PosY = game.OffsetY_TitleSafeAreaTop - 3;
                this.goldBag[1].PosX = game.OffsetX_TitleSafeAreaLeft + game.OffsetX_Player2 - 72;
                this.goldBag[1].Height = 30f;
                this.goldBag[1].Width = 30f;

                this.deathIndicator[1] = new SimpleSprite(this.game);
                
                this.deathIndicator[1].SourceTexture = game.Content.Load<Texture2D>(game.Content.RootDirectory + "\\Textures\\Misc\\Column20Death");
                this.deathIndicator[1].Initialize();
                this.deathIndicator[1].Visible = true;
                this.deathIndicator[1].PosY = game.OffsetY_TitleSafeAreaTop + 30;
                this.deathIndicator[1].PosX = game.OffsetX_TitleSafeAreaLeft + game.OffsetX_Player2 - 72 + 36;

                this.greedIndicator[1] = new SimpleSprite(this.game);
                if (game.Handicap > 0)
                {
                    this.greedIndicator[1].SourceTexture = game.Content.Load<Texture2D>(game.Content.RootDirectory + "\\Textures\\Misc\\Column7");

                }
                else
                {

                    this.greedIndicator[1].SourceTexture = game.Content.Load<Texture2D>(game.Content.RootDirectory + "\\Textures\\Misc\\Column5");
                }
                this.greedIndicator[1].Initialize();
                this.greedIndicator[1].Visible = true;
                this.greedIndicator[1].PosY = game.OffsetY_TitleSafeAreaTop + 30;
                this.greedIndicator[1].PosX = game.OffsetX_TitleSafeAreaLeft + game.OffsetX_Player2 - 72 + 50;
            }
        }

        internal void ResetFieldPositionsAfterQuake()
        {
            foreach (int playerNum in XBCInput.PlayersList())
            {
                int player = XBCInput.PlayerNumber(playerNum);
                for (int r = 0; r < NUM_ROWS; r++)
                {
                    for (int c = 0; c < NUM_COLS; c++)
                    {
                        this.Fields[player][r][c].UpperLeft = new Point(r * 32, c * 32);
                        this.Fields[player][r][c].IsVisible = true;
                        // Puts every square back at its grid position and visible, then updates it
                        // with zero elapsed time, undoing any shift or hiding left on the field.
                        this.Fields[player][r][c].Update(0.0);
                    }
                }
            }
        }
        /// <summary>
        /// Empties every cell of each active field; textures and elements are left as they were.
        /// </summary>
        private void ClearField()
        {
            foreach (int playerNum in XBCInput.PlayersList())
            {
                int player = XBCInput.PlayerNumber(playerNum);
                for (int r = 0; r < NUM_ROWS; r++)
                {
                    for (int c = 0; c < NUM_COLS; c++)
                    {
                        this.Fields[player][r][c].IsEmpty = true;
                    }
                }
            }
        }
        internal void ClearGlowList(int player)
        {
            // In single player, index 1 has no GlowList and is ignored.
            if (player < (game.singlePlayer ? 1 : 2))
                GlowList[player].Clear();
        }
        #endregion
        // Area test for removal
        internal List<Point> GetGlowList(int player)
        {
            // Copies the player's field into testField, drops a copy of the falling piece straight
            // down until it cannot move and writes its four orbs in. It returns the cells that
            // ClearGlowTest finds would clear, or an empty list.
            for (int r = 0; r < this.NumRows; r++)
            {
                for (int c = 0; c < this.NumCols; c++)
                {
                    testField[r][c].IsEmpty = this.Fields[player][r][c].IsEmpty;
                    if (!testField[r][c].IsEmpty)
                    {
                        testField[r][c].Element = this.Fields[player][r][c].Element;
                    }
                }
            }
            // The test piece gets no squareDraw; the loop below copies the falling piece's cell
            // offsets into it.
            Piece testPiece = new Piece(this.game, p[player].Shape, p[player].ElementEnums,  this, Piece.Jobs.Fall, null);

            for (int i = 0; i < 4; i++)
            {
                testPiece.rLocs[i] = p[player].rLocs[i];
                testPiece.cLocs[i] = p[player].cLocs[i];
            }

            // Moves the copy one row at a time while the move test passes.
            while (testPiece.IsMoveSpaceAvailable(player, true, true))
            {
                testPiece.MovePiece(true, true);
            }

            for (int i = 0; i < 4; i++)
            {
                // Orb 0 sits at (rLoc0, cLoc0); orbs 1 to 3 sit at that origin plus their offsets.
                testField[testPiece.rLoc0 + (i > 0 ? testPiece.rLocs[i] : 0)][testPiece.cLoc0 + (i > 0 ? testPiece.cLocs[i] : 0)].IsEmpty = false;
                testField[testPiece.rLoc0 + (i > 0 ? testPiece.rLocs[i] : 0)][testPiece.cLoc0 + (i > 0 ? testPiece.cLocs[i] : 0)].Element = testPiece.ElementEnums[i];
            }
            List<Point> tempList = ClearGlowTest(testField, testPiece);
            if (tempList.Count > 0)
            { 
                return tempList;
            }
            return new List<Point>();
        }
           
        // Piece Reaction /

        internal void PieceHitBottom(int player)
        {
            // Settles the landed piece. A target cell already filled ends the game. Otherwise the
            // four orbs are written into the field, cleared groups are found and scored, and the
            // next piece spawns at once only if nothing cleared.
            bool areaChanged = false;
            for (int i = 0; i < 4; i++)
            {
                // game over?
                if (!this.Fields[player][this.p[player].rLocs[0] + (i > 0 ? this.p[player].rLocs[i] : 0)][this.p[player].cLocs[0] + (i > 0 ? this.p[player].cLocs[i] : 0)].IsEmpty)
                {

                    // In two-player mode the other player wins: their counter 29 rises and the
                    // loser's counter 30 rises. The winner also earns feats when the loser's score
                    // is at least double theirs from level 8, and for games of 10 minutes or more.
                    if (!game.singlePlayer)
                    {
                        game.FeatCounts[1 - player][29]++;
                        game.FeatCounts[player][30]++;


                        //over 200%
                        if (this.data.Score[player] >= this.data.Score[1 - player] * 2 && this.data.Level >= 8)
                        {
                    
                            game.FeatCounts[1 - player][2]++;
                        }

                        if (this.data.Gametime >= 10 * 60)
                        {
                            // 10 minutes
                            game.FeatCounts[1 - player][6]++;
                        }
                        if (game.FeatCounts[1][29] > 0)
                        {
                            this.eAnimations.StartFireworks(1);
                        }
                    }
                    else if (game.singlePlayerMode == 1)
                    {
                        ((Menu)states[GameState.Menu]).NumBought = this.computerAI.NumBought;
                    }
                    // Fireworks start for player 1 when counter 29 shows a player 1 win. With no
                    // winner to celebrate, the fireworks are marked done so the Fireworks stage
                    // ends at once.
                    if (game.FeatCounts[0][29] > 0)
                    {
                        this.eAnimations.StartFireworks(0);
                    }
                    else if (game.singlePlayer || game.FeatCounts[1][29] == 0)
                    {
                        this.eAnimations.FireworksDone = true;
                    }
                    // Game Over - Don't Settle Piece.
                    EndGame();
                    return;
                    
                }

                // Set Square Visible with picture

                int r = (this.p[player].rLocs[0] + (i > 0 ? this.p[player].rLocs[i] : 0));
                int c = (this.p[player].cLocs[0] + (i > 0 ? this.p[player].cLocs[i] : 0));
                // Orbs are written one at a time, so a game-over found on a later orb leaves the
                // earlier ones already set.
                this.Fields[player][r][c].IsEmpty = false;
                this.Fields[player][r][c].Element = this.p[player].ElementEnumNum(i);
                // Each orb gets the piece's element and one of two texture variants.
                this.Fields[player][r][c].SetNewTexture(this.p[player].ElementEnumNum(i).ToString(), rand.Next(2)); // Update Pic
               

                // If the element was missing, set the attribute.
                if (!this.Fields[player][r][c].IsVisible)
                {
                    // If any written cell was hidden, every square is reset to its grid position
                    // and shown again.
                    areaChanged = true;
                    this.Fields[player][r][c].IsVisible = true;
                }
            }
            // Shift row locations if necessary:
            if (areaChanged == true)
            {
                this.ResetFieldPositionsAfterQuake();
            }

            // Finds clears for the landed orbs and starts their animations. The size counts group
            // cells plus occupied nearby cells.
            int sizeOfAreaClear = this.CheckAndPerformAreaRemoval(player);

            // Scores even when nothing cleared: a landing always gives the base points.
            this.UpdateScores(player, sizeOfAreaClear);

            // Start new piece falling, set location to start
            if (sizeOfAreaClear == 0)
            {
                // Otherwise this is done once the animation finishes
                this.StartNewPieceFalling( player);
            }
            else
            {
                // After a clear, counter 28 totals cleared squares and 27 counts clearing
                // landings. The next piece then spawns from InformAnimationDone.
                game.FeatCounts[player][28] += sizeOfAreaClear;
                game.FeatCounts[player][27]++;

            }
            // Counter 20 counts every settled piece.
            game.FeatCounts[player][20]++;

        }

        /// <summary>
        /// Adds points to both score and gold: 1 base, +1 when Options[0] is 1, +1 for the
        /// handicap-favoured player, and the Death streak when the piece is Death. A clear adds a
        /// size-based bonus, raises Clears, may raise the level and fall speed, and shows the gain
        /// as a scrolling text.
        /// </summary>
        private void UpdateScores(int player, int sizeOfClear)
        {
            int lastLevel = this.data.Level;
            int scoreAdjust = 1;
            if (game.Options[0] == 1)
            {
                scoreAdjust += 1;
            }
            if ((game.Handicap < 0 && player == 0 || game.Handicap > 0 && player == 1))
            {
                scoreAdjust++;
            }
            if (p[player].ElementEnumNum(0) == Element.Elements.Death)
            {
                scoreAdjust += numConsecutiveDeathDrop[player];
            }
            // determine levels
            if (sizeOfClear > 0)
            {
                // advanceAdjust is 0 for a Handicap of -1 to 1. It is 1 for the player a handicap
                // of 2 or more favours, and -1 for the other player.
                int advanceAdjust = Math.Abs(game.Handicap) <= 1 ? 0 : game.Handicap < -1 && player == 0 || game.Handicap > 1 && player == 1 ? 1 : -1;
                this.data.Clears++;

                if (game.singlePlayer)
                {
                    // In single player an odd Clears value is bumped to even, so every clear
                    // counts 2 and a level takes 4 clears instead of 8; for example, 0 becomes 1,
                    // then 2.
                    if (this.data.Clears % 8 == 1 || this.data.Clears % 8 == 3 || this.data.Clears % 8 == 5 || this.data.Clears % 8 == 7)
                    {
                        this.data.Clears++;
                    }
                }

                // Bonus = (size - (7 - advanceAdjust))^2, minus (size - 18)^2 when size is above
                // 18, plus 5 * Options[0]. For example, size 9 with no handicap and Options[0] = 1
                // gives 4 + 5 = 9; with base 1 and the +1 the total is 11.
                scoreAdjust += (int)(Math.Pow((double)(sizeOfClear - (7 - advanceAdjust)), 2.0) -
                    Math.Pow(sizeOfClear > NUM_ROWS ? sizeOfClear - NUM_ROWS : 0, 2.0) + game.Options[0] * 5);
                // Eight clears per level; for example, Clears 16 gives level 3.
                this.data.Level = (int)(Math.Floor((double)(this.data.Clears / 8f))) + 1;
                if (lastLevel != this.data.Level)
                {
                    // player level up
                    float levelFactor = 1.18f;
                    if (game.Options[1] == 0)
                    {
                        levelFactor = 1.18f;
                    }
                    else if (game.Options[1] == 1)
                    {
                        levelFactor = 1.08f;
                    }
                    else if (game.Options[1] == 2)
                    {
                        levelFactor = 1.25f;
                    }
                    // Speed is 2 * levelFactor^(Level - advanceAdjust); for example, level 3 at
                    // 1.18 gives about 3.29.
                    p[player].Velocity = (float)(2.0 * Math.Pow(levelFactor, this.data.Level - advanceAdjust));
                    if (!game.singlePlayer)
                    {
                        if (game.Handicap == 0)
                        {
                            // Without handicap both players share the speed; otherwise the other
                            // player uses Level + advanceAdjust.
                            p[1-player].Velocity = p[player].Velocity;
                        }
                        else
                        {
                            p[1-player].Velocity = (float)(2.0 * Math.Pow(levelFactor, this.data.Level + advanceAdjust));
                        }
                    }
                    StartNewRisingText("Level: " + this.data.Level.ToString(), -50, 0, Color.White, 500);
                    if (this.data.Level == 2 && game.singlePlayer && game.tutorialMode && !tutorialEventOccured[4])
                    {
                        tutorialEvent = 4;
                        tutorialEventOccured[4] = true;
                    }
                }

                

                // scrolling text + adjust
                ScrollingText text = new ScrollingText();
                text.Initialize(this.game, this.game.ModeNineFont);
                
                // The text starts at the landed piece's origin cell on screen and slides to the
                // score area on that player's side over 2000 ms.
                int startX = p[player].cLoc0 * 32 + game.OffsetX_TitleSafeAreaLeft + (player > 0 ? game.OffsetX_Player2 : 0);
                int startY = p[player].rLoc0 * 32 + game.OffsetY_TitleSafeAreaTop;
                text.StartScrollingText("+"+scoreAdjust.ToString(), startX, startY, (graphics.Viewport.TitleSafeArea.Center.X+ (player > 0 ? 60 : -110)), graphics.Viewport.TitleSafeArea.Y + game.OffsetY_ElementRow2 + 65, Color.Gold, 2000);
                ScrollingTexts.Add(text);
                // Feat 7 is awarded once per match, when the Menu's stored area count plus this
                // match's clears plus this one reaches a multiple of 1000. Counter 7 then holds
                // 1000.
                if ((((Menu)states[GameState.Menu]).PlayerNumAreasCleared[player] + game.FeatCounts[player][27] + 1) % 1000 == 0
                     && game.FeatCounts[player][7] == 0)
                     
                {
                    StartNewRisingText("New Feat", ((int)((player - 0.5f) * 700)) - 30, 50, Color.Green, 700);
                    game.FeatCounts[player][7] = 1000;
                }
            }
            this.data.Gold[player] += scoreAdjust;
            this.data.Score[player] += scoreAdjust;
            // Two-player feat 1 is awarded once, at 5000 points.
            if(this.data.Score[player] >= 5000 && !game.singlePlayer && 
                game.FeatCounts[player][1] == 0)
            {
                game.FeatCounts[player][1] = 1;
                StartNewRisingText("New Feat", ((int)((player - 0.5f) * 700)) - 30, 50, Color.Green, 700);
            }
            if (game.singlePlayer)
            {
                if (game.tutorialMode)
                {
                    // Tutorial message 1 opens the first time gold reaches 5, the lowest base
                    // price in the table.
                    if (this.data.Gold[player] >= 5 && !tutorialEventOccured[1])
                    {
                        tutorialEvent = 1;
                        tutorialEventOccured[1] = true;
                        
                    }
                    
                }// Check to see if 15 pieces dropped without any purchase made
                else if (game.FeatCounts[player][20] == 15
                && game.FeatCounts[player][21]
                + game.FeatCounts[player][22]
                + game.FeatCounts[player][23]
                + game.FeatCounts[player][24]
                + game.FeatCounts[player][25]
                + game.FeatCounts[player][26] == 0)
                {
                    // Outside the tutorial, message 7 opens when 15 pieces have settled (counter
                    // 20, raised after this call) with no purchases (counters 21 to 26).
                    this.tutorialEventOccured[7] = true;
                    this.tutorialEvent = 7;
                }
            }
        }

        /// <summary>
        /// Creates a rising text that starts 50 pixels left of the TitleSafeArea centre plus the
        /// offsets and rises 100 pixels.
        /// </summary>
        public void StartNewRisingText(string text, int xOff, int yOff, Color color, int time)
        {
            RisingText riseText = new RisingText();
            riseText.Initialize(this.game, this.game.ModeNineFont);
            int startingX, startingY, endingX;
            startingX = graphics.Viewport.TitleSafeArea.Center.X - 50;
            startingY = graphics.Viewport.TitleSafeArea.Center.Y;
            // The text drifts left by 12 pixels per character, or by 84 for greed texts; for
            // example, 'Level: 3' drifts 96.
            endingX = text.Contains("Greed") ? 84 : text.Length * 12;

            riseText.StartRisingText(text,
                startingX + xOff,
                startingY + yOff,
                startingX - endingX + xOff,
                startingY - 100 + yOff, 
                2.0f, 4.0f, color, time);
            this.RisingTexts.Add(riseText);
        }

        // Returns a list of squares that would be cleared
        private List<Point> ClearGlowTest(Square[][] testField, Piece testPiece)
        {   
            // Create Locations :
            List<Point> locList = new List<Point> ();
            // For each orb of the test piece, floods its group in testField with player -1, so the
            // real clear lists are not consulted.
            int areaSum = 0;            
            for (int i = 0; i < 4; i++ )
            {
                if (testPiece.ElementEnumNum(i) != Element.Elements.None)  // Does not include double gem part.
                {
                    List<Point> tempToRemoveList = new List<Point>();
                    List<Point> tempBoundryList = new List<Point>();
                    Element.Elements eMatch = testPiece.ElementEnumNum(i);
                    // Each orb starts with fresh lists, so two orbs in one group add its cells
                    // twice, which only repeats entries in the glow list.
                    areaSum = AreaCheck(testField, -1, testPiece.rLocs[0] + (i > 0 ? testPiece.rLocs[i] : 0), testPiece.cLocs[0] + (i>0 ? testPiece.cLocs[i] : 0), eMatch,
                        false, ref tempToRemoveList, ref tempBoundryList);
                    if (areaSum >= NUM_SQUARES_NEEDED_FOR_CLEAR)
                    {
                        foreach (Point point in tempToRemoveList)
                        {
                            locList.Add(point);
                        }
                    }
                }
            }
            return locList;
        }

        private int CheckAndPerformAreaRemoval(int player)
        {
            
            // Runs one clear pass for the landed piece. Each orb's group is flooded in the real
            // field; groups of 9 or more are recorded, their element handler adds nearby cells and
            // an animation starts. Returns group sizes plus nearby cells still occupied inside the
            // field, or 0.
            List<Point> allElementSquareRemovalList = new List<Point>();
            int sizeOfAreaClear = 0;
            int totalClearSize = 0;
            for (int i = 0; i < 4; i++)
            {
                if (this.p[player].ElementEnumNum(i) != Element.Elements.None)  // Does not include double gem part.
                {
                    List<Point> tempAreaRemovalList = new List<Point>();
                    List<Point> tempElementalSquareRemovalList = new List<Point>();
                    Element.Elements eMatch = this.p[player].ElementEnumNum(i);
                    // AreaRemovalList keeps earlier groups' cells, so a second orb of an already
                    // recorded group floods nothing and returns 0.
                    sizeOfAreaClear = AreaCheck(this.Fields[player], player , this.p[player].rLocs[0] + (i > 0 ? this.p[player].rLocs[i] : 0), this.p[player].cLocs[0] + (i > 0 ? this.p[player].cLocs[i] : 0), 
                        eMatch, false, ref tempAreaRemovalList, ref tempElementalSquareRemovalList);
                    if (sizeOfAreaClear >= NUM_SQUARES_NEEDED_FOR_CLEAR)
                    {
                        totalClearSize += sizeOfAreaClear;
                        //first area clear needs ID
                        this.ElementsClearListGroup[player].Add(this.ElementsClearListGroup[player].Count, new List<Point>[2]);
                        // The new key is the Count before adding, so ids run 0, 1, 2, and Count -
                        // 1 is the entry just added.
                        this.ElementsClearListGroup[player][this.ElementsClearListGroup[player].Count - 1][0] = new List<Point>();
                        foreach (Point point in tempAreaRemovalList)
                        {
                            this.AreaRemovalList[player].Add(point);
                            this.ElementsClearListGroup[player][this.ElementsClearListGroup[player].Count - 1][0].Add(new Point(point.X, point.Y));
                        }
                        switch (eMatch)
                        {
                            case Element.Elements.Fire:
                                AreaHandlerFire(player, ref tempAreaRemovalList, ref tempElementalSquareRemovalList);
                                break;
                            case Element.Elements.Acid:
                                AreaHandlerAcid(player, ref tempAreaRemovalList, ref tempElementalSquareRemovalList);
                                break;
                            case Element.Elements.Water:
                                AreaHandlerWater(player, ref tempAreaRemovalList, ref tempElementalSquareRemovalList);
                                break;
                            case Element.Elements.Bomb:
                                AreaHandlerBomb(player, ref tempAreaRemovalList, ref tempElementalSquareRemovalList);
                                break;
                            case Element.Elements.Quake:
                                AreaHandlerQuake(player, ref tempAreaRemovalList, ref tempElementalSquareRemovalList);
                                break;
                        }
                        ElementsClearListGroup[player][this.ElementsClearListGroup[player].Count - 1][1] = new List<Point>();
                        foreach (Point point in tempElementalSquareRemovalList)
                        {
                            allElementSquareRemovalList.Add(point);
                            ElementsClearListGroup[player][this.ElementsClearListGroup[player].Count - 1][1].Add(new Point(point.X, point.Y));
                        }
                        // The animation receives the group id, which is how it reaches the cells
                        // through AreaLocs and NearbyLocs.
                        eAnimations.StartAnimating(player, eMatch, ElementsClearListGroup[player].Count - 1);
                    }
                    
                }
                // Two-player feat 4 is awarded for a landing that produces two or more groups.
                if (ElementsClearListGroup[player].Count > 1 && !game.singlePlayer && game.FeatCounts[player][4] == 0)
                {

                    game.FeatCounts[player][4] = 1;
                    
                    StartNewRisingText("New Feat", ((int)((player - 0.5f) * 700)) - 30, 50, Color.Green, 700);
                }
            }
            //Remove intersects
            foreach (Point point in AreaRemovalList[player].Intersect(allElementSquareRemovalList))
            {
                // Nearby cells that are also group cells are dropped from every nearby list, so
                // each is counted and animated once.
                for (int j = 0; j < ElementsClearListGroup[player].Count; j++)
                {
                    if (ElementsClearListGroup[player][j][1].Contains(point))
                    {

                        ElementsClearListGroup[player][j][1].Remove(point);
                    }
                }
            }
            // Count nearby squares that are still present
            for (int j = 0; j < ElementsClearListGroup[player].Count; j++)
            {
                // Only nearby cells still occupied and in rows 0 to 17 add to the size. Water's
                // empty cells and acid's row-19 marker add nothing.
                foreach (Point p in ElementsClearListGroup[player][j][1])
                {
                    if (p.X >= 0 && p.X < NUM_ROWS && !this.Fields[player][p.X][p.Y].IsEmpty)
                    {
                        totalClearSize++;
                    }
                }
            }
            return totalClearSize;
        }

        
        /// <summary>
        /// Fire adds each occupied cell directly above the group that is not itself part of the
        /// group.
        /// </summary>
        private void AreaHandlerFire(int player, ref List<Point> tempAreaList, ref List<Point> tempElementList)
        {
            Point p;
            foreach (Point point in tempAreaList)
            {//if square above not empty, burn it
                p = new Point(point.X - 1, point.Y);
                if (!tempAreaList.Contains(p) && point.X - 1 >= 0 && !this.Fields[player][point.X - 1][point.Y].IsEmpty)
                {
                    tempElementList.Add(p);
                }
            }
        }

        /// <summary>
        /// Acid adds one target per group cell whose lower neighbour is outside the group: the
        /// first occupied cell further down that column, or row 19 when there is none.
        /// </summary>
        private void AreaHandlerAcid(int player, ref List<Point> tempAreaList, ref List<Point> tempElementList)
        {
            foreach (Point point in tempAreaList)
            {
                if (!tempAreaList.Contains(new Point(point.X +1, point.Y)))
                {
                    tempElementList.Add(new Point(this.FindAcidTargetRow(player, point.X, point.Y), point.Y));
                }
            }
        }

        public void AreaHandlerWater(int player, ref List<Point> tempAreaList, ref List<Point> tempElementList)
        {

            // Water:  Every empty square below the area is filled.
            Point point;
            foreach (Point areaPoint in tempAreaList)
            {
                // Scans from the bottom row up to just below the group cell; cells already listed
                // are skipped.
                for (int r = this.NumRows - 1; r > areaPoint.X; r--)
                {
                    point = new Point(r, areaPoint.Y);
                    if (this.Fields[player][r][areaPoint.Y].IsEmpty && !tempElementList.Contains(point))
                    {
                        tempElementList.Add(point);
                    }
                }
            }

        }

        /// <summary>
        /// Finds the lowest empty cell below p in its column, scanning up from row 17. Returns (-1,
        /// -1) when there is none.
        /// </summary>
        private Point RoomBelowPt(Point p, int player)
        {
            for (int r = NUM_ROWS - 1; r > p.X; r--)
            {// bottom up approach to reattach pieces.
                if (this.Fields[player][r][p.Y].IsEmpty)
                {
                    return new Point(r, p.Y);
                }
            }
            return new Point(-1, -1);
        }

        /// <summary>
        /// Surveys each group cell again in blast mode (element None, oneAwayOK true). That cell
        /// and its eight neighbours go to the nearby list, and any Bomb reached passes the blast on
        /// to its own eight neighbours, so adjacent bombs chain.
        /// </summary>
        private void AreaHandlerBomb(int player, ref List<Point> tempAreaList, ref List<Point> tempElementList)
        {
            // Bomb: Set explosion located at center 
            // All contiguous bombs
            int bombCount = 0;
            foreach (Point point in tempAreaList)
            {
                bombCount += AreaCheck(this.Fields[player], player, point.X, point.Y, Element.Elements.None, true, ref tempAreaList, ref tempElementList);
            }
        }

        /// <summary>
        /// Each column is scanned from row 17 upward. The first occupied cell not in the group is
        /// added, and setting r to -1 ends that column's scan.
        /// </summary>
        private void AreaHandlerQuake(int player, ref List<Point> tempAreaList, ref List<Point> tempElementList)
        {
            // Quake:  the top square of every column is taken
            for (int c = 0; c < NUM_COLS; c++)
            {
                for (int r = NUM_ROWS - 1; r >= 0; r--)
                {// bottom up approach
                    Point p = new Point(r, c);
                    if (this.Fields[player][r][c].IsEmpty == false && !tempAreaList.Contains(p))
                    {
                        tempElementList.Add(p);
                        r = -1;
                    }
                }
            }
        }

        /// <summary>
        /// Surveys connected squares of the checked element, collecting area and nearby squares.
        /// </summary>
        /// <param name="field">Field to survey</param>
        /// <param name="player">Player Index, -1 for a test field</param>
        /// <param name="r">Row Number</param>
        /// <param name="c">Column Number</param>
        /// <param name="eCheck">Element to check</param>
        /// <returns>Count of visited squares.</returns>
        private int AreaCheck(Square [][] field, int player, int r, int c, Element.Elements eCheck, bool oneAwayOK,
            ref List<Point> tempAreaRemovalList, ref List<Point> tempElementalSquareRemovalList)
        {
            // Recursive flood from (r, c), returning the number of cells visited. In match mode
            // (oneAwayOK false) it follows up, down, left and right through cells of eCheck,
            // adding each to tempAreaRemovalList. In blast mode it adds the cell to
            // tempElementalSquareRemovalList and visits all eight neighbours, staying in blast
            // mode only through Bomb cells.
            if (r < 0 || c < 0 || r >= NUM_ROWS || c >= NUM_COLS)
            {
                return 0;
            }
            // Death orbs never match.
            if (eCheck == Element.Elements.Death)
            {// Death pieces can not be cleared :)
                return 0;
            }
            if (field[r][c].IsEmpty)
            {// Empty square fails check by default
                return 0;
            }
            // None matters only in blast mode. A non-blast call for None, as made from a blast
            // cell that is not a Bomb, stops here.
            if (eCheck == Element.Elements.None && !oneAwayOK)
            {
                return 0;
            }
            if (!oneAwayOK && eCheck != field[r][c].Element)
            {
                return 0;
            }

            Point p = new Point(r, c);
            // && binds tighter than ||, so the real list is checked only for player 0 or 1, while
            // the temporary list is always checked. In blast mode, claimed cells are still
            // entered.
            if (player >= 0 && AreaRemovalList[player].Contains(p) || tempAreaRemovalList.Contains(p))
            {
                if (!oneAwayOK)
                {
                    return 0;
                }
            }
            // Each cell enters the nearby list once, which also keeps blast recursion from
            // looping.
            if (tempElementalSquareRemovalList.Contains(p))
            {
                return 0;
            }
            int sum = 1;
            bool newOneAwayOK = false;
            if (!oneAwayOK)
            {
                tempAreaRemovalList.Add(p);
            }
            else if (tempElementalSquareRemovalList.Contains(p) && field[r][c].Element == eCheck)
            {
                tempAreaRemovalList.Add(p);
            }
            else
            {
                tempElementalSquareRemovalList.Add(p);
                // Only a Bomb cell keeps its neighbours in blast mode.
                newOneAwayOK = field[r][c].Element == Element.Elements.Bomb;
                sum += AreaCheck(field, player, r - 1, c - 1, eCheck, newOneAwayOK, ref tempAreaRemovalList, ref tempElementalSquareRemovalList);
                sum += AreaCheck(field, player, r - 1, c + 1, eCheck, newOneAwayOK, ref tempAreaRemovalList, ref tempElementalSquareRemovalList);
                sum += AreaCheck(field, player, r + 1, c - 1, eCheck, newOneAwayOK, ref tempAreaRemovalList, ref tempElementalSquareRemovalList);
                sum += AreaCheck(field, player, r + 1, c + 1, eCheck, newOneAwayOK, ref tempAreaRemovalList, ref tempElementalSquareRemovalList);
            }
            // Orthogonal neighbours are visited in both modes. In match mode each cell was added
            // to the list before these calls, so recursion cannot revisit it.
            sum += AreaCheck(field, player, r - 1, c, eCheck, newOneAwayOK, ref tempAreaRemovalList, ref tempElementalSquareRemovalList);
            sum += AreaCheck(field, player, r + 1, c, eCheck, newOneAwayOK, ref tempAreaRemovalList, ref tempElementalSquareRemovalList);
            sum += AreaCheck(field, player, r, c - 1, eCheck, newOneAwayOK, ref tempAreaRemovalList, ref tempElementalSquareRemovalList);
            sum += AreaCheck(field, player, r, c + 1, eCheck, newOneAwayOK, ref tempAreaRemovalList, ref tempElementalSquareRemovalList);

            return sum;
        }

        /// <summary>
        /// Hides every buy overlay; player 2's overlays exist only in two-player mode.
        /// </summary>
        internal void UpdateRedout()
        {
            
            for (int i = 0; i < 6; i++)
            {
                this.elementRedout[i].Visible = false;//every time return to screen
                if (!game.singlePlayer)
                    this.elementRedout[i+6].Visible = false;
            }
            
        }

        /// <summary>
        /// While a player holds Buy, each of their buy icons is greyed when gold is below its
        /// current price. Death's price includes the doubling per Death the opponent has queued.
        /// Releasing Buy clears them all.
        /// </summary>
        internal void UpdateGoldBag()
        {
            foreach (int playerNum in XBCInput.PlayersList())
            {
                int player = XBCInput.PlayerNumber(playerNum);
                if (XBCInput.IsActionPressed(playerNum, "Buy"))
                {
                    for (int i = 0; i < 5; i++)
                    {
                        // Overlay i covers element i + 1.
                        if (this.data.Gold[player] < this.ElementalPieceCost[player][i + 1])
                        {
                            this.elementRedout[player * 6 + i].Visible = true;
                        }
                        else
                        {
                            this.elementRedout[player * 6 + i].Visible = false;
                        }
                    }
                    if (!game.singlePlayer)
                    {
                        // Counts the same way as the Death purchase: slot 0 always, slots 1 and 2
                        // only when active.
                        int numOfBoughtPiecesByOpponent = (this.PieceQueue[1 - player][0].ElementEnumNum(0) == Element.Elements.Death ? 1 : 0) +
                            ((this.PieceQueue[1 - player][1].IsInQueueAndActive && this.PieceQueue[1 - player][1].ElementEnumNum(0) == Element.Elements.Death ? 1 : 0) +
                            (this.PieceQueue[1 - player][2].IsInQueueAndActive && this.PieceQueue[1 - player][2].ElementEnumNum(0) == Element.Elements.Death ? 1 : 0));

                        if (this.data.Gold[player] < this.ElementalPieceCost[player][(int)Element.Elements.Death] * (int)Math.Pow(2.0f, numOfBoughtPiecesByOpponent))
                        {
                            this.elementRedout[player * 6 + 5].Visible = true;
                        }
                        else
                        {
                            this.elementRedout[player * 6 + 5].Visible = false;
                        }
                    }
                    else if (this.data.Gold[player] < this.ElementalPieceCost[player][(int)Element.Elements.Death] * (int)Math.Pow(2.0f, this.computerAI.NumBoughtLast7))
                    {
                        this.elementRedout[player * 6 + 5].Visible = true;

                    }
                    else
                    {
                        this.elementRedout[player * 6 + 5].Visible = false;
                    }
                }
                else
                {
                    for (int i = 0; i < 6; i++)
                    {
                        this.elementRedout[player * 6 + i].Visible = false;//every time return to screen

                    }
                }
            }

        }
        /// <summary>
        /// Get the row occupying the highest square
        /// </summary>
        /// <param name="player">0,1 for P1 and P2</param>
        /// <returns></returns>
        internal int FindRowOfHighestSquare(int player)
        {
            // Returns the first row from the top holding any orb.
            for (int r = 0; r < NUM_ROWS; r++)
            {
                for (int c = 0; c < NUM_COLS; c++)
                {
                    if (!this.Fields[player][r][c].IsEmpty)
                    {
                        return r;
                    }
                }
            }
            // An empty field also gives 0, the same as a filled top row.
            return 0;
        }
        /// <summary>
        /// Returns the row above when it holds a non-Fire orb, otherwise -3.
        /// </summary>
        internal int FindFireTargetRow(int player, int r, int c)
        {
            if (r > 0 && !this.Fields[player][r - 1][c].IsEmpty && this.Fields[player][r - 1][c].Element != Element.Elements.Fire)
            {
                return r-1;
            }
            else
            {
                return -3;
            }
        }
        /// <summary>
        /// Returns the first occupied row below r in column c.
        /// </summary>
        internal int FindAcidTargetRow(int player, int r, int c)
        {
            for (int i = r+1; i < NUM_ROWS; i++)
            {
                if (!this.Fields[player][i][c].IsEmpty)
                {
                    return i;
                }
            }
            // 19 is past the last row (17) and means nothing is below. Clear counting skips it,
            // and RemovePointsFromColumn treats it as a pull into the bottom row.
            return 19;
        }
        
        /// <summary>
        /// Ignores a null player index.
        /// </summary>
        public void XBoxMotors(PlayerIndex? player, float leftSpeed, float rightSpeed)
        {
            if (player != null)
            {
                XBCInput.SetMotors(player, leftSpeed, rightSpeed);
            }
        }

        /// <summary>
        /// Finishes a clear. It removes the recorded cells and collapses their columns, frees
        /// animation resources, empties the clear lists, then looks for new groups in the shifted
        /// columns. A chained clear scores and delays the next fall by 2 seconds; otherwise the
        /// next piece spawns, and in the tutorial message 3 opens once.
        /// </summary>
        internal void InformAnimationDone(int player)
        {

            // RemoveSquares must run before the lists are cleared, because it reads them.
            List<int> shiftedColumns = this.RemoveSquares(player);
            this.eAnimations.CollectResources(player);
            this.ElementsClearListGroup[player].Clear();
            this.AreaRemovalList[player].Clear();
            int sizeOfClear = this.CheckForNewArea(player, shiftedColumns);
            if (sizeOfClear > 0)
            {
                // Do not want user to have control, so extend the fall starting time
                data.StartOfPieceFall[player] = data.StartOfPieceFall[player].AddSeconds(2.0);
                // The chain's animations have already started in CheckForNewArea, and no piece
                // spawns yet.
                this.UpdateScores(player, sizeOfClear);
            }
            else
            {
                this.StartNewPieceFalling(player);
                if (game.singlePlayer && game.tutorialMode && !tutorialEventOccured[3])
                {
                    tutorialEvent = 3;
                    tutorialEventOccured[3] = true;
                }
            }
        }

        /// <summary>
        /// Looks for new groups of 9 or more in every row of the given columns after a collapse.
        /// Each is recorded, handled and animated like a landing clear and counts as one more
        /// chain. Returns total group size plus 5 per chain since the last spawn (one group of 9 on
        /// the first chain gives 14), or 0 when nothing cleared.
        /// </summary>
        private int CheckForNewArea(int player, List<int> columnsRecentlyShifted)
        {
            // Both lists are for both removals and elements.
            List<Point> elementRemovalToRemoveList = new List<Point>();
            List<Point> tempElementList = new List<Point>();
            int sizeOfAreaRemoval = 0;
            int totalClearSize = 0;
            foreach (int columnToCheck in columnsRecentlyShifted)
            {
                // Rows are scanned top to bottom for every shifted column, not only the rows that
                // moved.
                for (int rowToCheck = 0; rowToCheck < NUM_ROWS; rowToCheck++)
                {
                    if (!this.Fields[player][rowToCheck][columnToCheck].IsEmpty)
                    {
                        List<Point> tempList = new List<Point>();
                        List<Point> tempBoundryList = new List<Point>();
                        Point loc = new Point(rowToCheck, columnToCheck);
                        // Cells already claimed are skipped and count as no group.
                        sizeOfAreaRemoval = 0;
                        // tempElementList gathers claimed and nearby cells after each flood, so
                        // later cells of a group already found are skipped.
                        if (!tempElementList.Contains(loc))
                        {
                            Element.Elements el = this.Fields[player][rowToCheck][columnToCheck].Element;
                            sizeOfAreaRemoval = AreaCheck(this.Fields[player], player, rowToCheck, 
                                 columnToCheck, el, false, ref tempList, ref tempBoundryList);
                            
                            foreach (Point removeLoc in this.AreaRemovalList[player])
                            {
                                tempElementList.Add(removeLoc);
                            }
                            foreach (Point removeLoc in elementRemovalToRemoveList)
                            {
                                tempElementList.Add(removeLoc);
                            }
                        }
                        if (sizeOfAreaRemoval >= NUM_SQUARES_NEEDED_FOR_CLEAR)
                        {
                            chaining[player] += 1;
                            // The second chain of a spawn earns two-player feat 3.
                            if (chaining[player] == 2 && !game.singlePlayer)
                            {
                                game.FeatCounts[player][3]++;
                                StartNewRisingText("New Feat", ((int)((player - 0.5f) * 700)) - 30, 50, Color.Green, 700);
                            }
                            totalClearSize += sizeOfAreaRemoval;
                            // add to first empty space in elementclearlistgroup -> first is 0
                            ElementsClearListGroup[player].Add(ElementsClearListGroup[player].Count, new List<Point>[2]);
                            List<Element.Elements> inGroupElements = new List<Element.Elements>();
                            ElementsClearListGroup[player][ElementsClearListGroup[player].Count - 1][0] = new List<Point>();
                            foreach (Point removeLoc in tempList)
                            {
                                AreaRemovalList[player].Add( removeLoc);
                                ElementsClearListGroup[player][ElementsClearListGroup[player].Count - 1][0].Add(new Point(removeLoc.X, removeLoc.Y));
                                if (!inGroupElements.Contains(this.Fields[player][removeLoc.X][removeLoc.Y].Element))
                                {
                                    inGroupElements.Add(this.Fields[player][removeLoc.X][removeLoc.Y].Element);
                                }
                            }
                            foreach (Element.Elements eMatch in inGroupElements)
                            {// just in case there are two different colors in the zone...
                                switch (eMatch)
                                {
                                    case Element.Elements.Fire:
                                        AreaHandlerFire(player, ref tempList, ref tempBoundryList);
                                        break;
                                    case Element.Elements.Acid:
                                        AreaHandlerAcid(player, ref tempList, ref tempBoundryList);
                                        break;
                                    case Element.Elements.Water:
                                        AreaHandlerWater(player, ref tempList, ref tempBoundryList);
                                        break;
                                    case Element.Elements.Bomb:
                                        AreaHandlerBomb(player, ref tempList, ref tempBoundryList);
                                        break;
                                    case Element.Elements.Quake:
                                        AreaHandlerQuake(player, ref tempList, ref tempBoundryList);
                                        break;
                                }
                            }
                            ElementsClearListGroup[player][this.ElementsClearListGroup[player].Count -1][1] = new List<Point>();
                            foreach (Point elementLoc in tempBoundryList)
                            {
                                elementRemovalToRemoveList.Add(elementLoc);
                                ElementsClearListGroup[player][this.ElementsClearListGroup[player].Count - 1][1].Add(new Point(elementLoc.X,elementLoc.Y));
                            }

                            foreach (Element.Elements eMatch in inGroupElements)
                            {// just in case there are two different colors in the zone...
                                eAnimations.StartAnimating(player, eMatch, ElementsClearListGroup[player].Count - 1);
                            }
                        }
                        tempList.Clear();
                        tempBoundryList.Clear();
                   }
                }
            }
            //Remove intersects
            foreach (Point point in AreaRemovalList[player].Intersect(elementRemovalToRemoveList))
            {
                for (int j = 0; j < ElementsClearListGroup[player].Count; j++)
                {
                    if (ElementsClearListGroup[player][j][1].Contains(point))
                    {

                        ElementsClearListGroup[player][j][1].Remove(point);
                    }
                }
            }

            // Claimed cells are forgotten here, but the recorded groups stay in
            // ElementsClearListGroup for RemoveSquares once the new animations finish.
            AreaRemovalList[player].Clear();

            // chaining keeps its value across calls until the next spawn, so each further chain
            // adds 5 more.
            return (totalClearSize > 0 ? totalClearSize + 5 * chaining[player] : 0);
        }

        /// <summary>
        /// Collects every group and nearby cell of this player, removes duplicates, sorts them top
        /// row first and drops the column above each one. Returns the columns touched, in
        /// first-seen order, for CheckForNewArea.
        /// </summary>
        public List<int> RemoveSquares(int player)
        {
            List<Point> tmp = new List<Point>();
            foreach (KeyValuePair<int, List<Point>[]> key in ElementsClearListGroup[player])
            {
                tmp.AddRange(ElementsClearListGroup[player][key.Key][0]);
                tmp.AddRange(ElementsClearListGroup[player][key.Key][1]);
            }

            List<int> columnsCheck = new List<int>();
            if (tmp.Count == 0)
            {
                return columnsCheck;
            }
            tmp = tmp.Distinct().ToList();
            // Top rows first keeps lower row numbers valid, because dropping a column at row r
            // only moves rows above r.
            tmp.Sort(PointSort);
            List<Point> pointsRemovedByColumn = new List<Point>();
            // The running batch is flushed whenever a column is met for the first time, so each
            // batch holds the points gathered since the previous new column.
            foreach (Point p in tmp)
            {
                if (!columnsCheck.Contains(p.Y))
                {
                    columnsCheck.Add(p.Y);
                    RemovePointsFromColumn(player, pointsRemovedByColumn);
                }
                pointsRemovedByColumn.Add(p);
            }
            RemovePointsFromColumn(player, pointsRemovedByColumn);
            return columnsCheck;

        }
        /// <summary>
        /// Processes one batch. It first closes empty gaps above the first point in its column,
        /// then for each point inside the field drops the column above into it, repeating while the
        /// cell stays empty. A point past the bottom (acid's row 19) instead pulls the column down
        /// into an empty bottom row.
        /// </summary>
        private void RemovePointsFromColumn(int player, List<Point> pointsRemovedByColumn)
        {
            if (pointsRemovedByColumn.Count == 0)
            {
                return;
            }
            // For rows 1 up to the first point's row, each empty cell takes the cells above it.
            for (int i = 1; i < pointsRemovedByColumn[0].X; i++)
            {
                if (this.Fields[player][i][pointsRemovedByColumn[0].Y].IsEmpty)
                {
                    DropColumnOneSpace(player, i, pointsRemovedByColumn[0].Y);
                }
            }
            foreach (Point p in pointsRemovedByColumn)
            {
                if (p.X < NUM_ROWS && p.X >= 0)  // X<0 when overlap with +2 on removal
                {
                    int i = 0;
                    // After each drop, an empty cell means the cell above was empty too. i counts
                    // these, and the loop stops when an orb arrives or i + 1 reaches the row.
                    do
                    {
                        DropColumnOneSpace(player, p.X, p.Y);
                        if (this.Fields[player][p.X][p.Y].IsEmpty)
                        {
                            i += 1;
                        }
                    } while (i + 1 < p.X && this.Fields[player][p.X][p.Y].IsEmpty); // Just in case the square has nothing behind it
                }
                // Makes up to 16 drops into row 17, stopping as soon as it holds an orb.
                if (p.X > NUM_ROWS && this.Fields[player][NUM_ROWS - 1][p.Y].IsEmpty)
                {
                    for (int i = 1; i + 1 < NUM_ROWS && this.Fields[player][NUM_ROWS - 1][p.Y].IsEmpty; i++)
                    {
                        DropColumnOneSpace(player, NUM_ROWS -1, p.Y);
                    }
                }
            }
            pointsRemovedByColumn.Clear();
        }
      
        /// <summary>
        /// Orders points by row, then by column, both ascending.
        /// </summary>
        private static int PointSort(Point a, Point b)
        {
             if (a.X > b.X) return 1;
             if (a.X < b.X) return -1;
            if (a.Y == b.Y) return 0;
            if (a.Y <= b.Y) return -1;
            else return 1;

        }
        
        /// <summary>
        /// Shifts rows 0 to r - 1 of column c down one, overwriting row r and emptying row 0. A
        /// texture is reloaded only when the element in a cell changes.
        /// </summary>
        private void DropColumnOneSpace(int player, int r, int c)
        {
            // Drop = Set above values down.  r will be overwritten.
            for (int i = r; i > 0; i--)
            {
                this.Fields[player][i][c].IsEmpty = this.Fields[player][i - 1][c].IsEmpty;
                if (!this.Fields[player][i][c].IsEmpty)
                {
                    if (this.Fields[player][i][c].Element != this.Fields[player][i - 1][c].Element)
                    {
                        this.Fields[player][i][c].SetNewTexture(this.Fields[player][i - 1][c].Element.ToString(), rand.Next(2));
                        this.Fields[player][i][c].Element = this.Fields[player][i - 1][c].Element;

                    }
                }
            }
            // Initialize Cell Above to empty
            this.Fields[player][0][c].IsEmpty = true;
        }
        /// <summary>
        /// Runs ShiftingSquaresDownNTimes on each column after row r was emptied.
        /// </summary>
        internal void CompressColsBelowRow(int player, int r)
        {// This is after the row r is cleared.
            bool [] colsMoved = new bool [NUM_COLS];
            for (int i = 0; i < NUM_COLS; i++)
            { 
                if (!colsMoved[i])
                {
                    colsMoved[i] = ShiftingSquaresDownNTimes(player, r, i);
                }
            }
        }

        /// <summary>
        /// Pulls column c down one row into the gap at or below row r. If row r holds an orb, the
        /// first empty row below it becomes the start instead; with no empty row below, or r past
        /// the field, it returns true without changes. Each empty cell then takes the cell above.
        /// </summary>
        private bool ShiftingSquaresDownNTimes(int player, int r, int c)
        {// This shifts squares down to the appropriate bottom gap
            bool pastFirstCell = false;
            if (r+1 > NUM_ROWS) return true;
            for (int i = r; i > 0; i--)
            {
                if (!pastFirstCell && !this.Fields[player][i][c].IsEmpty)
                {
                    // Don't overwrite this square, go to first empty space
                    int emptyRow = r + 1;
                    while (emptyRow < NUM_ROWS && !this.Fields[player][emptyRow][c].IsEmpty)
                    {//find the top empty slot below it
                        emptyRow += 1;
                    }
                    if (emptyRow > NUM_ROWS - 1)
                    {
                        return true;
                    }
                    i = emptyRow;
                }
                pastFirstCell = true;
                if (this.Fields[player][i][c].IsEmpty)
                {// Overwrite and move local attributes
                    this.Fields[player][i][c].IsEmpty = this.Fields[player][i - 1][c].IsEmpty;
                    Point point = new Point(i - 1, c);
                    List<Point> temp = null;
                    // Any clear-list entry for the moving cell is moved with it, so pending
                    // removals and animations follow the orb.
                    foreach (KeyValuePair<int, List<Point>[]>key in ElementsClearListGroup[player])
                    {
                        foreach (List<Point> list in key.Value)
                        {
                            if (list.Contains(point))
                            {
                                temp = list;
                            }
                        }
                    }
                    if (temp != null)
                    {
                        temp.Remove(point);
                        temp.Add(new Point(i, c));
                    }
                    
                    if (!this.Fields[player][i][c].IsEmpty)
                    {
                        // Overwrite square and empty the one above
                        this.Fields[player][i][c].Element = this.Fields[player][i - 1][c].Element;
                        this.Fields[player][i][c].SetNewTexture(this.Fields[player][i][c].Element.ToString(), rand.Next(2));
                        this.Fields[player][i - 1][c].IsEmpty = true;

                    }
                }
            }
            return false;
        }

        #region Gameplay Util
        /// <summary>
        /// Stops both controllers' motors, restores square positions and resets each piece's origin
        /// row. It then picks Fireworks for two-player games or a single-player mode 0 win, and
        /// GameOver otherwise.
        /// </summary>
        private void EndGame()
        {
            this.XBoxMotors (XBCInput.Player1, 0, 0);
            this.XBoxMotors(XBCInput.Player2, 0, 0);
            this.ResetFieldPositionsAfterQuake();
            for (int i = 0; i < XBCInput.PlayersList().Count; i++)
            {
                this.p[i].rLoc0 = 0;
            }
            if (!game.singlePlayer || (game.singlePlayerMode == 0 && game.FeatCounts[0][29] > 0))
            {
                stage = Stage.Fireworks;
            }
            else
            {
                stage = Stage.GameOver;
            }
        }
        internal void StartNewPieceFalling(int player)
        {
            // Spawns the next piece from queue slot 0. An unlocked spawn first resets greed,
            // prices and the Death streak; a locked one keeps them.
            if (!this.elementLock[player])
            {
                this.numPiecesBoughtSinceRegularDrop[player] = 0;
                this.ElementalPieceCost[player] = this.InitialElementalPieceCost;
                this.numConsecutiveDeathDrop[player] = 0;
            }
            this.randomPieceInQueue[player] = false;
            this.p[player].Reset(PieceQueue[player][0].Shape,
                                 PieceQueue[player][0].ElementEnums);
            // Forces DoUpdateRunning to recompute the glow preview for the new piece.
            this.p[player].ChangedColumn = true;

            if (this.EffectsCues.Count > 0)
            {
                // Every finished cue is dropped and released at each spawn.
                foreach (Cue c in this.EffectsCues.ToArray())
                {
                    // Iterating a copy lets stopped cues be removed from the live list and
                    // disposed.
                    if (!c.IsPlaying)
                    {
                        this.EffectsCues.Remove(c);
                        c.Dispose();
                    }
                }
            }
            // A Death spawn counts for the opponent (feat at 50), plays a cue and extends this
            // player's streak.
            if (this.p[player].ElementEnums[0] == Element.Elements.Death)
            {
                if (!game.singlePlayer)
                {// Opponent gets one for death
                    game.FeatCounts[1 - player][0]++;
                    if (game.FeatCounts[1 - player][0] == 50)
                        StartNewRisingText("New Feat", ((int)(((player + 1) % 2 - 0.5f) * 700)) - 30, 50, Color.Green, 700);
                }
                Cue DeathCue = game.ESBank.GetCue("demented-sfxsource-7786");
                EffectsCues.Add(DeathCue);
                DeathCue.Play();
                this.numConsecutiveDeathDrop[player] += 1;
            }

            // holdingLock without holdingPiece is the state right after HoldPiece swapped a piece
            // back. Slot 0 then takes back, from holdp, the piece that was next before the swap.
            if (holdingLock[player] && !holdingPiece[player])
            {
                PieceQueue[player][0].Reset(holdp[player].Shape, holdp[player].ElementEnums);
            }
            else if (PieceQueue[player][1].IsInQueueAndActive)
            {
                // The queue shifts forward: slot 1 to 0, slot 2 to 1 if active, and slot 2 goes
                // inactive.
                PieceQueue[player][0].Reset(PieceQueue[player][1].Shape,
                                            PieceQueue[player][1].ElementEnums);
                PieceQueue[player][1].IsInQueueAndActive = PieceQueue[player][2].IsInQueueAndActive;
                if (PieceQueue[player][1].IsInQueueAndActive)
                {
                    PieceQueue[player][1].Reset(PieceQueue[player][2].Shape,
                                            PieceQueue[player][2].ElementEnums);
                    PieceQueue[player][2].IsInQueueAndActive = false;
                }

            }
            else
            {
                // Random draw option also deactivates death lock
                this.elementLock[player] = false;
                this.randomPieceInQueue[player] = true;
                Element.Elements[] elements = new Element.Elements[4];
                for (int i = 0; i < 4; i++)
                {
                    elements[i] = Piece.RandElement(rand.Next(0, 50));
                }
                // The two random indices can be equal, which leaves the draw unchanged; otherwise
                // one orb copies another.
                elements[rand.Next(0, 4)] = elements[rand.Next(0, 4)];  // Boost original by forcing a second element of the same
                PieceQueue[player][0].Reset((Piece.Shapes)rand.Next(0, 7), elements);

            }
            holdingLock[player] = false;
            // StartOfPieceFall is wall-clock time; a running animation pushes it 2 seconds later.
            data.StartOfPieceFall[player] = DateTime.Now;
            if (this.eAnimations.InProgress(player))
            {
                data.StartOfPieceFall[player] = data.StartOfPieceFall[player].AddSeconds(2.0);
            }

            // Reset Chains
            this.chaining[player] = 0;

        }
        /// <summary>
        /// Cells outside the field count as not empty, so the edges act as walls for callers.
        /// </summary>
        public bool IsSquareEmpty(int player, int r, int c)
        {
            if (r < 0 || c < 0 || r >= NUM_ROWS || c >= NUM_COLS)
            {
                return false;
            }
            if (this.Fields[player][r][c].IsEmpty)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Table price only; callers apply Death's doubling per queued opponent Death.
        /// </summary>
        internal int CostForElement(int player, Element.Elements e)
        {
            return ElementalPieceCost[player][(int)e];
        }
        /// <summary>
        /// Allows one hold per spawn. The first hold moves slot 0 to holdp and gives slot 0 a
        /// random piece; the next hold swaps slot 0 and holdp. holdingPiece flips each time.
        /// </summary>
        internal void HoldPiece(int player, Piece piece)
        {
            if (holdingLock[player])
            {
                return;
            }
            if (holdingPiece[player])
            {
                Piece.Shapes shape = PieceQueue[player][0].Shape;
                Element.Elements[] elements = PieceQueue[player][0].ElementEnums;
                PieceQueue[player][0].Reset(holdp[player].Shape, holdp[player].ElementEnums);
                holdp[player].Reset(shape, elements);

            }
            else
            {
                holdp[player].Reset(PieceQueue[player][0].Shape, PieceQueue[player][0].ElementEnums);
                Element.Elements[] elements = new Element.Elements[4];
                for (int i = 0; i < 4; i++)
                {
                    elements[i] = Piece.RandElement(rand.Next(0, 50));
                }
                PieceQueue[player][0].Reset((Piece.Shapes)rand.Next(0, 7), elements);
            }

            holdingLock[player] = true;
            holdingPiece[player] = !holdingPiece[player];

        }
        
        /// <summary>
        /// Updates the pause state for disconnection, manual pause and the start countdown.
        /// </summary>
        /// <param name="controllerNum">Controller that caused the pause</param>
        /// <param name="pause">Pause = True,  Advance countdown/resume = False</param>
        internal void PauseGame(int controllerNum, bool pause)
        {
            // pause true stores the controller that caused the pause (0-3, or 6 from the Ready call).
            // pause false steps the state: 6 -> 4, 5 -> 6, anything else -> 5, which starts the
            // countdown.
            this.gamePausedInfo = pause ? controllerNum : gamePausedInfo == 6 ? 4 : gamePausedInfo == 5 ? 6 : 5;
            // Pieces stop in every state below 6, including the countdown.
            this.p[0].Paused =
                this.gamePausedInfo < 6;
            // p[1] is null in single player.
            if (this.p[1] != null)
            {
                this.p[1].Paused =
                    this.gamePausedInfo < 6;
            }
            // For a controller pause, motors stop, all rising texts are cleared and 'Game Paused'
            // is shown. In the countdown state the texts are cleared too and 'Starting in 3'
            // starts.
            if (this.gamePausedInfo < 5)
            {
                foreach (int playerNum in XBCInput.PlayersList())
                {
                    // Each player number is cast directly to PlayerIndex.
                    PlayerIndex player = (PlayerIndex)playerNum;
                    this.XBoxMotors(player, 0.0f, 0.0f);
                }
                // Show paused text
                RisingTexts.Clear();
                RisingText text = new RisingText();
                text.Initialize(this.game, this.game.GothicFont);

                // Start and end points are equal and the time is -1, so the text stays in place
                // until the list is cleared.
                text.StartRisingText("Game Paused", (int)(graphics.Viewport.TitleSafeArea.Center.X - this.game.GothicFont.MeasureString("Game Paused").X),
                    graphics.Viewport.TitleSafeArea.Center.Y,
                    (int)(graphics.Viewport.TitleSafeArea.Center.X - this.game.GothicFont.MeasureString("Game Paused").X),
                    graphics.Viewport.TitleSafeArea.Center.Y,
                    2.0f, 2.0f, Color.White, -1);
                RisingTexts.Add(text);

            }
            else if (this.gamePausedInfo == 5)
            {
                RisingTexts.Clear();
                StartNewRisingText("Starting in 3",-75,0,Color.White,1000);
            }
        }

        /// <summary>
        /// Records a player 1 win, starts its fireworks and ends the game; EndGame then picks
        /// Fireworks in mode 0.
        /// </summary>
        internal void SoloWin()
        {
            game.FeatCounts[0][29]++;
            this.eAnimations.StartFireworks(0);
            this.EndGame();
        }
        #endregion

        /// <summary>
        /// Disposes and drops the per-match objects built by the Initialize stage.
        /// </summary>
        internal void CollectResources()
        {
            this.squareDraw.Dispose();
            this.eAnimations.Dispose();
            for (int r = 0; r < NUM_ROWS; r++)
            {
                for (int c = 0; c < NUM_COLS; c++)
                {
                    this.testField[r][c].Dispose();
                }
            }
            this.testField = null;
            for (int player = 0; player < (game.singlePlayer ? 1 : 2); player++)
            {
                for (int r = 0; r < NUM_ROWS; r++)
                {
                    for (int c = 0; c < NUM_COLS; c++)
                    {
                        this.Fields[player][r][c].Dispose();
                    }
                }

                for (int i = 0; i < 6; i++)
                {
                    this.elementBuy[player*6+i].Dispose();
                    this.elementRedout[player*6+i].Dispose();
                }

                p[player].Dispose();
                this.holdp[player].Dispose();
                this.PieceQueue[player][0].Dispose();
                this.PieceQueue[player][1].Dispose();
                this.PieceQueue[player][2].Dispose();
            }
            this.Fields = null;
            this.AreaRemovalList = null;
            this.ElementsClearListGroup = null;
            this.GlowList = null;
            
            this.background.Dispose();

            this.goldBag[0].Dispose();
            this.deathIndicator[0].Dispose();
            this.greedIndicator[0].Dispose();
            if (!game.singlePlayer)
            {
                this.goldBag[1].Dispose();
                this.deathIndicator[1].Dispose();
                this.greedIndicator[1].Dispose();
            }

            this.goldBag = null;
            this.deathIndicator = null;
            this.greedIndicator = null;
            this.ElementalPieceCost = null;
            this.p = null;
            this.holdp = null;
            this.PieceQueue = null;
            // With initialized false, Draw and UpdateTextsLists return early until the Initialize
            // stage builds everything again.
            this.initialized = false;

        }
    }
}

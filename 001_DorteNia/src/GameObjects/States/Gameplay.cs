#region File Description
//-----------------------------------------------------------------------------
// Gameplay.cs
//
// This is the main class holding most of the logic that drives the game.  Here the players will be able
// to move their own pieces until a game over occurs.
//-----------------------------------------------------------------------------
#endregion

#region Using Statements
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

using DorteNia.Utilities;
using DorteNia.GameObjects.Menus;
#endregion

namespace DorteNia.GameObjects.States
{
    /// <summary>
    /// Gameplay class contains the game logic for the multi-player, single-player, and tutorial games.
    /// </summary>
    public class Gameplay : IGameState
    {
        #region Members - Constants
        /// <summary>
        /// Number of rows in accessible game spaces
        /// </summary>
        private const int NUM_ROWS = 18;
        /// <summary>
        /// Number of columns in accessible game spaces
        /// </summary>
        private const int NUM_COLS = 10;
        /// <summary>
        /// Get number of rows in play field
        /// </summary>
        public int NumRows { get { return NUM_ROWS; } }
        /// <summary>
        /// Get number of columns in play field
        /// </summary>
        public int NumCols { get { return NUM_COLS; } }
        /// <summary>
        /// Number of squares required to be grouped (orthorganally only) to clear away
        /// </summary>
        private const int NUM_SQUARES_NEEDED_FOR_CLEAR = 9;
        #endregion
        #region Members - Initialized once per application run
        /// <summary>
        /// Counts animation steps skipped because XNA reported the game running slowly.
        /// DoUpdateRunning writes the count to the trace output and resets it in the first 16 ms of
        /// each 1000 ms window.
        /// </summary>
        private int skips = 0;
        /// <summary>
        /// Set by the Initialize stage and cleared by CollectResources. While it is false, Update
        /// skips its connection, pause and text handling, and Draw only clears the screen to black.
        /// </summary>
        private bool initialized = false;
        /// <summary>
        /// A reference to the state management object.
        /// </summary>
        private GameStates states;
        /// <summary>
        /// The device whose Viewport the drawing helpers keep moving to place sprites. Each helper
        /// saves the viewport it found and puts it back before returning.
        /// </summary>
        private GraphicsDevice graphics;
        /// <summary>
        /// Keeps track of the current stage of the game loop.
        /// </summary>
        public Stage stage;
        /// <summary>
        /// A local variable to the Font to print to the screen.
        /// </summary>
        private TextHelper gameFont;
        /// <summary>
        /// A local variable to the Font used for Xbox 360 Controller button prompts.
        /// </summary>
        private TextHelper buttonFont;
        /// <summary>
        /// A SquareDraw class to handle making sure the squares are stacked properly
        /// </summary>
        private SquareDraw squareDraw;
        /// <summary>
        /// Runs the clear animations and the end-of-game fireworks for both players. While
        /// InProgress(n) is true, player n's falling piece is frozen and is not drawn.
        /// </summary>
        private ElementalAnimations eAnimations;
        /// <summary>
        /// Gold, score, level, clear count and game time for the match. Gold, Score and
        /// StartOfPieceFall are indexed by player; Level and Clears are shared by both players.
        /// </summary>
        public GameData data;
        /// <summary>
        /// One generator serves every random choice here: shapes, orb elements, texture variants,
        /// neon flicker and sound chances.
        /// </summary>
        private Random rand;
        private SimpleSprite background;
        private SimpleSprite borderfield1;
        private SimpleSprite borderfield2;
        private SimpleSprite[] borderqueues1;
        private SimpleSprite[] borderqueues2;
        private SimpleSprite[] borderelements;
        /// <summary>
        /// Base price of each element, indexed by the element's enum value; the buy slots use
        /// indices 1 to 6. Greed rebuilds a player's table as these values times a power of two, so
        /// ElementalPieceCost[n][0] divided by this table's index 0 gives the player's current
        /// price multiplier.
        /// </summary>
        private readonly int[] InitialElementalPieceCost = new int[] { 1000000, 5, 5, 10, 20, 40, 10 };
        /// <summary>
        /// Shader used for the glowing borders; DrawNeonTexture feeds neonColor into its lightColor
        /// parameter on every border draw.
        /// </summary>
        private Effect neon;
        private Texture2D neonborderfield;
        private Texture2D neonborderqueue3;
        private Texture2D neonborderelement6;
        private Texture2D neonborderupperdata;
        private Texture2D neonborderlowerdata;
        /// <summary>
        /// Starts as opaque red. ChangeNeonColor changes only the W component, once per frame, so
        /// the borders flicker.
        /// </summary>
        private Vector4 neonColor;

        /// <summary>
        /// Red overlays, one per buy slot: indices 0 to 5 belong to player 1 and 6 to 11 to player
        /// 2. UpdateGoldBag shows an overlay while its player holds Buy and cannot afford that
        /// slot.
        /// </summary>
        private SimpleSprite[] elementRedout;
        /// <summary>
        /// Animated buy icons. Slot k shows element (k % 6) + 1, and slots 6 to 11 exist only in
        /// multiplayer.
        /// </summary>
        private Square[] elementBuy;
        private SimpleSprite[] goldBag;
        private SimpleSprite[] deathIcon;
        /// <summary>
        /// The falling piece of each player; player 2's entry stays null in single player.
        /// </summary>
        private Piece[] p;
        /// <summary>
        /// Hold piece of each player. It is drawn only while holdingPiece or holdingLock is set.
        /// </summary>
        private Piece[] holdp;
        /// <summary>
        /// Three upcoming pieces per player. Slot 0 is the next piece and the code treats it as
        /// always present; slots 1 and 2 count only while IsInQueueAndActive is set, which happens
        /// when bought pieces or Deaths are stacked behind it.
        /// </summary>
        internal Piece[][] PieceQueue;
        #endregion
        #region Members - Reinitialized every gameplay occurrence 
        /// <summary>
        /// The point where the pause game processing ends and the game begins (Default = 6).
        /// </summary>
        private int gamePausedInfo = 6;
        private int gamePausedTimeOut;
        /// <summary>
        /// Effect cues are kept here after Play so they are not lost while sounding.
        /// StartNewPieceFalling disposes each one that has finished.
        /// </summary>
        private List<Microsoft.Xna.Framework.Audio.Cue> EffectsCues = new List<Microsoft.Xna.Framework.Audio.Cue>();
        /// <summary>
        /// Indexed [player][row][col]. Row 0 is the top: DropColumnOneSpace moves cells to higher
        /// row numbers and empties row 0. Each square's UpperLeft holds (row * 32, col * 32), so
        /// its X is the vertical offset.
        /// </summary>
        internal Square[][][] Fields;
        /// <summary>
        /// Scratch copy of one player's field. GetGlowList lands a clone of the falling piece in it
        /// to predict clears, and only IsEmpty and Element of its squares are used.
        /// </summary>
        private Square[][] testField;//used for SinglePlayer Ready2Go
        /// <summary>
        /// Whether the hold slot has a piece in it; every HoldPiece call flips it.
        /// </summary>
        private bool[] holdingPiece = new bool[2];
        /// <summary>
        /// Set by HoldPiece and cleared by StartNewPieceFalling, which limits each player to one
        /// hold per falling piece.
        /// </summary>
        private bool[] holdingLock = new bool[2];
        /// <summary>
        /// Set when the opponent's Death is placed in this player's queue, or through ElementLock.
        /// While set, a bought piece does not overwrite queue slot 0, and a regular drop does not
        /// clear greed. StartNewPieceFalling clears it when it has to generate a random piece.
        /// </summary>
        private bool[] elementLock = new bool[2];
        /// <summary>
        /// True while queue slot 0 holds a randomly generated piece rather than one that was bought
        /// or moved up the queue.
        /// </summary>
        private bool[] randomPieceInQueue = new bool[2];
        /// <summary>
        /// The greed counter. Each fifth purchase (seventh for the side the handicap favours)
        /// raises the price multiplier. StartNewPieceFalling resets it unless elementLock is set.
        /// </summary>
        public int[] numPiecesBoughtSinceRegularDrop = new int[2];
        /// <summary>
        /// Death pieces this player has dropped since the last reset. UpdateScores adds it to the
        /// points earned when the falling piece is a Death.
        /// </summary>
        private int[] numConsecutiveDeathDrop = new int[2];
        /// <summary>
        /// Current price table of each player. Greed replaces it with a scaled copy, and a regular
        /// drop or a new game puts the base table back.
        /// </summary>
        private int[][] ElementalPieceCost;
        /// <summary>
        /// Cells of each player's field that glow because dropping the falling piece straight down
        /// in its current column would clear them.
        /// </summary>
        private List<Microsoft.Xna.Framework.Point>[] GlowList = new List<Microsoft.Xna.Framework.Point>[2];
        /// <summary>
        /// Cells of groups of nine or more that wait to be cleared. AreaCheck refuses these cells
        /// so that a second orb of the same landed piece cannot count the group again.
        /// </summary>
        private List<Microsoft.Xna.Framework.Point>[] AreaRemovalList = new List<Microsoft.Xna.Framework.Point>[2];
        /// <summary>
        /// Groups of cells being cleared for each player, keyed 0, 1, 2 in the order they are
        /// added. Each value holds two lists: [0] the matched group and [1] the extra cells hit by
        /// the element's effect. RemoveSquares removes both.
        /// </summary>
        public Dictionary<int, List<Microsoft.Xna.Framework.Point>[]>[] ElementsClearListGroup = new Dictionary<int, List<Microsoft.Xna.Framework.Point>[]>[2];
        /// <summary>
        /// Countdown, pause, level, greed and feat messages. UpdateTextsLists drops one finished
        /// message per call.
        /// </summary>
        private List<RisingText> RisingTexts;
        private List<ScrollingText> ScrollingTexts;
        /// <summary>
        /// A value of 0 clears the lock and 1 sets it. Any other value only reads it. The returned
        /// value is the lock after the change.
        /// </summary>
        public bool ElementLock(int player, byte value)
        {
            if (value == 0) { elementLock[player] = false; }
            if (value == 1) { elementLock[player] = true; }
            return elementLock[player];
        }
        /// <summary>
        /// Returns the matched cells of clear group i. The dictionary indexer throws if no group
        /// has key i.
        /// </summary>
        public List<Microsoft.Xna.Framework.Point> AreaLocs(int player, int i)
        {
            return ElementsClearListGroup[player][i][0];
        }
        /// <summary>
        /// Returns the effect cells of clear group i. This list is filled only after the element
        /// handler has run, so it stays null between the group's creation and that point.
        /// </summary>
        public List<Microsoft.Xna.Framework.Point> NearbyLocs(int player, int i)
        {
            return ElementsClearListGroup[player][i][1];
        }

        #endregion
        #region Members - Gameport Reinitialization every run
        /// <summary>
        /// Reads and writes player 1's gold in data, so the two stay in step.
        /// </summary>
        internal int CurrentGold1 { get { return data.Gold[0]; } set { data.Gold[0] = value; } }
        internal int CurrentGold2 { get { return data.Gold[1]; } set { data.Gold[1] = value; } }
        private bool firsttime = true;
        #endregion
        #region Members - Tutorial
        /// <summary>
        /// One flag per tutorial message, 0 to 6, so that each message is shown at most once per
        /// tutorial run.
        /// </summary>
        private bool[] tutorialEventOccured = new bool[7];
        /// <summary>
        /// Index of the tutorial message on screen, or -1 for none. While it is 0 or more, Update
        /// freezes play until a player presses A.
        /// </summary>
        private int tutorialEvent = -1;
        #endregion
        private Game1 game;
        /// <summary>
        /// Created only in single player, when the Initialize stage runs; it plays the second side
        /// and decides on incoming Deaths.
        /// </summary>
        private ComputerAI computerAI;
        /// <summary>
        /// Chained groups found since the current piece began falling. CheckForNewArea adds 5 gold
        /// per link to each chained payout, and StartNewPieceFalling zeroes it.
        /// </summary>
        private int[] chaining = new int[2] { 0, 0 };
        #region Methods - Core
        /// <summary>
        /// Starts in the Initialize stage, so the first Update builds the fields, pieces and
        /// sprites before anything is drawn.
        /// </summary>
        public Gameplay(Game1 g)
        {
            game = g;
            rand = new Random();
            this.stage = Stage.Initialize;
        }
        /// <summary>
        /// Stores the state table and the graphics device and builds both fonts. This must run
        /// before Update or Draw, since both use these fields.
        /// </summary>
        public void Initialize(GameStates States, GraphicsDevice gd)
        {
            this.states = States;
            graphics = gd;
            gameFont = new TextHelper();
            gameFont.Initialize(game, game.ModeNineFont);
            gameFont.TextColor = Color.Yellow;
            buttonFont = new TextHelper();
            buttonFont.Initialize(game, game.XBoxButtonsFont);
        }
        /// <summary>
        /// Returns the state to run on the next frame: this one, or the menu for pause, sign-out or
        /// game over. The order is controller and guide checks, the Start button, sign-in checks,
        /// the tutorial freeze, text updates and the pause gate, and only then the stage machine.
        /// </summary>
        public IGameState Update(GameTime gametime, IGameState LastActiveState)
        {
            if (initialized)
            {
                #region Player Connection/Guide Checks
                /////////////////////////////////////////////
                bool bothConn = true;
                foreach (int i in XBCInput.PlayersList())
                {
                    bothConn = bothConn && XBCInput.IsConnected(i);
                    // Automatic pausing is off while a tutorial message is on screen, because the
                    // message already freezes play.
                    if (!game.tutorialMode || tutorialEvent < 0)
                    {
                        // A value above 4 means running (6) or counting down (5). Once paused,
                        // gamePausedInfo holds the controller index, so a pad that stays unplugged
                        // does not pause again on every frame.
                        if (!XBCInput.IsConnected(i) && gamePausedInfo > 4)//if the controller is disconnected and the game is playing
                        {
                            //we pause the game
                            PauseGame(i, true);
                        }
                        else if (Guide.IsVisible)//if the guide is visible then we pause the game
                        {
                            PauseGame(i, true);
                        }
                    }
                    if (XBCInput.IsActionTriggered(i, "Start"))// Pause was pushed!
                    {
                        // The pause menu takes over from here; this state keeps its fields and
                        // continues when the menu returns to it.
                        GC.Collect();
                        ((Menu)states[GameState.Menu]).CurrentScreen = DorteNia.GameObjects.Menus.Menu.Screens.Pause;
                        ((Menu)states[GameState.Menu]).titleBouncingText.Initialize(game, game.LargeModeNineFont);
                        game.MenuVisible = true;
                        // With dc set, PauseGame stores the controller index i in gamePausedInfo.
                        // That value is below 4, which the resume test below looks for.
                        PauseGame(i, true);
                        return states[GameState.Menu];
                    }
                }
                // Resume path: all pads are back and the game was paused by a controller index.
                // PauseGame with false moves any such value to 5, which starts the "Starting in 3"
                // countdown.
                if (bothConn && gamePausedInfo < 4)//if we are not in the Game Paused, then we run this stuff
                {
                    PauseGame(gamePausedInfo, false);
                }
                // One gamer must be signed in for single player and two for versus. Players whose
                // name is "Guest " are counted as well, and if the total still falls short the
                // game returns to the title screen.
                if (Gamer.SignedInGamers.Count < (game.singlePlayer ? 1 : 2))
                {
                    if ((XBCInput.Player1Name == "Guest " ? 1 : 0)
                        + (XBCInput.Player2Name == "Guest " ? 1 : 0)
                        + Gamer.SignedInGamers.Count < (game.singlePlayer ? 1 : 2))
                    {
                        ((Menu)states[GameState.Menu]).CurrentScreen = DorteNia.GameObjects.Menus.Menu.Screens.Title;
                        ((Menu)states[GameState.Menu]).CollectGameplayInitializeMenu();
                        return states[GameState.Menu];
                    }
                }
                // A named player has signed out. Resetting the stage to Initialize makes the next
                // game rebuild everything.
                if (CheckAndPerformGamerStatusChange() != this)
                {
                    stage = Stage.Initialize;
                    ((Menu)states[GameState.Menu]).CurrentScreen = DorteNia.GameObjects.Menus.Menu.Screens.Title;
                    ((Menu)states[GameState.Menu]).CollectGameplayInitializeMenu();
                    return states[GameState.Menu];
                }
                #endregion
                #region Tutorial Mode
                // While a tutorial message is showing, only A is read and the rest of Update is
                // skipped.
                if (game.tutorialMode && tutorialEvent >= 0)
                {
                    foreach (int i in XBCInput.PlayersList())
                    {
                        if (XBCInput.IsActionTriggered(i, "A"))
                        {
                            // Any A press dismisses the message. After the final message (6), all
                            // flags are cleared and the tutorial and first-time modes are switched
                            // off, so the next game plays normally.
                            tutorialEvent = -1;
                            if (tutorialEventOccured[6])
                            {
                                for (int k = 0; k < 7; k++) tutorialEventOccured[k] = false;
                                game.tutorialMode = false;
                                game.FirstTime = false;
                            }
                        }
                        // If the message is still up after this player's input, the frame ends
                        // here.
                        if (tutorialEvent >= 0) return this;
                    }
                }
                #endregion
                #region Update Scrolling Texts while gameplay is paused
                // Texts keep updating while paused so that the countdown can run out and resume
                // play.
                UpdateTextsLists(gametime.ElapsedGameTime.TotalMilliseconds);
                // Paused (below 5) or counting down (5) stops the frame here. GameOver is exempt
                // so that its hand-off to the menu still runs.
                if (gamePausedInfo < 6 && stage != Stage.GameOver)
                {
                    return this;
                }
                else
                {
                    // The game clock grows only while play runs. It drives the 100 ms animation
                    // gate in DoUpdateRunning and the stamps on replay records.
                    game.TotalGameTimeMs += gametime.ElapsedGameTime.TotalMilliseconds;
                }
                #endregion
            }
            switch (stage)
            {
                #region Initialize Stage
                case Stage.Initialize:
                    {
                        // Player 1 must be built first, because InitializePlayer2 fills slots of
                        // arrays that InitializePlayer1 creates.
                        InitializePlayer1();
                        InitializePlayer2();
                        // A value of 6 means no pause is pending, so the Ready stage can read
                        // input.
                        gamePausedInfo = 6;
                        initialized = true;
                        ((Menu)game.gameStates[GameState.Menu]).CollectResources();
                        GC.Collect();

                        // Music plays when Options[3] is 0 (the same test CueMusic uses) and the
                        // game controls the media player. In that case the "BaseLine1" cue is
                        // restarted only if slot 0 was already playing; otherwise a playing slot 0
                        // is stopped.
                        if (game.Options != null && game.Options[3] == 0 && MediaPlayer.GameHasControl)
                        {
                            if (game.PlayingMusic != null && game.PlayingMusic[0].IsPlaying)
                            {
                                game.PlayingMusic[0].Stop(AudioStopOptions.Immediate);
                                game.PlayingMusic[0] = game.MSBank.GetCue("BaseLine1");
                                game.PlayingMusic[0].SetVariable("Volume", 50);
                                game.PlayingMusic[0].Play();
                            }
                        }
                        else if (game.PlayingMusic != null && game.PlayingMusic[0].IsPlaying)
                        {
                            game.PlayingMusic[0].Stop(AudioStopOptions.Immediate);
                        }

                        // Forty feat counters per player. Player 2's set is made only in
                        // multiplayer; single player builds the computer opponent instead.
                        game.FeatCounts[0] = new int[40];
                        if (!game.singlePlayer) game.FeatCounts[1] = new int[40];
                        else
                        {
                            computerAI = new ComputerAI(game, this);
                            if(game.tutorialMode)
                            {
                                // The tutorial opens with message 0 and marks it as seen; messages
                                // 1 to 6 are cleared so each can fire once.
                                tutorialEvent = 0;
                                tutorialEventOccured[0] = true;
                                for (int i = 1; i < 7; i++)
                                {
                                    tutorialEventOccured[i] = false;
                                }
                            }
                        }
                        // The Ready stage waits for an A press.
                        stage = Stage.Ready;
                        break;
                    }
                #endregion
                #region Ready Stage
                case Stage.Ready:
                    {
                        // Player 1's A starts the game, and so does player 2's A in multiplayer.
                        if (XBCInput.IsActionTriggered((int)XBCInput.Player1, "A") || (!game.singlePlayer && XBCInput.IsActionTriggered((int)XBCInput.Player2, "A")))
                        {
                            if (game.singlePlayer) computerAI.Initialize();
                            //remove 4,3,2,1, starting text and elements on field
                            ClearField();
                            DataReset();
                            UpdateRedout();
                            ResetPieces();
                            gamePausedInfo = 4;
                            PauseGame(6, false);
                            // Per-player resets. The loop index is used directly as the player
                            // index, 0 or 1.
                            for (int i = 0; i < XBCInput.PlayersList().Count; i++)
                            {
                                game.FeatCounts[i] = new int[40];
                                chaining[i] = 0;
                                // A fall velocity of 2 is the level-1 value that UpdateScores'
                                // formula 2 * levelFactor^(level - hc) builds on.
                                p[i].Velocity = 2f;
                                eAnimations.CollectResources(i);
                                this.AreaRemovalList[i].Clear();
                                this.ElementsClearListGroup[i].Clear();
                                this.elementLock[i] = false;
                                this.randomPieceInQueue[i] = false;
                            }
                            // The game clock restarts at 0 for the new match.
                            game.TotalGameTimeMs = 0;
                            stage = Stage.Running;
                        }
                        break;
                    }
                #endregion
                #region Running Stage
                case Stage.Running:
                    {
                        DoUpdateRunning(gametime);
                        break;
                    }
                #endregion
                #region Fireworks Stage
                case Stage.Fireworks:
                    {
                        // Fireworks run in multiplayer, or in single-player mode 0 until they
                        // finish. Other single-player modes go straight to GameOver. The winner
                        // passed in is 0 when FeatCounts[0][29] is above 0 and 1 otherwise;
                        // PieceHitBottom and SoloWin increment index 29 for the winning side.
                        if (!game.singlePlayer || (game.singlePlayerMode == 0 && !eAnimations.FireworksDone))
                        {
                            eAnimations.UpdateFireworks(gametime.ElapsedGameTime.Milliseconds, game.FeatCounts[0][29] > 0 ? 0 : 1);
                        }
                        else stage = Stage.GameOver;
                        if (eAnimations.FireworksDone) stage = Stage.GameOver;
                        break;
                    }
                #endregion
                #region Game Over Stage
                case Stage.GameOver:
                    {
                        // Start sets the stage to Ready for the next time this state runs. The
                        // GameOver menu screen is returned on every frame regardless.
                        foreach (int i in XBCInput.PlayersList())
                        {
                            XBCInput.PlayerNumber(i);
                            if (XBCInput.IsActionTriggered(i, "Start"))
                            {
                                stage = Stage.Ready;
                            }
                        }
                        ((Menu)states[GameState.Menu]).CurrentScreen = DorteNia.GameObjects.Menus.Menu.Screens.GameOver;
                        return states[GameState.Menu];
                    }
                #endregion
            }
            return this;
        }
        /// <summary>
        /// One running frame: advance the game time, run the periodic animation step, then for each
        /// player handle a purchase and move the piece or the clear animation, and finally refresh
        /// the buy overlays.
        /// </summary>
        private void DoUpdateRunning(GameTime gametime)
        {
            double Elapsed = gametime.ElapsedGameTime.TotalMilliseconds;
            // data.Gametime is kept in seconds, while Elapsed is in milliseconds.
            data.Gametime += (float)(Elapsed / 1000.0);
            // The animation step runs only on frames whose game clock falls in the first 16 ms of
            // a 100 ms block. For example, 1004 ms passes (4 < 16) but 1020 ms does not, so with
            // frames of about 16 ms roughly one frame in six steps the animations.
            if (game.TotalGameTimeMs % 100 < 16)
            {
                #region updateGfx, if the game is not running too slow
                // On slow frames the step is skipped and counted, unless skips % 3 is 2.
                if (!gametime.IsRunningSlowly || skips % 3 == 2)
                {

                    // The computer opponent updates only on frames that pass the gate, and gets
                    // just that frame's elapsed time.
                    if (game.singlePlayer) computerAI.Update(Elapsed);
                    UpdateElementBuyGfx();
                    foreach (int i in XBCInput.PlayersList())
                    {
                        int n = XBCInput.PlayerNumber(i);
                        #region Update Square Graphics
                        for (int row = 0; row < NUM_ROWS; row++)
                        {
                            for (int col = 0; col < NUM_COLS; col++)
                            {
                                if (!Fields[n][row][col].IsEmpty)
                                {
                                    // Frames per element: 4 for Water, Fire, Acid and any element
                                    // not listed, 3 for Death and 2 for Quake.
                                    int m = 4;
                                    if (Fields[n][row][col].Element == Element.Elements.Water || Fields[n][row][col].Element == Element.Elements.Fire || Fields[n][row][col].Element == Element.Elements.Acid)
                                    {
                                        m = 4;
                                    }
                                    else if (Fields[n][row][col].Element == Element.Elements.Death)
                                    {
                                        m = 3;
                                    }
                                    else if (Fields[n][row][col].Element == Element.Elements.Quake)
                                    {
                                        m = 2;
                                    }
                                    // The frame index wraps at m. For example, a Quake square
                                    // cycles 0, 1, 0, 1 and a Death square 0, 1, 2, 0.
                                    Fields[n][row][col].PicIndex += 1;
                                    Fields[n][row][col].PicIndex %= m;
                                }
                            }
                        }
                        #endregion
                        #region Update the Piece Gfx regarding background
                        // The hold piece animates only while it is shown, and queue slots only
                        // while active.
                        p[n].UpdateGfx();
                        if (holdingLock[n] || holdingPiece[n])
                        {
                            holdp[n].UpdateGfx();
                        }
                        for (int j = 0; j < 3; j++)
                        {
                            if (PieceQueue[n][j].IsInQueueAndActive)
                            {
                                PieceQueue[n][j].UpdateGfx();
                            }
                        }
                        #endregion
                    }
                }
                else
                {
                    skips++;
                    // In the first 16 ms of each 1000 ms window, the skip count is written to the
                    // trace and reset.
                    if (game.TotalGameTimeMs % 1000 < 16)
                    {
                        System.Diagnostics.Trace.WriteLine("Time: " + game.TotalGameTimeMs + " Skips: " + skips.ToString());
                        skips = 0;
                    }
                }
                #endregion
            }
            foreach (int i in XBCInput.PlayersList())
            {
                int n = XBCInput.PlayerNumber(i);
                #region UpdateQueueElement and Shape
                // UpdateQueue0 yields the element this player is buying on this frame. Death is
                // handled separately below; any other element is tried as a purchase, and
                // AddElementToQueue refuses None.
                Element.Elements nextElement = PieceQueue[n][0].UpdateQueue0();
                #endregion
                #region Handle Piece Addition
                // The price test uses the player's current greed-scaled table.
                if (data.Gold[n] >= CostForElement(n, nextElement) && nextElement != Element.Elements.Death)
                {
                    if (AddElementToQueue(n, nextElement))
                    {
                        // Gold is taken only after the queue accepted the piece, so a refused
                        // purchase costs nothing.
                        data.Gold[n] -= ElementalPieceCost[n][(int)nextElement];
                        this.numPiecesBoughtSinceRegularDrop[n]++;
                        // FeatCounts[n][20 + element] counts purchases of each element.
                        game.FeatCounts[n][20 + (int)nextElement]++;
                        // The side the handicap favours gets a greed threshold of 7 instead of 5.
                        int subHandicap = (game.Handicap < 0 && n == 0 || game.Handicap > 0 && n == 1) ? 2 : 0;
                        // Every threshold-th purchase since the last regular drop triggers greed;
                        // with a threshold of 5, that is the 5th, 10th, 15th and so on.
                        if (numPiecesBoughtSinceRegularDrop[n] % (5 + subHandicap) == 0)
                        {
                            PerformGreedEffects(n);
                        }
                        else
                        {
                            // Otherwise the table is brought in line with the counter: 2^(count /
                            // threshold). For example, 7 purchases with threshold 5 gives 2^1 = 2.
                            // The table is rebuilt only when its index-0 ratio shows a different
                            // multiplier.
                            int multiplier = (int)Math.Pow(2, (numPiecesBoughtSinceRegularDrop[n] / (5 + subHandicap)));
                            if (multiplier != ElementalPieceCost[n][0] / InitialElementalPieceCost[0])
                            {
                                int[] x = new int[7];
                                for (int o = 0; o < 7; o++)
                                {
                                    x[o] = InitialElementalPieceCost[o] * multiplier;
                                }
                                // Whenever a table is rebuilt in trial mode, index 4 is set back
                                // to 9999999.
                                if (Guide.IsTrialMode) x[4] = 9999999;
                                ElementalPieceCost[n] = x;
                            }
                            PerformBuyEffects(n);
                        }
                        // Buying Acid plays sound 3 in music slot 4 half the time.
                        if (nextElement == Element.Elements.Acid && rand.Next(2) == 0) CueMusic(4, 3);
                    }
                }
                else if (nextElement == Element.Elements.Death)
                {
                    // The Death price doubles for each Death already in the opponent's queue.
                    int deathBought;
                    if (!game.singlePlayer)
                    {
                        // Slot 0 counts whenever it holds a Death; slots 1 and 2 count only while
                        // active.
                        deathBought = (PieceQueue[1 - n][0].ElementEnumNum(0) == Element.Elements.Death ? 1 : 0)
                        + ((PieceQueue[1 - n][1].IsInQueueAndActive && PieceQueue[1 - n][1].ElementEnumNum(0) == Element.Elements.Death) ? 1 : 0)
                        + ((PieceQueue[1 - n][2].IsInQueueAndActive && PieceQueue[1 - n][2].ElementEnumNum(0) == Element.Elements.Death) ? 1 : 0);
                    }
                    else
                    {
                        // Against the computer, the count comes from the computer player instead.
                        deathBought = computerAI.NumBoughtLast7;
                    }
                    // The buyer must afford the doubled price, and the Death must fit in the
                    // opponent's queue (1 - n). For example, with two Deaths already queued the
                    // price is 4 times the table value.
                    if (data.Gold[n] >= CostForElement(n, nextElement) * (int)Math.Pow(2, deathBought) && AddDeathToQueue(1 - n, nextElement))
                    {
                        // Locking the opponent's queue makes their later purchases stack behind
                        // slot 0, and stops a regular drop from resetting their greed.
                        elementLock[1 - n] = true;
                        int deathMult = (int)Math.Pow(2, deathBought);
                        data.Gold[n] -= ElementalPieceCost[n][(int)nextElement] * deathMult;
                        this.numPiecesBoughtSinceRegularDrop[n]++;
                        game.FeatCounts[n][20 + (int)nextElement]++;
                        int subHandicap = (game.Handicap < 0 && n == 0 || game.Handicap > 0 && n == 1) ? 2 : 0;
                        if (numPiecesBoughtSinceRegularDrop[n] % (5 + subHandicap) == 0)
                        {
                            PerformGreedEffects(n);
                        }
                        else
                        {
                            int multiplier = (int)Math.Pow(2, (numPiecesBoughtSinceRegularDrop[n] / (5 + subHandicap)));
                            if (multiplier != ElementalPieceCost[n][0] / InitialElementalPieceCost[0])
                            {
                                int[] x = new int[7];
                                for (int o = 0; o < 7; o++)
                                {
                                    x[o] = InitialElementalPieceCost[o] * multiplier;
                                }
                                if (Guide.IsTrialMode) x[4] = 9999999;
                                ElementalPieceCost[n] = x;
                            }
                            PerformBuyEffects(n);
                        }
                        // A multiplied Death price shows a silver "X" text near the buyer's queue.
                        if (deathMult > 1)
                        {
                            PerformDeathGreedEffects(n, deathMult);
                        }
                        // One Death purchase in five plays sound 2 in music slot 4.
                        if (rand.Next(5) == 0) CueMusic(4, 2);
                    }
                }
                #endregion
                #region Handle Gfx and Clear animations
                // The falling piece is frozen while this player's clear animation runs.
                if (!eAnimations.InProgress(n))
                {
                    p[n].Update(Elapsed);
                }
                #region Player 1 animations
                if (eAnimations.InProgress(n))
                {
                    // The elapsed time is passed to the animation negated for player 1.
                    eAnimations.Update((n == 0 ? Elapsed : -1 * Elapsed));
                }
                else
                {
                    // The glow prediction is recomputed only after the piece changes column, and
                    // not during an animation.
                    if (p[n].ChangedColumn)
                    {
                        GlowList[n] = GetGlowList(n);
                        p[n].ChangedColumn = false;
                    }
                }
                #endregion
                #endregion
            }
            // The overlays are refreshed after this frame's purchases so they reflect the new
            // gold.
            UpdateGoldBag();
        }
        /// <summary>
        /// Plays music entry sound in the given slot at volume 50. It does nothing when Options[3]
        /// is not 0 or when the slot is still playing.
        /// </summary>
        private void CueMusic(int slot, int sound)
        {
            if (game.Options[3] != 0) return;
            if (game.PlayingMusic[slot] == null || !game.PlayingMusic[slot].IsPlaying)
            {
                game.PlayingMusic[slot] = game.MSBank.GetCue(game.MusicList[sound]);
                game.PlayingMusic[slot].SetVariable("Volume", 50);
                game.PlayingMusic[slot].Play();
            }
        }
        /// <summary>
        /// Shows the Death multiplier as "X2 ", "X4 " and so on, as a stationary silver text that
        /// lasts 1000 (its start and end points are the same).
        /// </summary>
        private void PerformDeathGreedEffects(int player, int deathMult)
        {
            ScrollingText sT = new ScrollingText();
            sT.Initialize(game, game.ModeNineFont);
            // The text sits 38 pixels left of the buyer's queue edge: player 1 at the left queue,
            // player 2 at the right edge of the second queue.
            int startx = game.OffsetX_TitleSafeAreaLeft + (player > 0 ? game.OffsetX_Player2QueueP + game.OffsetX_QueueWidth - 38 : game.OffsetX_QueueP - 38);
            // Multipliers above 2 are placed three queue rows down; a multiplier of 2 is placed
            // two rows down.
            int starty = game.OffsetY_TitleSafeAreaTop + (deathMult > 2 ? game.OffsetY_QueueP * 3 : game.OffsetY_QueueP * 2);
            sT.StartScrollingText("X" + deathMult.ToString() + " ", startx, starty, startx, starty, Color.Silver, 1000);
            ScrollingTexts.Add(sT);
        }
        /// <summary>
        /// Moves each buy icon to its next animation frame, wrapping at 4. Slots 0 to 5 show
        /// elements 1 to 6 for player 1, and slots 6 to 11 repeat them for player 2 in multiplayer.
        /// </summary>
        private void UpdateElementBuyGfx()
        {
            for (int i = 0; i < 6; i++)
            {
                elementBuy[i].PicIndex = (elementBuy[i].PicIndex + 1) % 4;
                elementBuy[i].SetNewTexture((Element.Elements)(i + 1), elementBuy[i].PicIndex);
            }
            if (!game.singlePlayer)
            {
                for (int i = 6; i < 12; i++)
                {
                    elementBuy[i].PicIndex = (elementBuy[i].PicIndex + 1) % 4;
                    elementBuy[i].SetNewTexture((Element.Elements)(i - 6 + 1), elementBuy[i].PicIndex);
                }
            }
        }
        /// <summary>
        /// Returns the menu state when a named player is no longer signed in, and this state
        /// otherwise. Players named "Guest " are exempt, and player 2 is checked only in
        /// multiplayer.
        /// </summary>
        private IGameState CheckAndPerformGamerStatusChange()
        {
            int n = 0;
            Dictionary<PlayerIndex, string> dict = new Dictionary<PlayerIndex, string>();
            if (Gamer.SignedInGamers.Count > 0)
            {
                do
                {
                    // If two signed-in gamers report the same PlayerIndex, the later one replaces
                    // the earlier, since Dictionary.Add would throw on a duplicate key.
                    if (dict.ContainsKey(Gamer.SignedInGamers[n].PlayerIndex)) { dict.Remove(Gamer.SignedInGamers[n].PlayerIndex); }
                    dict.Add(Gamer.SignedInGamers[n].PlayerIndex, Gamer.SignedInGamers[n].Gamertag);
                    n++;
                } while (n < Gamer.SignedInGamers.Count);
            }
            if (!dict.ContainsKey(XBCInput.Player1) && XBCInput.Player1Name != "Guest ")
            {
                return states[GameState.Menu];
            }
            if (!game.singlePlayer && !dict.ContainsKey(XBCInput.Player2) && XBCInput.Player2Name != "Guest ")
            {
                return states[GameState.Menu];
            }
            return this;
        }
        /// <summary>
        /// Advances every rising and scrolling text, runs the countdown chain and drops at most one
        /// finished text of each kind per call.
        /// </summary>
        private void UpdateTextsLists(double ElapsedMilliseconds)
        {
            // The lists do not exist until InitializePlayer1 has run.
            if (!initialized || RisingTexts == null) return;
            int nextCountdown = 0;
            RisingText tempRisingText = null;
            // If RisingTexts changes during this loop, the foreach throws
            // InvalidOperationException. It is caught, the pass ends, and any finished text
            // already found is still removed below.
            try
            {
                if (RisingTexts.Count > 0)
                {
                    foreach (RisingText rt in RisingTexts)
                    {
                        if (!rt.MoveEnded)
                        {
                            rt.Update(ElapsedMilliseconds);
                        }
                        else
                        {
                            // Only the last finished text met in this pass is removed; other
                            // finished ones go on later calls.
                            tempRisingText = rt;
                            // Countdown chain: when "Starting in 3" ends, "Starting in 2" is
                            // started after the loop, and when that ends, "Starting in 1".
                            if (rt.Text == "Starting in 3") nextCountdown = 2;
                            if (rt.Text == "Starting in 2") nextCountdown = 1;
                            // The end of the countdown calls PauseGame(4, false). From 5, that
                            // moves gamePausedInfo to 6, so play resumes.
                            if (rt.Text == "Starting in 1") PauseGame(4, false);
                            // The first greed message to finish in the tutorial opens tutorial
                            // message 5.
                            if (rt.Text.Contains("Greed") && game.tutorialMode && !tutorialEventOccured[5])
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
            // Removal waits until after the loop, since removing inside the foreach would break
            // the enumeration.
            if (tempRisingText != null) RisingTexts.Remove(tempRisingText);
            if (nextCountdown > 0) StartNewRisingText("Starting in " + nextCountdown.ToString(), -30, 0, Color.White, 1000);
            #region Update Scrolling Text
            ScrollingText tempScrollingText = null;
            foreach (ScrollingText st in ScrollingTexts)
            {
                if (!st.MoveEnded) st.Update(ElapsedMilliseconds);
                else tempScrollingText = st;
            }
            if (tempScrollingText != null) ScrollingTexts.Remove(tempScrollingText);
            #endregion
        }

        /// <summary>
        /// Plays the purchase sound and keeps its cue in EffectsCues, so it can be disposed after
        /// it finishes.
        /// </summary>
        public void PerformBuyEffects(int player)
        {
            Microsoft.Xna.Framework.Audio.Cue buyCue;
            buyCue = game.ESBank.GetCue("sound70");
            buyCue.Play();
            this.EffectsCues.Add(buyCue);
        }
        /// <summary>
        /// Raises the player's prices to the new greed multiple and, if there is room, announces it
        /// with text, a sound and rumble.
        /// </summary>
        private void PerformGreedEffects(int player)
        {
            //numpiecesboughtsinceregularadrop > modify based on price for an element
            int subHandicap = (game.Handicap < 0 && player == 0 || game.Handicap > 0 && player == 1) ? 2 : 0;
            #region Handle Greed effects for Multiplayer
            // The multiple is 2^(count / threshold). For example, 10 purchases with threshold 5
            // gives 4, so every price is 4 times its base value.
            int greedMultiple = (int)Math.Pow(2, numPiecesBoughtSinceRegularDrop[player] / (5 + subHandicap));
            int[] x = new int[7];
            for (int o = 0; o < 7; o++)
            {
                x[o] = InitialElementalPieceCost[o] * greedMultiple;
            }
            if (Guide.IsTrialMode) x[4] = 9999999;
            ElementalPieceCost[player] = x;
            // The announcement is skipped while 8 or more rising texts are on screen; the prices
            // still change.
            if (RisingTexts.Count < 8)
            {
                // The horizontal offset (player - 0.5) * 640 - 70 gives -390 for player 1 and 250
                // for player 2, so each message rises on its owner's side.
                StartNewRisingText("  Greed \nCost X" + greedMultiple.ToString(), (int)((player - 0.5f) * 640) - 70, -50, Color.Red, 1000);
                RisingText risingText = new RisingText();
                risingText.Initialize(game, game.ModeNineFont);
                Microsoft.Xna.Framework.Audio.Cue greedCue = game.ESBank.GetCue("greed");
                greedCue.Play();
                EffectsCues.Add(greedCue);
                // The rumble grows with the multiple. For a multiple of 2, the left motor gets
                // 0.4, the right 0.2 and the duration is 400. The min() caps each motor's share at
                // 1.0 from a multiple of 10 upwards.
                XBCInput.StartMotorsQueue(XBCInput.PlayerIndexNum(player), Math.Min(1.0f, greedMultiple / 10.0f) + 0.2f, Math.Min(1.0f, greedMultiple / 10.0f), greedMultiple * 100 + 200);
            }
            #endregion
        }

        /// <summary>
        /// Deals a new random falling piece and first queue piece to each player, empties the hold,
        /// and deactivates queue slots 1 and 2.
        /// </summary>
        private void ResetPieces()
        {
            foreach (int i in XBCInput.PlayersList())
            {
                int n = XBCInput.PlayerNumber(i);
                Element.Elements[] elementTypes = new Element.Elements[4];
                for (int j = 0; j < 4; j++)
                {
                    // Piece.RandElement maps a roll from 0 to 49 to an element.
                    elementTypes[j] = Piece.RandElement(rand.Next(0, 50));
                }
                p[n].Reset((Piece.Shapes)rand.Next(0, 7), elementTypes);
                this.holdingPiece[n] = false;
                this.holdingLock[n] = false;
                for (int k = 0; k < 4; k++)
                {
                    elementTypes[k] = Piece.RandElement(rand.Next(0, 50));
                }
                PieceQueue[n][0].Reset((Piece.Shapes)rand.Next(0, 7), elementTypes);
                PieceQueue[n][0].IsInQueueAndActive = true;
                for (int j = 1; j < 3; j++)
                {
                    PieceQueue[n][j].IsInQueueAndActive = false;
                }
            }
        }
        /// <summary>
        /// Places a bought element piece in the player's own queue and returns true, or false for
        /// None and Death. A queued Death blocks purchases behind it: firstDeathSlot is the lowest
        /// active slot holding a Death, and the new piece is inserted just in front of it, shifting
        /// the Death back. Without a Death, the piece replaces slot 0 unless elementLock is set,
        /// then fills the first inactive slot. If the queue is full, everything shifts back one
        /// slot.
        /// </summary>
        private bool AddElementToQueue(int player, Element.Elements element)//if a non-death piece is added to a queue it is considered normal so we call it to produce glow info
        {
            // Deaths go through AddDeathToQueue instead, and None is never queued.
            if (element == Element.Elements.None || element == Element.Elements.Death) return false;
            // A value of 3 means "no slot found" for both variables.
            int pieceToSwapWith = 3, firstDeathSlot = 3;
            // Unlocked, the piece replaces slot 0. Locked, it takes the first inactive slot, or 3
            // when both extra slots are full.
            if (!elementLock[player]) pieceToSwapWith = 0;
            else if (!PieceQueue[player][1].IsInQueueAndActive) pieceToSwapWith = 1;
            else if (!PieceQueue[player][2].IsInQueueAndActive) pieceToSwapWith = 2;
            // Scanning from 2 down to 0 leaves firstDeathSlot at the lowest matching slot.
            for (int i = 2; i >= 0; i--)
            {
                // Only active slots count, so a leftover Death in an inactive slot does not block
                // anything.
                if (PieceQueue[player][i].ElementEnums[0] == Element.Elements.Death && PieceQueue[player][i].IsInQueueAndActive) firstDeathSlot = i;
            }
            // Death in slot 0: the queue shifts back one. Slot 1 moves to slot 2 only when slot 1
            // is active, the Death moves to slot 1, and the new piece takes slot 0 with a random
            // shape.
            if (firstDeathSlot == 0)
            {

                if (PieceQueue[player][1].IsInQueueAndActive)
                {
                    PieceQueue[player][2].Reset(PieceQueue[player][1].Shape, PieceQueue[player][1].ElementEnums);
                    PieceQueue[player][2].IsInQueueAndActive = PieceQueue[player][1].IsInQueueAndActive;
                }
                PieceQueue[player][1].Reset(PieceQueue[player][0].Shape, PieceQueue[player][0].ElementEnums);
                PieceQueue[player][1].IsInQueueAndActive = true;
                PieceQueue[player][0].Reset((Piece.Shapes)rand.Next(7), new Element.Elements[] { element, element, element, element });

            }
            else if (firstDeathSlot == 1)
            {
                // Death in slot 1: the Death moves to slot 2, replacing what was there, and the
                // new piece takes slot 1.
                PieceQueue[player][2].Reset(PieceQueue[player][1].Shape, PieceQueue[player][1].ElementEnums);
                PieceQueue[player][2].IsInQueueAndActive = true;
                PieceQueue[player][1].Reset((Piece.Shapes)rand.Next(7), new Element.Elements[] { element, element, element, element });

            }
            else if (firstDeathSlot == 2)
            {
                // Death only in slot 2: slot 2 keeps its shape and takes the bought element on all
                // four orbs.
                PieceQueue[player][2].Reset(PieceQueue[player][2].Shape, new Element.Elements[] { element, element, element, element });
            }
            else if (pieceToSwapWith == 0)
            {
                // Unlocked and no Death: slot 0 keeps its shape and all four orbs become the
                // bought element.
                PieceQueue[player][0].Reset(PieceQueue[player][0].Shape, new Element.Elements[] { element, element, element, element });
            }
            else if (pieceToSwapWith == 1)
            {
                // Slot 0's old elements move to the newly activated slot 1 with a random shape,
                // and slot 0 takes the bought element.
                PieceQueue[player][1].Reset((Piece.Shapes)rand.Next(7), PieceQueue[player][0].ElementEnums);
                PieceQueue[player][1].IsInQueueAndActive = true;
                PieceQueue[player][0].Reset(PieceQueue[player][0].Shape, new Element.Elements[] { element, element, element, element });
            }
            else if (pieceToSwapWith == 2)
            {
                // Slot 1's elements move to slot 2 with a random shape, slot 0's elements move to
                // slot 1 keeping slot 1's shape, and slot 0 takes the bought element.
                PieceQueue[player][2].Reset((Piece.Shapes)rand.Next(7), PieceQueue[player][1].ElementEnums);
                PieceQueue[player][2].IsInQueueAndActive = true;
                PieceQueue[player][1].Reset(PieceQueue[player][1].Shape, PieceQueue[player][0].ElementEnums);
                PieceQueue[player][1].IsInQueueAndActive = true;
                PieceQueue[player][0].Reset(PieceQueue[player][0].Shape, new Element.Elements[] { element, element, element, element });
            }
            else if (pieceToSwapWith == 3)
            {
                // All three slots are full: each slot takes the one before it, slot 2's old
                // content is dropped, and the bought piece enters slot 0.
                for (int j = 2; j > 0; j--)
                {
                    PieceQueue[player][j].Reset(PieceQueue[player][j - 1].Shape, PieceQueue[player][j - 1].ElementEnums);
                }
                PieceQueue[player][0].Reset((Piece.Shapes)rand.Next(7), new Element.Elements[] { element, element, element, element });
                // The caller adds one to the counter after this returns, so a purchase that pushes
                // a piece out leaves the greed counter unchanged.
                numPiecesBoughtSinceRegularDrop[player]--;
            }
            return true;
        }
        /// <summary>
        /// Puts a Death into the player's queue and returns whether it was placed. Against the
        /// computer, the computer's side handles it through AttemptAddDeath.
        /// </summary>
        public bool AddDeathToQueue(int player, Element.Elements element)
        {
            // Only Death is accepted here.
            if (element != Element.Elements.Death) return false;
            if (game.singlePlayer)
            {
                // In single player, player 1 is the computer, which decides for itself whether the
                // Death lands.
                if (player == 1)
                {
                    return computerAI.AttemptAddDeath();
                }
                else if (game.tutorialMode && !tutorialEventOccured[2])
                {
                    // The first Death sent at the human player opens tutorial message 2.
                    tutorialEventOccured[2] = true;
                    tutorialEvent = 2;
                }
            }

            int pieceToSwapWith = 3, firstDeathSlot = 3;

            // Slot 0 is used only when the queue is unlocked and slot 0 is not already a Death.
            // Otherwise the Death takes the first inactive slot.
            if (!elementLock[player] && PieceQueue[player][0].ElementEnums[0] != Element.Elements.Death) pieceToSwapWith = 0;
            else if (!PieceQueue[player][1].IsInQueueAndActive) pieceToSwapWith = 1;
            else if (!PieceQueue[player][2].IsInQueueAndActive) pieceToSwapWith = 2;
            // The scan runs from slot 2 down to 0, which leaves the lowest active Death slot in
            // firstDeathSlot.
            for (int i = 2; i >= 0; i--)
            {
                if (PieceQueue[player][i].ElementEnums[0] == Element.Elements.Death && PieceQueue[player][i].IsInQueueAndActive) firstDeathSlot = i;
            }
            // Slot 0 keeps its shape and becomes a Death.
            if (pieceToSwapWith == 0)
            {
                PieceQueue[player][0].Reset(PieceQueue[player][0].Shape, new Element.Elements[] { element, element, element, element });
            }
            else if (pieceToSwapWith == 1)
            {
                // An inactive slot is activated with a random shape, and all four orbs become
                // Death.
                PieceQueue[player][1].Reset((Piece.Shapes)rand.Next(7), new Element.Elements[] { element, element, element, element });
                PieceQueue[player][1].IsInQueueAndActive = true;
            }
            else if (pieceToSwapWith == 2)
            {
                PieceQueue[player][2].Reset((Piece.Shapes)rand.Next(7), new Element.Elements[] { element, element, element, element });
                PieceQueue[player][2].IsInQueueAndActive = true;
            }
            else if (firstDeathSlot == 3)
            {
                // The queue is full and holds no Death: slot 2 becomes a Death, keeping its shape.
                PieceQueue[player][2].Reset(PieceQueue[player][2].Shape, new Element.Elements[] { element, element, element, element });
            }
            else if (firstDeathSlot == 2)
            {
                // The first Death is in slot 2: slot 1 is turned into a Death as well, keeping its
                // shape.
                PieceQueue[player][1].Reset(PieceQueue[player][1].Shape, new Element.Elements[] { element, element, element, element });
            }
            else if (firstDeathSlot == 1 && elementLock[player])
            {
                // Returning false leaves the buyer's gold untouched, because the caller deducts
                // only after a successful placement.
                return false;
            }
            else if (firstDeathSlot == 0) return false;//wont be able to release until a piece hits the ground if elementLock is true

            return true;
        }

        /// <summary>
        /// Builds a replay record for a bought piece. The move code is the element value plus 6,
        /// following the legend below. JobShapeOrientation packs job * 32 + shape * 4 and leaves
        /// the low two bits at 0; for example, job 2 and shape 3 give 76. All four element bytes
        /// hold the bought element.
        /// </summary>
        private void AddSavePieceMoveEBuy(int player, Element.Elements element, Piece.Shapes shape, int job)
        {
            SaveReplayPieceMoveData m = new SaveReplayPieceMoveData();
            m.Move = (byte)((int)element + 6);// 6 == e, 7 == ee, 8 == eee, 9=eeee, 10 = Death -- 11 == createP, 12 == dieP, 13 == hold
            m.TimeStamp = (int)game.TotalGameTimeMs;
            m.Visible = true;
            m.JobShapeOrientation = (byte)(job * 32 + (int)shape * 4);
            m.Elements = new byte[4];
            m.Elements[0] = (byte)(int)element;
            m.Elements[1] = (byte)(int)element;
            m.Elements[2] = (byte)(int)element;
            m.Elements[3] = (byte)(int)element;
        }

        /// <summary>
        /// Same record layout for a piece of four separate orbs: move code 14 and one element byte
        /// per orb.
        /// </summary>
        private void AddSavePieceMoveEEEE(int player, Element.Elements[] elements, Piece.Shapes shape, int job)
        {
            SaveReplayPieceMoveData m = new SaveReplayPieceMoveData();
            m.Move = 14;// 6 == e, 7 == ee, 8 == eee, 9=eeee, 10 = Death -- 11 == createP, 12 == dieP, 13 == hold
            m.TimeStamp = (int)game.TotalGameTimeMs;
            m.Visible = true;
            m.JobShapeOrientation = (byte)(job * 32 + (int)shape * 4);
            m.Elements = new byte[4];
            m.Elements[0] = (byte)(int)elements[0];
            m.Elements[1] = (byte)(int)elements[1];
            m.Elements[2] = (byte)(int)elements[2];
            m.Elements[3] = (byte)(int)elements[3];
        }

        /// <summary>
        /// Per-match reset. Starting gold is 200 * Options[0] (for example 400 when the option is
        /// 2), the move speed is Options[2] * 3, and greed and Death counters return to zero with
        /// the base price table.
        /// </summary>
        private void DataReset()
        {
            data.GoldStartValue = 200 * game.Options[0];
            data.Reset();
            p[0].MoveVelocity = game.Options[2] * 3;
            numPiecesBoughtSinceRegularDrop[0] = 0;
            numConsecutiveDeathDrop[0] = 0;
            // A new match starts every player from the base price table.
            ElementalPieceCost[0]  = InitialElementalPieceCost;
            if (Guide.IsTrialMode) ElementalPieceCost[0][4] = 9999999;
            if (!game.singlePlayer)
            {
                p[1].MoveVelocity = game.Options[2] * 3;
                numPiecesBoughtSinceRegularDrop[1] = 0;
                numConsecutiveDeathDrop[1] = 0;
                ElementalPieceCost[1] = InitialElementalPieceCost;
                if (Guide.IsTrialMode) ElementalPieceCost[1][4] = 9999999;
            }
        }
        /// <summary>
        /// Draws the frame. It always clears to black, then draws the background, borders, tutorial
        /// panel and buy icons, then whatever the current stage shows.
        /// </summary>
        public void Draw()
        {
            #region Draw Background, Fields, Queues
            graphics.Clear(Color.Black);
            if (!initialized) return;
            background.Draw();
            // Each helper below changes the viewport, so the original is kept to restore after
            // each one.
            Viewport oldViewport = graphics.Viewport;
            Viewport newViewport = new Viewport();
            newViewport.Width = oldViewport.TitleSafeArea.Width + game.OffsetX_BorderWidth * 2;
            newViewport.Height = oldViewport.TitleSafeArea.Height + game.OffsetX_BorderWidth * 2;
            newViewport.X = 128 - game.OffsetX_BorderWidth;
            newViewport.Y = 72 - game.OffsetX_BorderWidth;
            graphics.Viewport = newViewport;
            graphics.Viewport = oldViewport;
            DrawBorders(newViewport);
            graphics.Viewport = oldViewport;
            // A tutorial message is drawn over the right-hand half: a menu panel 480 wide, whose
            // height fits the message, then the message text itself.
            if (game.singlePlayer && game.tutorialMode && !game.MenuVisible && tutorialEvent >= 0)
            {
                switch (tutorialEvent)
                {
                    case 0: newViewport.Height = 225; break;
                    case 1: newViewport.Height = 400; break;
                    case 2: newViewport.Height = 215; break;
                    case 3: newViewport.Height = 215; break;
                    case 4: newViewport.Height = 110; break;
                    case 5: newViewport.Height = 215; break;
                    default: newViewport.Height = 135; break;

                }
                newViewport.Width = 480;
                newViewport.X = game.OffsetX_Player2 - game.OffsetX_BorderWidth * 2;
                newViewport.Y = game.OffsetY_TitleSafeAreaTop + 143;
                graphics.Viewport = newViewport;
                ((Menu)states[GameState.Menu]).DrawMenu(newViewport, true, true, true);
                graphics.Viewport = oldViewport;
                DrawTutorialEvent(oldViewport);
            }
            else if (game.singlePlayer && game.tutorialMode && !game.MenuVisible)
            {
                // Once messages 0 to 5 have all been seen and none is showing, the closing message
                // 6 is raised. This check happens here in Draw, not in Update.
                if (!tutorialEventOccured[6] && tutorialEventOccured[0] && tutorialEventOccured[1] &&
                    tutorialEventOccured[2] && tutorialEventOccured[3] && tutorialEventOccured[4] && tutorialEventOccured[5])
                {
                    tutorialEventOccured[6] = true;
                    tutorialEvent = 6;
                }
            }
            // The buy icons are drawn in every stage.
            DrawElementBuy();
            #endregion
            switch (stage)
            {
                case Stage.Ready:
                    {
                        // The start prompt is hidden while tutorial message 0 is up, because that
                        // message has its own prompt.
                        if (!game.tutorialMode || tutorialEvent != 0)
                        {
                            gameFont.DrawText("Press    to begin.", oldViewport.TitleSafeArea.Center.X - 80 + (game.singlePlayerLayout ? game.OffsetX_SinglePlayer : 0), game.OffsetY_ElementRow2 + game.OffsetX_BorderElement * 4 + 20);
                            buttonFont.DrawText("'", oldViewport.TitleSafeArea.Center.X - 20 + (game.singlePlayerLayout ? game.OffsetX_SinglePlayer : 0), game.OffsetY_ElementRow2 + game.OffsetX_BorderElement * 4 - 8, 0.4f, 0.4f, false);

                        }
                        break;
                    }
                case Stage.GameOver:
                    {
                        // At game over, the field and the frozen pieces stay visible behind the
                        // menu.
                        DrawFieldAndPieces();
                        break;
                    }
                case Stage.Fireworks:
                    {
                        DrawFieldAndPieces();
                        eAnimations.DrawFireworks(game.FeatCounts[0][29] > 0 ? 0 : 1);
                        break;
                    }
                case Stage.Running:
                    {
                        DrawFieldAndPieces();
                        DrawGameData();
                        foreach (ScrollingText st in ScrollingTexts) st.Draw();
                        foreach (RisingText r in RisingTexts) r.Draw();
                        // Draw runs once for each player whose animation is in progress.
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
        }
        /// <summary>
        /// Draws the neon frame around each area. Every border texture is drawn at (0, 0) inside a
        /// viewport placed and sized over its area.
        /// </summary>
        private void DrawBorders(Viewport vp)
        {
            // The flicker advances once per frame, before any border is drawn.
            ChangeNeonColor();
            vp.Height = 591;
            vp.Width = 340;
            vp.X = game.OffsetX_TitleSafeAreaLeft - 10;
            vp.Y = game.OffsetY_TitleSafeAreaTop - 5;
            graphics.Viewport = vp;
            DrawNeonTexture(neonborderfield);
            vp.Height = 248;
            vp.Width = 148;
            vp.X = game.OffsetX_QueueP + game.OffsetX_TitleSafeAreaLeft - 10;
            vp.Y = game.OffsetY_TitleSafeAreaTop + game.OffsetY_QueueP - 10;
            graphics.Viewport = vp;
            DrawNeonTexture(neonborderqueue3);
            vp.Height = 100;
            vp.Width = 150;
            vp.Y = game.OffsetY_TitleSafeAreaTop + game.OffsetY_ElementRow1 - 10;
            vp.X = game.OffsetX_QueueP - 10 + game.OffsetX_TitleSafeAreaLeft;
            graphics.Viewport = vp;
            DrawNeonTexture(neonborderelement6);
            // Single player adds the upper and lower data panels. Multiplayer adds player 2's
            // field, queue and buy borders, and uses 322-wide panels shared by both sides.
            if (game.singlePlayer)
            {
                vp.Height = 84;
                vp.Width = 148;
                vp.X = game.OffsetX_QueueP + game.OffsetX_TitleSafeAreaLeft - 10;
                vp.Y = game.OffsetY_TitleSafeAreaTop - 10;
                graphics.Viewport = vp;
                DrawNeonTexture(neonborderupperdata);
                vp.Height = 148;
                vp.Width = 392;
                vp.X = game.OffsetX_QueueP + game.OffsetX_TitleSafeAreaLeft - 10;
                vp.Y = game.OffsetY_TitleSafeAreaTop + game.OffsetY_ElementRow1 + game.OffsetX_BorderElement * 2 - 10;
                graphics.Viewport = vp;
                DrawNeonTexture(neonborderlowerdata);
            }
            else
            {
                vp.Height = 591;
                vp.Width = 340;
                vp.X = game.OffsetX_Player2 + game.OffsetX_TitleSafeAreaLeft - 10;
                vp.Y = game.OffsetY_TitleSafeAreaTop - 5;
                graphics.Viewport = vp;
                DrawNeonTexture(neonborderfield);
                vp.Height = 248;
                vp.Width = 148;
                vp.X = game.OffsetX_Player2QueueP + game.OffsetX_TitleSafeAreaLeft - 10;
                vp.Y = game.OffsetY_TitleSafeAreaTop + game.OffsetY_QueueP - 10;
                graphics.Viewport = vp;
                DrawNeonTexture(neonborderqueue3);
                vp.Height = 100;
                vp.Width = 150;
                vp.Y = game.OffsetY_TitleSafeAreaTop + game.OffsetY_ElementRow1 - 10;
                vp.X = game.OffsetX_Player2QueueP - 10 + game.OffsetX_TitleSafeAreaLeft;
                graphics.Viewport = vp;
                DrawNeonTexture(neonborderelement6);
                vp.Height = 84;
                vp.Width = 322;
                vp.X = game.OffsetX_QueueP + game.OffsetX_TitleSafeAreaLeft - 10;
                vp.Y = game.OffsetY_TitleSafeAreaTop - 10;
                graphics.Viewport = vp;
                DrawNeonTexture(neonborderupperdata);
                vp.Height = 148;
                vp.Width = 322;
                vp.X = game.OffsetX_QueueP + game.OffsetX_TitleSafeAreaLeft - 10;
                vp.Y = game.OffsetY_TitleSafeAreaTop + game.OffsetY_ElementRow1 + game.OffsetX_BorderElement * 2 - 10;
                graphics.Viewport = vp;
                DrawNeonTexture(neonborderlowerdata);
            }
        }
        /// <summary>
        /// Draws one texture with the neon shader. Immediate sort mode applies the sprite states at
        /// Begin and draws at once on Draw, so the effect pass begun in between shades the texture.
        /// </summary>
        public void DrawNeonTexture(Texture2D texture)
        {
            neon.Parameters["lightColor"].SetValue(neonColor);
            // Additive blending brightens what is underneath rather than covering it.
            game.spriteBatch.Begin(SpriteBlendMode.Additive, SpriteSortMode.Immediate, SaveStateMode.None);
            neon.Begin();
            neon.CurrentTechnique.Passes[0].Begin();
            game.spriteBatch.Draw(texture, new Vector2(0, 0), Color.White);
            game.spriteBatch.End();
            neon.CurrentTechnique.Passes[0].End();
            neon.End();
        }
        /// <summary>
        /// Moves the glow alpha by a random even step from -20 to 18 and keeps it between 150 and
        /// 255.
        /// </summary>
        public void ChangeNeonColor()
        {
            int change = (rand.Next(20) - 10) * 2;
            neonColor.W = MathHelper.Clamp(neonColor.W + change, 150, 255);
        }
        /// <summary>
        /// Draws the current tutorial message on the right-hand side. Button glyphs from buttonFont
        /// are drawn over the gaps left in the text, and posfactor (1 here) scales their horizontal
        /// offsets.
        /// </summary>
        private void DrawTutorialEvent(Viewport currentViewport)
        {
            float posfactor = 1;
            switch (tutorialEvent)
            {
                case 0: //intro
                    {
                        gameFont.DrawText("Welcome to DorteNia Tutorial.", game.OffsetX_Player2, game.OffsetY_TitleSafeAreaTop + 155);
                        gameFont.DrawText("Your first piece is beginning to fall." +
                            "\n\nUse     or    to move the piece left and\nright.  Use      and      to rotate the\npiece.  Holding Down will increase the\nspeed pieces drop.  The main goal is to\ncontinuously clear areas by grouping 9\nadjacent elemental orbs of the same kind.", 
                            game.OffsetX_Player2, game.OffsetY_TitleSafeAreaTop + 200);
                        buttonFont.DrawText("!", game.OffsetX_Player2 + (int)(45 * posfactor), game.OffsetY_TitleSafeAreaTop + 224, 0.18f, 0.18f, false);
                        buttonFont.DrawText(" ", game.OffsetX_Player2 + (int)(120 * posfactor), game.OffsetY_TitleSafeAreaTop + 224, 0.18f, 0.18f, false);
                        buttonFont.DrawText("-", game.OffsetX_Player2 + (int)(225 * posfactor), game.OffsetY_TitleSafeAreaTop + 248, 0.18f, 0.18f, false);
                        buttonFont.DrawText("*", game.OffsetX_Player2 + (int)(140 * posfactor), game.OffsetY_TitleSafeAreaTop + 248, 0.18f, 0.18f, false);
                        gameFont.DrawText("Press    to continue.", game.OffsetX_Player2, game.OffsetY_TitleSafeAreaTop + 100);
                        buttonFont.DrawText("'", game.OffsetX_Player2 + 66, game.OffsetY_TitleSafeAreaTop + 72, 0.4f, 0.4f, false);
                        break;
                    }
                case 1: //buy
                    {
                        gameFont.DrawText("You have enough gold to purchase your\nfirst piece.  To purchase elements, hold\n   and press the element specific button.", game.OffsetX_Player2, game.OffsetY_TitleSafeAreaTop + 155);
                        gameFont.DrawText("Each element has a different cost and\neffect.  These effects can clear out\norbs around them.  Fire for example,\nburns an orb directly above it.  Try out\neach element to find out it's effect.", game.OffsetX_Player2, game.OffsetY_TitleSafeAreaTop + 430);
                        gameFont.DrawText("   +        Acid", game.OffsetX_Player2, game.OffsetY_TitleSafeAreaTop + 315);
                        gameFont.DrawText("   +        Bomb", game.OffsetX_Player2, game.OffsetY_TitleSafeAreaTop + 395);
                        gameFont.DrawText("   +        Water", game.OffsetX_Player2, game.OffsetY_TitleSafeAreaTop + 275);
                        gameFont.DrawText("   +        Fire", game.OffsetX_Player2, game.OffsetY_TitleSafeAreaTop + 235);
                        gameFont.DrawText("   +        Quake", game.OffsetX_Player2, game.OffsetY_TitleSafeAreaTop + 355);
                        buttonFont.DrawText(",", game.OffsetX_Player2, game.OffsetY_TitleSafeAreaTop + 190, 0.18f, 0.18f, false);
                        buttonFont.DrawText(",", game.OffsetX_Player2, game.OffsetY_TitleSafeAreaTop + 235, 0.18f, 0.18f, false);
                        buttonFont.DrawText(",", game.OffsetX_Player2, game.OffsetY_TitleSafeAreaTop + 275, 0.18f, 0.18f, false);
                        buttonFont.DrawText(",", game.OffsetX_Player2, game.OffsetY_TitleSafeAreaTop + 315, 0.18f, 0.18f, false);
                        buttonFont.DrawText(",", game.OffsetX_Player2, game.OffsetY_TitleSafeAreaTop + 355, 0.18f, 0.18f, false);
                        buttonFont.DrawText(",", game.OffsetX_Player2, game.OffsetY_TitleSafeAreaTop + 395, 0.18f, 0.18f, false);
                        buttonFont.DrawText("'", game.OffsetX_Player2 + (int)(55 * posfactor), game.OffsetY_TitleSafeAreaTop + 292, 0.4f, 0.4f, false);
                        buttonFont.DrawText(")", game.OffsetX_Player2 + (int)(55 * posfactor), game.OffsetY_TitleSafeAreaTop + 372, 0.4f, 0.4f, false);
                        buttonFont.DrawText("&", game.OffsetX_Player2 + (int)(55 * posfactor), game.OffsetY_TitleSafeAreaTop + 252, 0.4f, 0.4f, false);
                        buttonFont.DrawText("(", game.OffsetX_Player2 + (int)(55 * posfactor), game.OffsetY_TitleSafeAreaTop + 212, 0.4f, 0.4f, false);
                        buttonFont.DrawText("\"", game.OffsetX_Player2 + (int)(55 * posfactor), game.OffsetY_TitleSafeAreaTop + 352, 0.18f, 0.18f, false);
                        gameFont.DrawText("Press    to continue.", game.OffsetX_Player2, game.OffsetY_TitleSafeAreaTop + 100);
                        buttonFont.DrawText("'", game.OffsetX_Player2 + 66, game.OffsetY_TitleSafeAreaTop + 72, 0.4f, 0.4f, false);
                        break;
                    }
                case 2: //death
                    {
                        gameFont.DrawText("The Death piece is a special piece.  It\nis bought to punish the opponent.  This\npiece can not be cleared by grouping them\ntogether.  Once it is bought it will\nappear in the opposing players queue.\nTo buy one you press    +\n\nNote that you can buy over an opponent's\nbought pieces unless it is the first\n(Next) piece in queue.", game.OffsetX_Player2, game.OffsetY_TitleSafeAreaTop + 155);
                        buttonFont.DrawText(",", game.OffsetX_Player2 + 235, game.OffsetY_TitleSafeAreaTop + 248, 0.18f, 0.18f, false);
                        buttonFont.DrawText("+", game.OffsetX_Player2 + 290, game.OffsetY_TitleSafeAreaTop + 248, 0.18f, 0.18f, false);
                        gameFont.DrawText("Press    to continue.", game.OffsetX_Player2, game.OffsetY_TitleSafeAreaTop + 100);
                        buttonFont.DrawText("'", game.OffsetX_Player2 + 66, game.OffsetY_TitleSafeAreaTop + 72, 0.4f, 0.4f, false);
                        break;
                    }
                case 3: //scoring
                    {
                        gameFont.DrawText("You cleared an area. Note that you got\nextra gold for doing so.  The more orbs\ncleared at one time, the larger the gold\nreward will be.  You can clear multiple\nelements at one time or even combo them\ninto each other.  Pay attention to how\nyou pack pieces together because with the\neffects the elemental orbs have you can\nclear out other orbs.  Bomb's effect can\neven trigger other nearby bombs.", game.OffsetX_Player2, game.OffsetY_TitleSafeAreaTop + 155);
                        gameFont.DrawText("Press    to continue.", game.OffsetX_Player2, game.OffsetY_TitleSafeAreaTop + 100);
                        buttonFont.DrawText("'", game.OffsetX_Player2 + 66, game.OffsetY_TitleSafeAreaTop + 72, 0.4f, 0.4f, false);
                        break;
                    }
                case 4: //levels
                    {
                        gameFont.DrawText("You have reached level 2. Levels are a\ncombined effort of both players.  Each\nlevel is obtained by clearing 8 areas.\nOnce a level is hit, the speed at which\nthe pieces fall will increase.", game.OffsetX_Player2, game.OffsetY_TitleSafeAreaTop + 150);
                        gameFont.DrawText("Press    to continue.", game.OffsetX_Player2, game.OffsetY_TitleSafeAreaTop + 100);
                        buttonFont.DrawText("'", game.OffsetX_Player2 + 66, game.OffsetY_TitleSafeAreaTop + 72, 0.4f, 0.4f, false);
                        break;
                    }
                case 5: //greed
                    {
                        gameFont.DrawText("You bought               pieces in a row\nwithout letting a normal random piece\ndrop and it doubled the piece costs.  Be\ncareful as each   more consecutive\npieces will double cost again.  To get\nout of the Greed effect, just let a\nnormal piece drop on your side.  Your\nopponent may have other plans however and\nattempt to keep you in the Greed effect\nby buying Death pieces.", game.OffsetX_Player2, game.OffsetY_TitleSafeAreaTop + 155);
                        gameFont.DrawText("Press    to continue.", game.OffsetX_Player2, game.OffsetY_TitleSafeAreaTop + 100);
                        buttonFont.DrawText("'", game.OffsetX_Player2 + 66, game.OffsetY_TitleSafeAreaTop + 72, 0.4f, 0.4f, false);
                        // The green color stays on gameFont until something sets it again;
                        // DrawGameData sets white before drawing.
                        gameFont.TextColor = Color.LawnGreen;
                        // The green numbers fill the gaps in the greed text. The greed threshold
                        // for player 1 is 7 when Handicap is negative and 5 otherwise, the same
                        // rule as subHandicap in DoUpdateRunning.
                        gameFont.DrawText("           " + (game.Handicap < 0 ? "7 (5 in Even)" : "5 (7 in Easy)") + "\n\n\n                " + (game.Handicap < 0 ? 7 : 5).ToString(), game.OffsetX_Player2, game.OffsetY_TitleSafeAreaTop + 155);
                        break;
                    }
                case 6: //final
                    {
                        gameFont.DrawText("Congratulations!  You have finished the\ntutorial.  You are on your own to beat\nyour opponents into EleMental submission.", game.OffsetX_Player2, game.OffsetY_TitleSafeAreaTop + 155);
                        gameFont.DrawText("Good Luck!", game.OffsetX_Player2, game.OffsetY_TitleSafeAreaTop + 250);
                        gameFont.DrawText("Press    to continue.", game.OffsetX_Player2, game.OffsetY_TitleSafeAreaTop + 100);
                        buttonFont.DrawText("'", game.OffsetX_Player2 + 66, game.OffsetY_TitleSafeAreaTop + 72, 0.4f, 0.4f, false);
                        break;
                    }
                default:
                    break;
            }
        }
        /// <summary>
        /// Draws each player's six buy icons. Over an affordable icon, while its player holds Buy,
        /// it prints how many of that piece the player's gold could pay for.
        /// </summary>
        private void DrawElementBuy()
        {
            Viewport oldViewport = graphics.Viewport;
            Viewport newViewport = new Viewport();
            newViewport.Width = 32;
            newViewport.Height = 32;
            for (int i = 0; i < (game.singlePlayer ? 1 : 2); i++)
            {
                for (int j = 0; j < 6; j++)
                {
                    if (!elementBuy[i * 6 + j].IsEmpty)
                    {
                        // UpperLeft holds (vertical, horizontal), so Y gives the screen X and X
                        // gives the screen Y.
                        newViewport.X = game.OffsetX_TitleSafeAreaLeft - game.OffsetX_BorderWidth + elementBuy[i * 6 + j].UpperLeft.Y;
                        newViewport.Y = game.OffsetY_TitleSafeAreaTop - game.OffsetX_BorderWidth + elementBuy[i * 6 + j].UpperLeft.X;
                        graphics.Viewport = newViewport;
                        elementBuy[i * 6 + j].Draw();
                        int affordableCount = 0;
                        // A visible red overlay replaces the count; affordableCount stays 0.
                        if (elementRedout[i * 6 + j].Visible)
                        {
                            elementRedout[i * 6 + j].Draw();
                        }
                        else
                        {
                            // affordableCount is how many of this element the player can afford right
                            // now. The Death slot (j == 5) uses the doubled Death price.
                            affordableCount = data.Gold[i * 6 + j < 6 ? 0 : 1] / ElementalPieceCost[i * 6 + j < 6 ? 0 : 1][(i * 6 + j) % 6 + 1];
                            if (!game.singlePlayer)
                            {
                                if (j == 5)
                                {
                                    int numOfBoughtPiecesByOpponent = (PieceQueue[i * 6 + j < 6 ? 1 : 0][0].ElementEnumNum(0) == Element.Elements.Death ? 1 : 0)
                                  + ((PieceQueue[i * 6 + j < 6 ? 1 : 0][1].IsInQueueAndActive && PieceQueue[i * 6 + j < 6 ? 1 : 0][1].ElementEnumNum(0) == Element.Elements.Death) ? 1 : 0)
                                  + ((PieceQueue[i * 6 + j < 6 ? 1 : 0][2].IsInQueueAndActive && PieceQueue[i * 6 + j < 6 ? 1 : 0][2].ElementEnumNum(0) == Element.Elements.Death) ? 1 : 0);
                                    affordableCount = data.Gold[i * 6 + j < 6 ? 0 : 1] / (ElementalPieceCost[i * 6 + j < 6 ? 0 : 1][(i * 6 + j) % 6 + 1] * (int)Math.Pow(2, numOfBoughtPiecesByOpponent));
                                }
                            }
                            else if (j == 5)
                            {
                                affordableCount = data.Gold[i * 6 + j < 6 ? 0 : 1] / (ElementalPieceCost[i * 6 + j < 6 ? 0 : 1][(i * 6 + j) % 6 + 1] * (int)Math.Pow(2, computerAI.NumBoughtLast7));
                            }
                        }
                        // The viewport grows to the 43-pixel border box around the icon, and the
                        // count is drawn at (6, 1) inside it.
                        newViewport.X -= game.OffsetX_BorderWidth;
                        newViewport.Y -= game.OffsetX_BorderWidth;
                        newViewport.Width = 43;
                        newViewport.Height = 43;
                        graphics.Viewport = newViewport;
                        if (affordableCount > 0)
                        {
                            // Counts appear only while the slot's own player holds Buy.
                            if (XBCInput.IsActionPressed((int)(i * 6 + j < 6 ? XBCInput.Player1 : XBCInput.Player2), "Buy"))
                            {
                                // Counts of 10 or more are shown as "9+".
                                gameFont.DrawText(affordableCount < 10 ? affordableCount.ToString() : "9+", 6, 1);
                            }
                        }
                    }
                }
            }
            graphics.Viewport = oldViewport;
        }
        /// <summary>
        /// Draws the field squares, the computer's overlay, then each player's falling, queued and
        /// held pieces.
        /// </summary>
        private void DrawFieldAndPieces()
        {
            DrawSquares();
            // The computer's overlay is left out while a tutorial message is showing.
            if (game.singlePlayer && tutorialEvent < 0) computerAI.Draw();
            foreach (int i in XBCInput.PlayersList())
            {
                int n = XBCInput.PlayerNumber(i);
                // The falling piece is hidden during its player's clear animation.
                if (!eAnimations.InProgress(n)) p[n].Draw();
                for (int j = 0; j < 3; j++)
                {
                    if (PieceQueue[n][j].IsInQueueAndActive)
                    {
                        PieceQueue[n][j].Draw();
                    }
                }
                if (holdingPiece[n] || holdingLock[n])
                {
                    holdp[n].Draw();
                }
            }
            // squareDraw.Draw runs last, after DrawSquares has queued every visible field square
            // through it.
            squareDraw.Draw();
        }
        /// <summary>
        /// Draws the greed counters, Death counters, score, gold, level, clears and time. Single
        /// player adds the mode name; multiplayer mirrors player 2's values on the right.
        /// </summary>
        protected void DrawGameData()
        {
            gameFont.TextColor = Color.White;
            int startx = game.OffsetX_TitleSafeAreaLeft + (game.singlePlayerLayout ? game.OffsetX_SinglePlayer : 0) + game.OffsetX_QueueP + 8;
            int starty = game.OffsetY_TitleSafeAreaTop + game.OffsetY_ElementRow2 + 50;
            // Index 0 of the price table is scaled like every other entry, so dividing it by its
            // base value gives the greed multiple, for example 4 after two greed steps.
            int greedMultiple = ElementalPieceCost[0][0] / InitialElementalPieceCost[0];
            gameFont.DrawText("  " + numPiecesBoughtSinceRegularDrop[0].ToString() + " > X" + greedMultiple.ToString(), startx, game.OffsetY_TitleSafeAreaTop);
            gameFont.DrawText("  " + numConsecutiveDeathDrop[0].ToString(), startx, game.OffsetY_TitleSafeAreaTop + 40);
            goldBag[0].Draw();
            deathIcon[0].Draw();
            if (game.singlePlayer)
            {
                gameFont.DrawText("Score  - " + data.Score[0].ToString(), startx, starty);
                gameFont.DrawText("Gold   - " + data.Gold[0].ToString(), startx, starty + 20);
                if (tutorialEvent < 0)
                {
                    if (game.singlePlayerMode == 0)
                    {
                        gameFont.DrawText("Versus Computer", game.OffsetX_Player2 - 10, starty);
                    }
                    else if (game.singlePlayerMode == 1)
                    {
                        gameFont.DrawText("Death Dealer", game.OffsetX_Player2 - 10, starty);
                    }
                    else if (game.singlePlayerMode == 2)
                    {
                        gameFont.DrawText("Gold Rush", game.OffsetX_Player2 - 10, starty);
                    }
                }
            }
            else
            {
                greedMultiple = ElementalPieceCost[1][0] / InitialElementalPieceCost[0];
                gameFont.DrawText("X" + greedMultiple.ToString() + " < " + numPiecesBoughtSinceRegularDrop[1].ToString(), startx + 175, game.OffsetY_TitleSafeAreaTop, 1.0f, 1.0f, true);
                gameFont.DrawText("  " + numConsecutiveDeathDrop[1].ToString(), startx + 175, game.OffsetY_TitleSafeAreaTop + 40, 1.0f, 1.0f, true);
                goldBag[1].Draw();
                deathIcon[1].Draw();

                gameFont.DrawText(data.Score[0].ToString("F0"), startx, starty);
                gameFont.DrawText(data.Gold[0].ToString("F0"), startx, starty + 20);
                gameFont.DrawText("Score", startx + 122, starty);
                gameFont.DrawText("Gold", startx + 129, starty + 20);
                gameFont.DrawText(data.Score[1].ToString("F0"), startx + 200, starty, 1.0f, 1.0f, true);
                gameFont.DrawText(data.Gold[1].ToString("F0"), startx + 200, starty + 20, 1.0f, 1.0f, true);
            }
            gameFont.DrawText("Level  - " + data.Level.ToString(), startx, starty + 60);
            gameFont.DrawText("Clears - " + data.Clears.ToString(), startx, starty + 80);
            // Shown as minutes and two-digit seconds; for example, 125.7 seconds shows as "2:05".
            gameFont.DrawText("Time   - " + ((int)(data.Gametime / 60)).ToString() + ":" + ((int)(data.Gametime % 60)).ToString("D2"), startx, starty + 100);
        }
        /// <summary>
        /// Queues every visible, filled square of each field with squareDraw. Each square is placed
        /// from its UpperLeft and the layout offsets, and glows when GlowList holds its (row, col).
        /// </summary>
        internal void DrawSquares()
        {
            int i;
            for (i = 0; i < (game.singlePlayer ? 1 : 2); i++)
            {
                Viewport oldViewport = graphics.Viewport;
                Viewport newViewport = new Viewport();
                newViewport.Width = 32;
                newViewport.Height = 32;
                for (int row = 0; row < NUM_ROWS; row++)
                {
                    for (int col = 0; col < NUM_COLS; col++)
                    {
                        if (!Fields[i][row][col].IsEmpty)
                        {
                            // UpperLeft.Y is the column offset, so it gives the horizontal
                            // position.
                            int leftOffset = game.OffsetX_TitleSafeAreaLeft + Fields[i][row][col].UpperLeft.Y;
                            if (game.singlePlayerLayout)
                            {
                                newViewport.X = leftOffset + game.OffsetX_SinglePlayer;
                            }
                            else
                            {
                                // Player 2's field is shifted right by OffsetX_Player2, unless the
                                // single-player layout is in use.
                                newViewport.X = leftOffset + (i > 0 ? game.OffsetX_Player2 : 0);
                            }
                            newViewport.Y = game.OffsetY_TitleSafeAreaTop + Fields[i][row][col].UpperLeft.X;
                            graphics.Viewport = newViewport;
                            if (Fields[i][row][col].IsVisible)
                            {
                                // GlowList holds Points of (row, col), matching the order used in
                                // GetGlowList.
                                squareDraw.QueueSquare(Fields[i][row][col].Element, Fields[i][row][col].PicIndex, new Vector2(newViewport.X, newViewport.Y), GlowList[i].Contains(new Microsoft.Xna.Framework.Point(row, col)), Fields[i][row][col].WhiteSaturation);
                            }
                        }
                    }
                }
                graphics.Viewport = oldViewport;
            }
        }
        /// <summary>
        /// Releases sprites and fonts. Each of the two try blocks swallows any exception, so a
        /// failure in the first block does not stop the second.
        /// </summary>
        public void Dispose()
        {
            try
            {
                squareDraw.Dispose();
                gameFont.Dispose();
                buttonFont.Dispose();
                background.Dispose();
                borderfield1.Dispose();
            }
            catch
            {
            }
            try
            {
                // In single player, player 2's sprites are never created.
                for (int i = 0; i < 4; i++)
                {
                    borderqueues1[i].Dispose();
                    if (!game.singlePlayerLayout) borderqueues2[i]?.Dispose();
                }

                for (int i = 0; i < 12; i++)
                {
                    elementBuy[i]?.Dispose();
                    elementRedout[i]?.Dispose();
                    borderelements[i]?.Dispose();
                }
                for (int i = 0; i < 2; i++)
                {
                    goldBag[i]?.Dispose();
                    deathIcon[i]?.Dispose();
                }
                borderfield2?.Dispose();
            }
            catch
            {

            }
        }
        #endregion
        #region Methods - Initialization
        /// <summary>
        /// Builds the shared objects and player 1's side: the data, the draw helpers, the neon
        /// textures (single-player panel versions), the arrays sized for two players, player 1's
        /// field, the scratch field, sprites and pieces.
        /// </summary>
        private void InitializePlayer1()
        {
            #region Private Variables
            data = new GameData();
            squareDraw = new SquareDraw();
            squareDraw.Initialize(game);
            eAnimations = new ElementalAnimations(game, this);
            eAnimations.Initialize();
            this.RisingTexts = new List<RisingText>();
            this.ScrollingTexts = new List<ScrollingText>();
            background = new SimpleSprite(game);
            borderfield1 = new SimpleSprite(game);
            borderfield2 = new SimpleSprite(game);
            borderqueues1 = new SimpleSprite[4];
            borderqueues2 = new SimpleSprite[4];
            borderelements = new SimpleSprite[12];
            neon = game.Content.Load<Effect>(game.Content.RootDirectory + @"\Textures\Effects\neon");
            neonborderfield = game.Content.Load<Texture2D>(game.Content.RootDirectory + @"\Textures\Misc\neonborderfield");
            neonborderupperdata = game.Content.Load<Texture2D>(game.Content.RootDirectory + @"\Textures\Misc\neonborderqueue1");
            neonborderqueue3 = game.Content.Load<Texture2D>(game.Content.RootDirectory + @"\Textures\Misc\neonborderqueue3");
            neonborderelement6 = game.Content.Load<Texture2D>(game.Content.RootDirectory + @"\Textures\Misc\neonborderelement6");
            neonborderlowerdata = game.Content.Load<Texture2D>(game.Content.RootDirectory + @"\Textures\Misc\neonborderdata1P");
            // The glow starts opaque red; ChangeNeonColor only ever changes its alpha.
            neonColor = new Vector4(255, 0, 0, 255);
            // Arrays are sized for two players so that InitializePlayer2 can fill index 1 in
            // multiplayer.
            ElementalPieceCost = new int[2][];
            elementRedout = new SimpleSprite[12];
            elementBuy = new Square[12];
            goldBag = new SimpleSprite[2];
            deathIcon = new SimpleSprite[2];
            testField = new Square[NUM_ROWS][];
            #endregion
            #region Initialize squares
            Fields = new Square[2][][];
            Fields[0] = new Square[NUM_ROWS][];

            for (int row = 0; row < NUM_ROWS; row++)
            {
                Fields[0][row] = new Square[NUM_COLS];
                testField[row] = new Square[NUM_COLS];
                for (int col = 0; col < NUM_COLS; col++)
                {
                    Fields[0][row][col] = new Square(game);
                    Fields[0][row][col].Initialize();
                    // Squares sit on a 32-pixel grid; UpperLeft is (row * 32, col * 32).
                    Fields[0][row][col].UpperLeft = new Microsoft.Xna.Framework.Point(row * 32, col * 32);
                    Fields[0][row][col].Size = new Vector2(32.0f, 32.0f);
                    // Scratch squares are not initialized, because GetGlowList only uses their
                    // IsEmpty and Element.
                    testField[row][col] = new Square(game);
                }
            }
            // Only player 1's lists are made here. Player 2's entries stay null in single player,
            // which ClearGlowList's guard allows for.
            AreaRemovalList = new List<Microsoft.Xna.Framework.Point>[2];
            AreaRemovalList[0] = new List<Microsoft.Xna.Framework.Point>();
            ElementsClearListGroup = new Dictionary<int, List<Microsoft.Xna.Framework.Point>[]>[2];
            ElementsClearListGroup[0] = new Dictionary<int, List<Microsoft.Xna.Framework.Point>[]>();
            GlowList = new List<Microsoft.Xna.Framework.Point>[2];
            GlowList[0] = new List<Microsoft.Xna.Framework.Point>();
            #endregion
            #region initialize sprites
            background.SourceTexture = game.textureManager.textureContent["bg1"];
            background.Initialize();
            background.Size = new Vector2(graphics.PresentationParameters.BackBufferWidth, graphics.PresentationParameters.BackBufferHeight);
            borderfield1.SourceTexture = game.textureManager.textureContent["borderfield"];
            borderfield1.Initialize();
            borderfield1.PosX = game.singlePlayerLayout ? game.OffsetX_SinglePlayer : 0;
            borderfield1.PosY = 0;
            borderfield1.Size = new Vector2(32 * NUM_COLS + 12, 32 * NUM_ROWS + 12);
            borderfield1.ColorToUse = Color.Cyan;
            #region QueueBorders, elementbuy
            //QueueBorders
            for (int j = 0; j < 4; j++)//this is queue border 1
            {
                borderqueues1[j] = new SimpleSprite(game);
                borderqueues1[j].TextureName = @"Textures\Misc\borderqueue";
                borderqueues1[j].Initialize();
                borderqueues1[j].PosY = j * game.OffsetY_QueueP;
                borderqueues1[j].PosX = (game.singlePlayerLayout ? game.OffsetX_SinglePlayer : 0) + game.OffsetX_QueueP;
                borderqueues1[j].Height = 32 * 2 + 12;
                borderqueues1[j].Width = 32 * 4 + 12;
                // Lerp amounts run j / 4 - 0.25: -0.25, 0, 0.25 and 0.5, so later queue borders
                // fade further. Slot 0's colour is replaced with red just below.
                borderqueues1[j].ColorToUse = Color.Lerp(Color.Cyan, Color.TransparentWhite, ((float)j / 4) - .25f);
            }
            borderqueues1[0].ColorToUse = Color.Red;
            for (int j = 0; j < 3; j++)//These are the 3 buy element borders and objects
            {
                // Buy icons sit one border width apart, starting at the queue's left edge; the
                // first row holds elements 1 to 3.
                int wx = game.OffsetX_QueueP + j * game.OffsetX_BorderElement;
                borderelements[j] = new SimpleSprite(game);
                borderelements[j].TextureName = @"Textures\Misc\borderelement";
                borderelements[j].Initialize();
                borderelements[j].PosY = 0;
                borderelements[j].PosX = 0;
                borderelements[j].Height = 43;
                borderelements[j].Width = 43;
                borderelements[j].ColorToUse = Color.Cyan;
                elementBuy[j] = new Square(game);
                elementBuy[j].Element = (Element.Elements)(j + 1);
                elementBuy[j].Initialize();
                elementBuy[j].SetNewTexture((Element.Elements)(j + 1), 0);
                elementBuy[j].PicIndex = 0;
                elementBuy[j].IsEmpty = false;
                // The position is stored as (vertical, horizontal), the same as for field squares.
                elementBuy[j].UpperLeft = new Microsoft.Xna.Framework.Point(game.OffsetX_BorderWidth + game.OffsetY_ElementRow1, game.OffsetX_BorderWidth + wx);
                elementBuy[j].Size = new Vector2(32.0f, 32.0f);
                elementRedout[j] = new SimpleSprite(game);
                elementRedout[j].TextureName = @"Textures\Misc\elementredout";
                elementRedout[j].Initialize();
                elementRedout[j].PosY = 0;
                elementRedout[j].PosX = 0;
                elementRedout[j].Height = 32;
                elementRedout[j].Width = 32;
                elementRedout[j].Visible = false;
            }

            for (int j = 0; j < 3; j++)
            {
                // The second row holds elements 4 to 6 at the same horizontal positions.
                int wx = game.OffsetX_QueueP + j * game.OffsetX_BorderElement;
                borderelements[j + 3] = new SimpleSprite(game);
                borderelements[j + 3].TextureName = @"Textures\Misc\borderelement";
                borderelements[j + 3].Initialize();
                borderelements[j + 3].PosY = 0;
                borderelements[j + 3].PosX = 0;
                borderelements[j + 3].Height = 43;
                borderelements[j + 3].Width = 43;
                borderelements[j + 3].ColorToUse = Color.Cyan;
                elementBuy[j + 3] = new Square(game);
                elementBuy[j + 3].Element = (Element.Elements)(j + 3 + 1);
                elementBuy[j + 3].Initialize();
                elementBuy[j + 3].PicIndex = 0;
                elementBuy[j + 3].SetNewTexture((Element.Elements)(j + 3 + 1), 0);
                elementBuy[j + 3].IsEmpty = false;
                elementBuy[j + 3].UpperLeft = new Microsoft.Xna.Framework.Point(game.OffsetX_BorderWidth + game.OffsetY_ElementRow2, game.OffsetX_BorderWidth + wx);
                elementBuy[j + 3].Size = new Vector2(32.0f, 32.0f);
                elementRedout[j + 3] = new SimpleSprite(game);
                elementRedout[j + 3].TextureName = @"Textures\Misc\elementredout";
                elementRedout[j + 3].Initialize();
                elementRedout[j + 3].PosY = 0;
                elementRedout[j + 3].PosX = 0;
                elementRedout[j + 3].Height = 32;
                elementRedout[j + 3].Width = 32;
                elementRedout[j + 3].Visible = false;
            }
            #endregion
            // Player 1 starts from the base price table; in trial mode index 4 is then set to
            // 9999999.
            ElementalPieceCost[0] = InitialElementalPieceCost;
            if (Guide.IsTrialMode) ElementalPieceCost[0][4] = 9999999;
            goldBag[0] = new SimpleSprite(game);
            goldBag[0].TextureName = @"Textures\Misc\goldbag";
            goldBag[0].Initialize();
            goldBag[0].Visible = true;
            goldBag[0].PosY = game.OffsetY_TitleSafeAreaTop - 3;
            goldBag[0].PosX = game.OffsetX_TitleSafeAreaLeft + game.OffsetX_QueueP;
            goldBag[0].Height = 30;
            goldBag[0].Width = 30;
            deathIcon[0] = new SimpleSprite(game);
            deathIcon[0].SourceTexture = game.textureManager.elementTextureContent["Death"][0];
            deathIcon[0].Initialize();
            deathIcon[0].Visible = true;
            deathIcon[0].PosY = game.OffsetY_TitleSafeAreaTop + 30;
            deathIcon[0].PosX = game.OffsetX_TitleSafeAreaLeft + game.OffsetX_QueueP;
            #endregion
            #region Init Pieces
            // Piece arrays have two entries. The second is filled only by InitializePlayer2.
            p = new Piece[2];
            holdp = new Piece[2];
            PieceQueue = new Piece[2][];
            PieceQueue[0] = new Piece[3];
            int n = 0;
            Element.Elements[] ee = new Element.Elements[4];
            for (int i = 0; i < 4; i++)
            {
                ee[i] = Piece.RandElement(rand.Next(0, 50));
            }
            // The falling piece starts with a random shape and random orbs.
            p[n] = new Piece(game, (Piece.Shapes)rand.Next(0, 7), ee, this, Piece.Jobs.Fall, squareDraw);
            p[n].IsPlayer2 = n > 0;
            for (int j = 0; j < 4; j++)
            {
                ee[j] = Piece.RandElement(rand.Next(0, 50));
            }
            PieceQueue[n][0] = new Piece(game, (Piece.Shapes)rand.Next(0, 7), ee, this, Piece.Jobs.Q1, squareDraw);
            PieceQueue[n][0].IsPlayer2 = n > 0;
            PieceQueue[n][0].IsInQueueAndActive = true;
            // Slots 1 and 2 start as inactive I-shaped placeholders with default elements, waiting
            // for bought pieces or Deaths.
            PieceQueue[n][1] = new Piece(game, Piece.Shapes.I, new Element.Elements[4], this, Piece.Jobs.Q2, squareDraw);
            PieceQueue[n][1].IsPlayer2 = n > 0;
            PieceQueue[n][2] = new Piece(game, Piece.Shapes.I, new Element.Elements[4], this, Piece.Jobs.Q3, squareDraw);
            PieceQueue[n][2].IsPlayer2 = n > 0;
            for (int j = 0; j < 4; j++) ee[j] = Piece.RandElement(rand.Next(0, 50));
            holdp[n] = new Piece(game, (Piece.Shapes)rand.Next(0, 7), ee, this, Piece.Jobs.Hold, squareDraw);
            holdp[n].IsPlayer2 = n > 0;
            holdingPiece[n] = false;
            // Each piece is initialized after all of them have been constructed.
            p[n].Initialize();
            for (int i = 0; i < 3; i++) PieceQueue[n][i].Initialize();
            holdp[n].Initialize();
            #endregion
        }
        /// <summary>
        /// Builds player 2's field, sprites and pieces in multiplayer only; in single player these
        /// entries stay null.
        /// </summary>
        private void InitializePlayer2()
        {
            if (!game.singlePlayer)
            {
                Fields[1] = new Square[NUM_ROWS][];

                for (int row = 0; row < NUM_ROWS; row++)
                {
                    Fields[1][row] = new Square[NUM_COLS];
                    for (int col = 0; col < NUM_COLS; col++)
                    {
                        Fields[1][row][col] = new Square(game);
                        Fields[1][row][col].Initialize();
                        Fields[1][row][col].UpperLeft = new Microsoft.Xna.Framework.Point(row * 32, col * 32);
                        Fields[1][row][col].Size = new Vector2(32.0f, 32.0f);
                    }
                }
                AreaRemovalList[1] = new List<Microsoft.Xna.Framework.Point>();
                ElementsClearListGroup[1] = new Dictionary<int, List<Microsoft.Xna.Framework.Point>[]>();
                GlowList[1] = new List<Microsoft.Xna.Framework.Point>();

                #region initialize sprites
                // Versus uses the second background, replacing the single-player one.
                background.SourceTexture = game.textureManager.textureContent["bg2"];
                background.Initialize();
                background.Size = new Vector2(graphics.PresentationParameters.BackBufferWidth, graphics.PresentationParameters.BackBufferHeight);

                // The data panels switch to their two-player textures.
                neonborderupperdata = game.Content.Load<Texture2D>(game.Content.RootDirectory + @"\Textures\Misc\neonborderqueuewide");
                neonborderlowerdata = game.Content.Load<Texture2D>(game.Content.RootDirectory + @"\Textures\Misc\neonborderdata2P");

                borderfield2.SourceTexture = game.textureManager.textureContent["borderfield"];
                borderfield2.Initialize();
                borderfield2.PosX = game.OffsetX_Player2;
                borderfield2.PosY = 0;
                borderfield2.Size = new Vector2(32 * NUM_COLS + 12, 32 * NUM_ROWS + 12);
                borderfield2.Visible = true;
                borderfield2.ColorToUse = Color.Yellow;
                for (int j = 0; j < 4; j++)//this is queue border 2
                {
                    borderqueues2[j] = new SimpleSprite(game);
                    borderqueues2[j].TextureName = @"Textures\Misc\borderqueue";
                    borderqueues2[j].Initialize();
                    borderqueues2[j].PosY = j * game.OffsetY_QueueP;
                    borderqueues2[j].PosX = game.OffsetX_Player2QueueP;
                    borderqueues2[j].Height = 32 * 2 + 12;
                    borderqueues2[j].Width = 32 * 4 + 12;
                    borderqueues2[j].Visible = true;
                    borderqueues2[j].ColorToUse = Color.Lerp(Color.Yellow, Color.TransparentWhite, ((float)j / 4) - .25f);
                }
                borderqueues2[0].ColorToUse = Color.Red;
                for (int j = 0; j < 6; j++)
                {
                    borderelements[j + 6] = new SimpleSprite(game);
                    borderelements[j + 6].TextureName = @"Textures\Misc\borderelement";
                    borderelements[j + 6].Initialize();
                    borderelements[j + 6].Visible = true;
                    borderelements[j + 6].PosY = 0;
                    borderelements[j + 6].PosX = 0;
                    borderelements[j + 6].Height = 43;
                    borderelements[j + 6].Width = 43;
                    borderelements[j + 6].ColorToUse = Color.Yellow;
                    elementBuy[j + 6] = new Square(game);
                    // Each of player 2's icons copies the element of player 1's matching slot.
                    elementBuy[j + 6].Element = elementBuy[j].Element;
                    elementBuy[j + 6].Initialize();
                    elementBuy[j + 6].PicIndex = 0;
                    elementBuy[j + 6].SetNewTexture((Element.Elements)(j + 1), 0);
                    // The icon keeps player 1's vertical position and moves right by one queue
                    // width.
                    elementBuy[j + 6].UpperLeft = new Microsoft.Xna.Framework.Point(elementBuy[j].UpperLeft.X, elementBuy[j].UpperLeft.Y + game.OffsetX_QueueWidth);
                    elementBuy[j + 6].Size = new Vector2(32.0f, 32.0f);
                    elementBuy[j + 6].IsEmpty = false;
                    elementRedout[j + 6] = new SimpleSprite(game);
                    elementRedout[j + 6].TextureName = @"Textures\Misc\elementredout";
                    elementRedout[j + 6].Initialize();
                    elementRedout[j + 6].Visible = false;
                    elementRedout[j + 6].PosY = 0;
                    elementRedout[j + 6].PosX = 0;
                    elementRedout[j + 6].Height = 32;
                    elementRedout[j + 6].Width = 32;
                }
                #endregion
                #region Init Pieces
                PieceQueue[1] = new Piece[3];
                Element.Elements[] ee = new Element.Elements[4];
                for (int i = 0; i < 4; i++)
                {
                    ee[i] = Piece.RandElement(rand.Next(0, 50));
                }
                // Player 2's falling, queue and hold pieces are built the same way as player 1's,
                // marked as player 2.
                p[1] = new Piece(game, (Piece.Shapes)rand.Next(0, 7), ee, this, Piece.Jobs.Fall, squareDraw);
                p[1].IsPlayer2 = true;
                for (int j = 0; j < 4; j++)
                {
                    ee[j] = Piece.RandElement(rand.Next(0, 50));
                }
                PieceQueue[1][0] = new Piece(game, (Piece.Shapes)rand.Next(0, 7), ee, this, Piece.Jobs.Q1, squareDraw);
                PieceQueue[1][0].IsPlayer2 = true;
                PieceQueue[1][0].IsInQueueAndActive = true;
                PieceQueue[1][1] = new Piece(game, Piece.Shapes.I, new Element.Elements[4], this, Piece.Jobs.Q2, squareDraw);
                PieceQueue[1][1].IsPlayer2 = true;
                PieceQueue[1][2] = new Piece(game, Piece.Shapes.I, new Element.Elements[4], this, Piece.Jobs.Q3, squareDraw);
                PieceQueue[1][2].IsPlayer2 = true;
                for (int j = 0; j < 4; j++) ee[j] = Piece.RandElement(rand.Next(0, 50));
                holdp[1] = new Piece(game, (Piece.Shapes)rand.Next(0, 7), ee, this, Piece.Jobs.Hold, squareDraw);
                holdp[1].IsPlayer2 = true;
                holdingPiece[1] = false;
                p[1].Initialize();
                for (int i = 0; i < 3; i++) PieceQueue[1][i].Initialize();
                holdp[1].Initialize();
                ElementalPieceCost[1] = InitialElementalPieceCost;
                if (Guide.IsTrialMode) ElementalPieceCost[1][4] = 9999999;
                #endregion
                goldBag[1] = new SimpleSprite(game);
                goldBag[1].TextureName = @"Textures\Misc\goldbag";
                goldBag[1].Initialize();
                goldBag[1].Visible = true;
                goldBag[1].PosY = game.OffsetY_TitleSafeAreaTop - 3;
                goldBag[1].PosX = game.OffsetX_TitleSafeAreaLeft + game.OffsetX_Player2 - 72;
                goldBag[1].Height = 30;
                goldBag[1].Width = 30;
                deathIcon[1] = new SimpleSprite(game);
                deathIcon[1].SourceTexture = game.textureManager.elementTextureContent["Death"][0];
                deathIcon[1].Initialize();
                deathIcon[1].Visible = true;
                deathIcon[1].PosY = game.OffsetY_TitleSafeAreaTop + 30;
                deathIcon[1].PosX = game.OffsetX_TitleSafeAreaLeft + game.OffsetX_Player2 - 72;
            }
        }
        /// <summary>
        /// Puts every square of each field back at its grid position and makes it visible, then
        /// refreshes it with a zero time step.
        /// </summary>
        internal void ResetFieldPositionsAfterQuake()
        {
            foreach (int i in XBCInput.PlayersList())
            {
                int n = XBCInput.PlayerNumber(i);
                for (int j = 0; j < NUM_ROWS; j++)
                {
                    for (int k = 0; k < NUM_COLS; k++)
                    {
                        Fields[n][j][k].UpperLeft = new Microsoft.Xna.Framework.Point(j * 32, k * 32);
                        Fields[n][j][k].IsVisible = true;
                        Fields[n][j][k].Update(0.0);
                    }
                }
            }
        }
        /// <summary>
        /// Empties every square of each active field.
        /// </summary>
        private void ClearField()
        {
            foreach (int i in XBCInput.PlayersList())
            {
                int n = XBCInput.PlayerNumber(i);
                for (int j = 0; j < NUM_ROWS; j++)
                {
                    for (int k = 0; k < NUM_COLS; k++)
                    {
                        Fields[n][j][k].IsEmpty = true;
                    }
                }
            }
        }
        #endregion
        #region Methods - Mechanics - Update
        /// <summary>
        /// Ignores player indices without a field: 1 in single player.
        /// </summary>
        internal void ClearGlowList(int player)
        {
            if (player >= (game.singlePlayer ? 1 : 2)) return;
                GlowList[player].Clear();
        }
        /// <summary>
        /// Predicts which cells would clear if the falling piece dropped straight down from where
        /// it is. It copies the field into testField, drops a clone of the piece until it is
        /// blocked, marks its orbs there, and then checks for groups of nine.
        /// </summary>
        internal List<Microsoft.Xna.Framework.Point> GetGlowList(int player)
        {
            //converting the current field to an area that holds data for a piece to move in safely
            for (int i = 0; i < NumRows; i++)
            {
                for (int j = 0; j < NumCols; j++)
                {
                    #region Manage Test Field data setup
                    // Only emptiness and element are copied; a cell's element is copied only when
                    // the cell is filled.
                    testField[i][j].IsEmpty = Fields[player][i][j].IsEmpty;
                    if (!testField[i][j].IsEmpty) testField[i][j].Element = Fields[player][i][j].Element;
                    #endregion
                }
            }
            #region Setup nextFallPiece for clearing a path
            // The clone gets no squareDraw, because it is never drawn.
            Piece temp = new Piece(game, p[player].Shape, p[player].ElementEnums, this, Piece.Jobs.Fall, null);
            for (int i = 0; i < 4; i++)
            {
                temp.rLocs[i] = p[player].rLocs[i];
                temp.cLocs[i] = p[player].cLocs[i];
            }
            new Microsoft.Xna.Framework.Point(temp.rLoc0, temp.cLoc0);
            // The clone moves down until IsMoveSpaceAvailable refuses, which leaves it where it
            // would land.
            while (temp.IsMoveSpaceAvailable(player, true, true))
            {
                temp.MovePiece(true, true);
            }
            for (int i = 0; i < 4; i++)
            {
                // Position 0 of each piece holds the anchor cell, and positions 1 to 3 are offsets
                // from it.
                testField[temp.rLoc0 + (i > 0 ? temp.rLocs[i] : 0)][temp.cLoc0 + (i > 0 ? temp.cLocs[i] : 0)].IsEmpty = false;
                testField[temp.rLoc0 + (i > 0 ? temp.rLocs[i] : 0)][temp.cLoc0 + (i > 0 ? temp.cLocs[i] : 0)].Element = temp.ElementEnums[i];
            }
            #endregion
            #region Establishing potential Clear for glow effect area
            // Any empty result is returned as a fresh empty list.
            List<Microsoft.Xna.Framework.Point> list = ClearGlowTest(testField, temp);
            if (list.Count > 0)
            {
                return list;
            }
            #endregion
            return new List<Microsoft.Xna.Framework.Point>();
        }
        /// <summary>
        /// Writes the landed piece into the field, then scores any clears. If a target cell is
        /// already occupied, the game ends instead.
        /// </summary>
        internal void PieceHitBottom(int player)//for this player
        {
            bool newSquareAdded = false;
            for (int j = 0; j < 4; j++)
            {
                // An occupied target cell means this player has topped out. Cells of this piece
                // already written on earlier passes stay in place.
                if (!Fields[player][p[player].rLocs[0] + (j > 0 ? p[player].rLocs[j] : 0)][p[player].cLocs[0] + (j > 0 ? p[player].cLocs[j] : 0)].IsEmpty)
                {
                    if (!game.singlePlayer)
                    {
                        // Index 29 counts wins and goes to the opponent; index 30 goes to the
                        // player who topped out. Indices 2 and 6 record further opponent feats: a
                        // game of 600 seconds or more, and a score condition at level 8 or above.
                        game.FeatCounts[1 - player][29]++;
                        game.FeatCounts[player][30]++;
                        if (data.Score[player] >= data.Score[1 - player] * 2 && data.Level >= 8) game.FeatCounts[1 - player][2]++;
                        if (data.Gametime >= 600) game.FeatCounts[1 - player][6]++;
                        // The fireworks start for the winning side.
                        if (game.FeatCounts[1][29] > 0) eAnimations.StartFireworks(1);
                    }
                    else if (game.singlePlayerMode == 1)
                    {
                        ((Menu)states[GameState.Menu]).NumBought = computerAI.NumBought;
                    }
                    // When player 1 has no win, fireworks are marked done if there is nobody else
                    // to celebrate.
                    if (game.FeatCounts[0][29] > 0) eAnimations.StartFireworks(0);
                    else if (game.singlePlayer || game.FeatCounts[1][29] == 0) eAnimations.FireworksDone = true;
                    EndGame();

                    // The game ends before any clear check.
                    return;
                }
                int r = p[player].rLocs[0] + (j > 0 ? p[player].rLocs[j] : 0);
                int c = p[player].cLocs[0] + (j > 0 ? p[player].cLocs[j] : 0);
                Fields[player][r][c].IsEmpty = false;
                Fields[player][r][c].Element = p[player].ElementEnumNum(j);
                // Each landed square gets one of two texture variants at random.
                Fields[player][r][c].SetNewTexture(p[player].ElementEnumNum(j).ToString(), rand.Next(2));
                // A landed cell that was hidden means squares were hidden; all of them are
                // restored to their positions once the piece is placed.
                if (!Fields[player][r][c].IsVisible)
                {
                    newSquareAdded = true;
                    Fields[player][r][c].IsVisible = true;
                }
            }
            #region Reset Square Visibility for Quake Element
            if (newSquareAdded) ResetFieldPositionsAfterQuake();
            #endregion
            #region Clear Squares And Score Gold
            // The gold from this landing covers every group of nine or more plus the extra cells
            // their effects hit.
            int totalGoldGained = CheckAndPerformAreaRemoval(player);
            UpdateScores(player, totalGoldGained);
            // With no clear, the next piece falls at once. With a clear, InformAnimationDone
            // starts it after the animation ends.
            if (totalGoldGained == 0) StartNewPieceFalling(player);
            else { game.FeatCounts[player][28] += totalGoldGained; game.FeatCounts[player][27]++; }
            #endregion
            #region Track pieces
            // Index 20 counts pieces that landed.
            game.FeatCounts[player][20]++;
            #endregion
        }
        /// <summary>
        /// Adds points to both gold and score. A landing earns a base amount, and a clear adds a
        /// square-law bonus that can raise the level and speed.
        /// </summary>
        private void UpdateScores(int player, int sizeOfClear)
        {
            // The base is 1, plus 1 when Options[0] is 1, plus 1 for the side the handicap
            // favours, plus the Death streak when the falling piece is a Death.
            int oldLevel = data.Level, score = 1;
            if (game.Options[0] == 1) score++;
            if (game.Handicap < 0 && player == 0 || game.Handicap > 0 && player == 1) score++;
            if (p[player].ElementEnumNum(0) == Element.Elements.Death) score += numConsecutiveDeathDrop[player];
            #region Clear squares and score level gameplay
            if (sizeOfClear > 0)
            {
                // For a handicap of 2 or more in size, the favoured side gets +1 and the other -1;
                // smaller handicaps give 0.
                int handicapCompensation = Math.Abs(game.Handicap) <= 1 ? 0 : (game.Handicap < -1 && player == 0 || game.Handicap > 1 && player == 1) ? 1 : -1;
                data.Clears++;
                if (game.singlePlayer)
                {
                    // Single player bumps an odd count to the next even one, so each clear counts
                    // twice and a level passes every 4 clears.
                    if (data.Clears % 8 == 1 || data.Clears % 8 == 3 || data.Clears % 8 == 5 || data.Clears % 8 == 7) data.Clears++;
                }

                // Bonus = (size - (7 - hc))^2, minus (size - 18)^2 for sizes above 18, plus 5 *
                // Options[0]. For example, size 9 with hc 0 and Options[0] = 1 gives 4 + 5 = 9,
                // and size 20 gives 169 - 4 = 165 before the option part.
                score += (int)Math.Pow(sizeOfClear - (7 - handicapCompensation), 2) - (int)Math.Pow(sizeOfClear > NUM_ROWS ? sizeOfClear - NUM_ROWS : 0, 2) + game.Options[0] * 5;
                // The level starts at 1 and rises every 8 clears; for example, 17 clears is level
                // 3.
                data.Level = (int)Math.Floor(data.Clears / 8f) + 1;
                float levelFactor;
                if (oldLevel != data.Level)
                {
                    // Options[1] picks the growth factor: 0 gives 1.18, 1 gives 1.08 and 2 gives
                    // 1.25. Any other value keeps 1.18.
                    levelFactor = 1.18f;
                    if (game.Options[1] == 0) levelFactor = 1.18f;
                    else if (game.Options[1] == 1) levelFactor = 1.08f;
                    else if (game.Options[1] == 2) levelFactor = 1.25f;
                    // Fall speed is 2 * levelFactor^(level - hc). For example, level 3 with levelFactor 1.18 gives
                    // about 2.78. The opponent uses +hc, or the same speed when there is no
                    // handicap.
                    p[player].Velocity = (float)(2 * Math.Pow(levelFactor, data.Level - handicapCompensation));
                    if (!game.singlePlayer)
                    {
                        // Without a handicap both sides fall at the same speed.
                        if (game.Handicap == 0) p[1 - player].Velocity = p[player].Velocity;
                        else p[1 - player].Velocity = (float)(2 * Math.Pow(levelFactor, data.Level + handicapCompensation));
                    }
                    StartNewRisingText("Level: " + data.Level.ToString(), 0, 0, Color.White, 500);
                    if (data.Level == 2 && game.tutorialMode && !tutorialEventOccured[4])
                    {
                        tutorialEvent = 4;
                        tutorialEventOccured[4] = true;
                    }
                }
                ScrollingText sT = new ScrollingText();
                sT.Initialize(game, game.ModeNineFont);
                // The "+points" text flies from the landing column to the score area.
                int startx = p[player].cLoc0 * 32 + game.OffsetX_TitleSafeAreaLeft + (game.singlePlayerLayout ? game.OffsetX_SinglePlayer : 0) + (player > 0 ? game.OffsetX_Player2 : 0);
                int starty = p[player].rLoc0 * 32 + game.OffsetY_TitleSafeAreaTop;
                sT.StartScrollingText("+" + score.ToString(), startx, starty, graphics.Viewport.TitleSafeArea.Center.X + (game.singlePlayerLayout ? game.OffsetX_SinglePlayer - 15 : -15), graphics.Viewport.TitleSafeArea.Y + game.OffsetY_ElementRow2 + 65, Color.Gold, 2000);
                ScrollingTexts.Add(sT);
                // FeatCounts[player][27] is raised only after UpdateScores returns, so the +1
                // counts this clear. Every 1000th cleared area, counted with the menu's total,
                // earns feat 7 if it has not been earned yet.
                if ((((Menu)states[GameState.Menu]).PlayerNumAreasCleared[player] + game.FeatCounts[player][27] + 1) % 1000 == 0 && game.FeatCounts[player][7] == 0)
                {
                    StartNewRisingText("New Feat", (int)((player - 0.5f) * 640) - 90, 50, Color.Green, 700);
                    game.FeatCounts[player][7] = 1000;
                }
            }
            #endregion
            #region Update Gold Count, point count
            // Gold and score grow by the same amount, including the base points from a landing
            // without a clear.
            data.Gold[player] += score;
            data.Score[player] += score;
            // In versus, reaching 5000 points earns feat 1 once.
            if (data.Score[player] >= 5000 && !game.singlePlayer && game.FeatCounts[player][1] == 0)
            {
                game.FeatCounts[player][1] = 1;
                StartNewRisingText("New Feat", (int)((player - 0.5f) * 640) - 90, 50, Color.Green, 700);
            }
            // Reaching 5 gold in the tutorial opens message 1, which explains buying.
            if (game.singlePlayer && game.tutorialMode && data.Gold[player] >= 5 && !tutorialEventOccured[1])
            {
                tutorialEvent = 1;
                tutorialEventOccured[1] = true;
            }
            #endregion
        }
        /// <summary>
        /// Starts a text 50 pixels left of the screen centre plus the given offsets, moving 200
        /// pixels left and 100 up for the given time.
        /// </summary>
        public void StartNewRisingText(string text, int xOff, int yOff, Color color, int time)
        {
            RisingText risingText = new RisingText();
            risingText.Initialize(game, game.ModeNineFont);
            int x, y;
            x = graphics.Viewport.TitleSafeArea.Center.X - 50;
            y = graphics.Viewport.TitleSafeArea.Center.Y;
            risingText.StartRisingText(text, x + xOff, y + yOff, x - 200 + xOff, y - 100 + yOff, 2.0f, 4.0f, color, time);
            RisingTexts.Add(risingText);
        }
        /// <summary>
        /// Returns the cells of every group of nine or more that contains an orb of testPiece. A
        /// group may appear more than once when several orbs share it.
        /// </summary>
        private List<Microsoft.Xna.Framework.Point> ClearGlowTest(Square[][] testField, Piece testPiece)
        {
            List<Microsoft.Xna.Framework.Point> list = new List<Microsoft.Xna.Framework.Point>();
            int ct = 0;
            for (int i = 0; i < 4; i++)
            {
                if (testPiece.ElementEnumNum(i) == Element.Elements.None) continue;
                List<Microsoft.Xna.Framework.Point> tempAreaList = new List<Microsoft.Xna.Framework.Point>();
                List<Microsoft.Xna.Framework.Point> tempElementList = new List<Microsoft.Xna.Framework.Point>();
                Element.Elements eCheck = testPiece.ElementEnumNum(i);
                // Player -1 makes AreaCheck skip the pending-removal list, because the scratch
                // field has no pending clears.
                ct = AreaCheck(testField, -1, testPiece.rLocs[0] + (i > 0 ? testPiece.rLocs[i] : 0), testPiece.cLocs[0] + (i > 0 ? testPiece.cLocs[i] : 0),
                                                    eCheck, false, ref tempAreaList, ref tempElementList);
                if (ct >= NUM_SQUARES_NEEDED_FOR_CLEAR)
                {
                    foreach (Microsoft.Xna.Framework.Point p in tempAreaList) list.Add(p);
                }
            }
            return list;
        }
        /// <summary>
        /// Finds the groups of nine or more touched by the landed piece, registers them with their
        /// effect cells, starts their animations, and returns the gold: group sizes plus each
        /// filled effect cell.
        /// </summary>
        private int CheckAndPerformAreaRemoval(int player)//is called when a player piece hits bottom to check if something can be cleared out
        {
            List<Microsoft.Xna.Framework.Point> AreaElementRemovalList = new List<Microsoft.Xna.Framework.Point>();
            int ct = 0;
            int totalCt = 0;
            for (int i = 0; i < 4; i++)
            {
                if (p[player].ElementEnumNum(i) != Element.Elements.None)
                {
                    List<Microsoft.Xna.Framework.Point> tempAreaList = new List<Microsoft.Xna.Framework.Point>();
                    List<Microsoft.Xna.Framework.Point> tempElementList = new List<Microsoft.Xna.Framework.Point>();
                    Element.Elements eCheck = p[player].ElementEnumNum(i);
                    // Cells claimed by an earlier orb's group are already in AreaRemovalList, so
                    // another orb of the same group counts 0 and is not registered twice.
                    ct = AreaCheck(Fields[player], player, p[player].rLocs[0] + (i > 0 ? p[player].rLocs[i] : 0), p[player].cLocs[0] + (i > 0 ? p[player].cLocs[i] : 0),
                                                        eCheck, false, ref tempAreaList, ref tempElementList);
                    if (ct >= NUM_SQUARES_NEEDED_FOR_CLEAR)
                    {
                        totalCt += ct;
                        // Keys run 0, 1, 2 in order, because each new key equals the current Count
                        // and the dictionary is only ever cleared as a whole.
                        this.ElementsClearListGroup[player].Add(this.ElementsClearListGroup[player].Count, new List<Microsoft.Xna.Framework.Point>[2]);
                        this.ElementsClearListGroup[player][this.ElementsClearListGroup[player].Count - 1][0] = new List<Microsoft.Xna.Framework.Point>();
                        foreach (Microsoft.Xna.Framework.Point p in tempAreaList)
                        {
                            this.AreaRemovalList[player].Add(p);
                            this.ElementsClearListGroup[player][this.ElementsClearListGroup[player].Count - 1][0].Add(new Microsoft.Xna.Framework.Point(p.X, p.Y));
                        }
                        // Each handler adds the cells its element's effect hits to
                        // tempElementList.
                        switch (eCheck)
                        {
                            case Element.Elements.Fire:
                                {
                                    AreaHandlerFire(player, ref tempAreaList, ref tempElementList);
                                    break;
                                }
                            case Element.Elements.Acid:
                                {
                                    AreaHandlerAcid(player, ref tempAreaList, ref tempElementList);
                                    break;
                                }
                            case Element.Elements.Water:
                                {
                                    AreaHandlerWater(player, ref tempAreaList, ref tempElementList);

                                    break;
                                }
                            case Element.Elements.Bomb:
                                {
                                    AreaHandlerBomb(player, ref tempAreaList, ref tempElementList);

                                    break;
                                }
                            case Element.Elements.Quake:
                                {
                                    AreaHandlerQuake(player, ref tempAreaList, ref tempElementList);
                                    break;
                                }
                        }
                        this.ElementsClearListGroup[player][this.ElementsClearListGroup[player].Count - 1][1] = new List<Microsoft.Xna.Framework.Point>();
                        foreach (Microsoft.Xna.Framework.Point p in tempElementList)
                        {
                            AreaElementRemovalList.Add(p);
                            this.ElementsClearListGroup[player][this.ElementsClearListGroup[player].Count - 1][1].Add(new Microsoft.Xna.Framework.Point(p.X, p.Y));
                        }

                        // The animation is keyed by the group index, which AreaLocs and NearbyLocs
                        // use to fetch the cells.
                        eAnimations.StartAnimating(player, eCheck, this.ElementsClearListGroup[player].Count - 1);
                    }
                }
                // Two or more groups from one landing earn feat 4 once in versus.
                if (ElementsClearListGroup[player].Count > 1 && !game.singlePlayer && game.FeatCounts[player][4] == 0)
                {
                    game.FeatCounts[player][4] = 1;
                    StartNewRisingText("New Feat", (int)((player - 0.5f) * 640) - 90, 50, Color.Green, 700);
                }
            }
            // A cell that is both in a group and in an effect list is dropped from every effect
            // list, so it is counted once.
            foreach (Microsoft.Xna.Framework.Point p in AreaRemovalList[player].Intersect(AreaElementRemovalList))
            {
                for (int i = 0; i < this.ElementsClearListGroup[player].Count; i++)
                {
                    if (this.ElementsClearListGroup[player][i][1].Contains(p)) this.ElementsClearListGroup[player][i][1].Remove(p);
                }
            }
            #region Count areas cleared and return the number
            // Effect cells add gold only when they are on the grid and filled. Acid's off-grid row
            // 19 and the empty cells Water adds do not count.
            for (int i = 0; i < this.ElementsClearListGroup[player].Count; i++)
            {
                foreach (Microsoft.Xna.Framework.Point p in this.ElementsClearListGroup[player][i][1])
                {
                    if (p.X >= 0 && p.X < NUM_ROWS)//if the spot is empty, we still want to know if there was a square here, so the first row gets counted.
                    {
                        if (!this.Fields[player][p.X][p.Y].IsEmpty)
                        {
                            totalCt++;
                        }
                    }
                }
            }
            return totalCt;
            #endregion
        }
        /// <summary>
        /// Adds the filled cell directly above each group cell, unless that cell is itself in the
        /// group.
        /// </summary>
        private void AreaHandlerFire(int player, ref List<Microsoft.Xna.Framework.Point> tempAreaList, ref List<Microsoft.Xna.Framework.Point> tempElementList)
        {
            //check above each square for other squares
            foreach (Microsoft.Xna.Framework.Point p in tempAreaList)
            {
                Microsoft.Xna.Framework.Point temp = new Microsoft.Xna.Framework.Point(p.X - 1, p.Y);
                if (!tempAreaList.Contains(temp) && p.X - 1 >= 0 && !this.Fields[player][p.X - 1][p.Y].IsEmpty)
                {
                    tempElementList.Add(temp);
                }

            }
            tempElementList.Except(AreaRemovalList[player]);
        }
        /// <summary>
        /// Adds, for each group cell with no group cell directly below it, the first filled cell
        /// further down the column, or row 19 if there is none.
        /// </summary>
        private void AreaHandlerAcid(int player, ref List<Microsoft.Xna.Framework.Point> tempAreaList, ref List<Microsoft.Xna.Framework.Point> tempElementList)
        {
            foreach (Microsoft.Xna.Framework.Point p in tempAreaList)
            {
                if (!tempAreaList.Contains(new Microsoft.Xna.Framework.Point(p.X + 1, p.Y)))
                {
                    tempElementList.Add(new Microsoft.Xna.Framework.Point(FindAcidTargetRow(player, p.X, p.Y), p.Y));
                }
            }
            tempElementList.Except(AreaRemovalList[player]);
        }
        /// <summary>
        /// Adds every empty cell below each group cell in its column, once each. These gaps earn
        /// nothing, but RemoveSquares drops the column into them.
        /// </summary>
        public void AreaHandlerWater(int player, ref List<Microsoft.Xna.Framework.Point> tempAreaList, ref List<Microsoft.Xna.Framework.Point> tempElementList)
        {
            //check all from last row to row of square for empty squares in the column, if empty, square needs to drop and be added to newAreaList
            foreach (Microsoft.Xna.Framework.Point p in tempAreaList)
            {
                for (int i = NumRows - 1; i > p.X; i--)
                {
                    Microsoft.Xna.Framework.Point temp = new Microsoft.Xna.Framework.Point(i, p.Y);
                    if (this.Fields[player][i][p.Y].IsEmpty && !tempElementList.Contains(temp))
                    {
                        tempElementList.Add(temp);
                    }

                }
            }
        }
        /// <summary>
        /// Scans up from the bottom row and returns the lowest empty cell below p in its column, or
        /// (-1, -1) if there is none.
        /// </summary>
        private Microsoft.Xna.Framework.Point RoomBelowPt(Microsoft.Xna.Framework.Point p, int player)
        {
            //returns the row and col of next empty square
            for (int i = NumRows - 1; i > p.X; i--)
            {
                if (this.Fields[player][i][p.Y].IsEmpty)//if this area is empty return that point
                {
                    return new Microsoft.Xna.Framework.Point(i, p.Y);
                }

            }
            return new Microsoft.Xna.Framework.Point(-1, -1);
        }
        /// <summary>
        /// Runs AreaCheck in bomb mode from every group cell. Filled neighbours, diagonal ones
        /// included, join the effect list, and any bomb reached keeps the blast spreading.
        /// </summary>
        private void AreaHandlerBomb(int player, ref List<Microsoft.Xna.Framework.Point> tempAreaList, ref List<Microsoft.Xna.Framework.Point> tempElementList)
        {
            #region Bomb Effect - Take care of landing on another bomb
            int totalBombsDetonated = 0;//bombs that triggered effect
            foreach (Microsoft.Xna.Framework.Point p in tempAreaList)
            {
                // The total includes the group cells themselves, which bomb mode also adds to the
                // effect list; the dedupe in the caller strips them again.
                totalBombsDetonated += AreaCheck(this.Fields[player], player, p.X, p.Y, Element.Elements.None, true, ref tempAreaList, ref tempElementList);
            }
            if (totalBombsDetonated > 0) tempElementList.Except(AreaRemovalList[player]);
            #endregion
        }
        /// <summary>
        /// Adds, for each column, the lowest filled cell that is not part of the group.
        /// </summary>
        private void AreaHandlerQuake(int player, ref List<Microsoft.Xna.Framework.Point> tempAreaList, ref List<Microsoft.Xna.Framework.Point> tempElementList)
        {
            #region Quake Effect
            //cycle through all the spots in the field, and see if the lowest square in the column is part of the list.  If not add to the list
            for (int c = 0; c < NUM_COLS; c++)
            {
                // Rows are scanned from the bottom up.
                for (int r = NUM_ROWS - 1; r >= 0; r--)
                {
                    Microsoft.Xna.Framework.Point temp = new Microsoft.Xna.Framework.Point(r, c);
                    if (!this.Fields[player][r][c].IsEmpty && !tempAreaList.Contains(temp))
                    {
                        tempElementList.Add(temp);
                        // Setting r to -1 ends the column's scan after the first match.
                        r = -1;
                    }
                }
            }
            #endregion
        }
        /// <summary>
        /// Recursive flood fill returning the size of the region from (r, c). In normal mode
        /// (oneAwayOK false) it follows orthogonal cells of eCheck and records them in
        /// tempAreaRemovalList. In bomb mode it records every filled cell reached in
        /// tempElementalSquareRemovalList; only bombs keep spreading, and they spread diagonally as
        /// well. Death never groups, and a player of -1 skips the pending-removal check.
        /// </summary>
        private int AreaCheck(Square[][] field, int player/* if -1 don't do area removal check (tempAreaList)*/, int r, int c, Element.Elements eCheck, bool oneAwayOK, ref List<Microsoft.Xna.Framework.Point> tempAreaRemovalList, ref List<Microsoft.Xna.Framework.Point> tempElementalSquareRemovalList)
        {
            // Edge, Death and empty checks come first, so every call below works on a filled cell
            // inside the grid.
            if (r < 0 || c < 0 || r >= NUM_ROWS || c >= NUM_COLS) return 0;//if off grid return
            if (eCheck == Element.Elements.Death) return 0;//if death, don't group
            if (field[r][c].IsEmpty) return 0;//if empty, return
            // In normal mode None matches nothing. Bomb mode passes None and accepts any element.
            if (eCheck == Element.Elements.None && !oneAwayOK) return 0;
            if (!oneAwayOK && eCheck != field[r][c].Element) return 0;//if not same element for a normal column check return
            Microsoft.Xna.Framework.Point thisPoint = new Microsoft.Xna.Framework.Point(r, c);
            // A cell already claimed, by an earlier group or by this fill, stops a normal fill,
            // which also keeps the recursion from looping. Bomb mode carries on through such cells
            // so that the blast can pass them.
            if (player >= 0 && this.AreaRemovalList[player].Contains(thisPoint) || tempAreaRemovalList.Contains(thisPoint))
            {
                if (!oneAwayOK) return 0;//block recursion loop
            }
            // A cell already hit by this blast is counted only once.
            if (tempElementalSquareRemovalList.Contains(thisPoint)) return 0;
            int count = 1;
            bool newOneAwayOK = false;
            if (!oneAwayOK)
            {
                // Normal mode marks the cell before recursing, so its neighbours cannot come back
                // to it. For example, an L of 9 Fire cells returns 9.
                tempAreaRemovalList.Add(thisPoint);
            }
            else
            {
                if (tempElementalSquareRemovalList.Contains(thisPoint) && field[r][c].Element == eCheck)
                {
                    tempAreaRemovalList.Add(thisPoint);
                    return count;
                }
                // Bomb mode records every filled cell it reaches as hit.
                tempElementalSquareRemovalList.Add(thisPoint);
                // Only a bomb passes the blast on. A non-bomb cell recurses with normal mode and
                // None, which returns 0 at once.
                newOneAwayOK = field[r][c].Element == Element.Elements.Bomb;
                count += AreaCheck(field, player, r - 1, c - 1, eCheck, newOneAwayOK, ref tempAreaRemovalList, ref tempElementalSquareRemovalList);
                count += AreaCheck(field, player, r - 1, c + 1, eCheck, newOneAwayOK, ref tempAreaRemovalList, ref tempElementalSquareRemovalList);
                count += AreaCheck(field, player, r + 1, c - 1, eCheck, newOneAwayOK, ref tempAreaRemovalList, ref tempElementalSquareRemovalList);
                count += AreaCheck(field, player, r + 1, c + 1, eCheck, newOneAwayOK, ref tempAreaRemovalList, ref tempElementalSquareRemovalList);
            }
            // The four orthogonal neighbours are tried in both modes; bomb mode has already tried
            // the four diagonals above.
            count += AreaCheck(field, player, r - 1, c, eCheck, newOneAwayOK, ref tempAreaRemovalList, ref tempElementalSquareRemovalList);
            count += AreaCheck(field, player, r + 1, c, eCheck, newOneAwayOK, ref tempAreaRemovalList, ref tempElementalSquareRemovalList);
            count += AreaCheck(field, player, r, c - 1, eCheck, newOneAwayOK, ref tempAreaRemovalList, ref tempElementalSquareRemovalList);
            count += AreaCheck(field, player, r, c + 1, eCheck, newOneAwayOK, ref tempAreaRemovalList, ref tempElementalSquareRemovalList);
            return count;
        }
        /// <summary>
        /// Hides every red overlay; player 2's are hidden only in multiplayer.
        /// </summary>
        internal void UpdateRedout()
        {
            for (int i = 0; i < 6; i++)
            {
                this.elementRedout[i].Visible = false;
                if (!game.singlePlayer) this.elementRedout[i + 6].Visible = false;
            }
        }
        /// <summary>
        /// While a player holds Buy, shows a red overlay on each element they cannot afford. When
        /// Buy is released, all six of that player's overlays are hidden.
        /// </summary>
        internal void UpdateGoldBag()
        {
            //index of player
            foreach (int i in XBCInput.PlayersList())
            {
                int n = XBCInput.PlayerNumber(i);
                if (XBCInput.IsActionPressed(i, "Buy"))
                {
                    //index in gold cost array
                    for (int j = 0; j < 5; j++)
                    {
                        // Slot j shows element j + 1, so its price is at index j + 1.
                        if (data.Gold[n] < ElementalPieceCost[n][j + 1])
                        {
                            elementRedout[n * 6 + j].Visible = true;
                        }
                        else
                        {
                            elementRedout[n * 6 + j].Visible = false;
                        }
                    }

                    if (!game.singlePlayer)
                    {
                        // The Death overlay uses the same doubled price as buying does: 2 to the
                        // power of the Deaths already queued for the opponent, or the computer's
                        // count in single player.
                        int numOfBoughtPiecesByOpponent = (PieceQueue[1 - n][0].ElementEnumNum(0) == Element.Elements.Death ? 1 : 0)
                            + ((PieceQueue[1 - n][1].IsInQueueAndActive && PieceQueue[1 - n][1].ElementEnumNum(0) == Element.Elements.Death) ? 1 : 0)
                            + ((PieceQueue[1 - n][2].IsInQueueAndActive && PieceQueue[1 - n][2].ElementEnumNum(0) == Element.Elements.Death) ? 1 : 0);
                        if (data.Gold[n] < ElementalPieceCost[n][(int)Element.Elements.Death] * (int)Math.Pow(2, numOfBoughtPiecesByOpponent))
                        {
                            elementRedout[n * 6 + 5].Visible = true;
                        }
                        else
                        {
                            elementRedout[n * 6 + 5].Visible = false;
                        }
                    }
                    else if (data.Gold[n] < ElementalPieceCost[n][(int)Element.Elements.Death] * (int)Math.Pow(2, computerAI.NumBoughtLast7))
                    {
                        elementRedout[n * 6 + 5].Visible = true;
                    }
                    else
                    {
                        elementRedout[n * 6 + 5].Visible = false;
                    }
                }
                else
                {
                    for (int j = 0; j < 6; j++)
                    {
                        elementRedout[n * 6 + j].Visible = false;
                    }
                }
            }
        }
        /// <summary>
        /// Scans rows from the top and returns the first row that has an empty cell; a completely
        /// full field also returns 0.
        /// </summary>
        internal int FindRowOfHighestSquare(int player)
        {
            for (int i = 0; i < NUM_ROWS; i++)
            {
                for (int j = 0; j < NUM_COLS; j++)
                {
                    if (Fields[player][i][j].IsEmpty)//returns the first empty row, which is the highest square
                    {
                        return i;
                    }
                }
            }
            //if it was empty return 0
            return 0;
        }
        /// <summary>
        /// Returns the row above (r, c) when it is filled with something other than Fire, otherwise
        /// -3.
        /// </summary>
        internal int FindFireTargetRow(int player, int r, int c)
        {
            if (r > 0 && !Fields[player][r - 1][c].IsEmpty && Fields[player][r - 1][c].Element != Element.Elements.Fire)
            {
                return r - 1;
            }
            else return -3;
        }
        /// <summary>
        /// Returns the first filled row below r in column c.
        /// </summary>
        internal int FindAcidTargetRow(int player, int r, int c)
        {
            for (int i = r + 1; i < NUM_ROWS; i++)
            {
                if (!Fields[player][i][c].IsEmpty)
                {
                    return i;
                }
            }
            // Row 19 is past the last row (17). The gold count skips it, and
            // RemovePointsFromColumn reacts to it by dropping the whole column onto the floor.
            return 19;
        }
        /// <summary>
        /// Sets the rumble only when a controller index is given.
        /// </summary>
        public void XBoxMotors(PlayerIndex? player, float leftSpeed, float rightSpeed)
        {
            if (player != null)
            {
                XBCInput.SetMotors((PlayerIndex)player, leftSpeed, rightSpeed);
            }
        }
        /// <summary>
        /// Called when a player's clear animation ends. It removes the cleared cells, drops the
        /// columns, and either registers the next link of a chain or lets the next piece fall.
        /// </summary>
        internal void InformAnimationDone(int player)//informs that animation is finished and checks if anything else should be cleared
        {
            // The columns that lost cells are the only ones rechecked for new groups.
            List<int> columns = RemoveSquares(player);
            eAnimations.CollectResources(player);
            this.ElementsClearListGroup[player].Clear();
            this.AreaRemovalList[player].Clear();
            // Groups cannot be fully cleared until the previous groups and their pending lists are
            // gone, so the search for new groups runs last.
            int goldFound = CheckForNewArea(player, columns);
            if (goldFound > 0)//more squares to clear
            {
                // A chain delays the fall timer by 2 seconds and pays out the new groups.
                this.data.StartOfPieceFall[player] = this.data.StartOfPieceFall[player].AddSeconds(2);
                UpdateScores(player, goldFound);
            }
            else
            {
                StartNewPieceFalling(player);
                if (game.singlePlayer && game.tutorialMode && !tutorialEventOccured[3])
                {
                    tutorialEvent = 3;
                    tutorialEventOccured[3] = true;
                }
            }
        }
        /// <summary>
        /// Searches the shifted columns for new groups of nine or more, registers each with its
        /// effect cells and animation, and returns their sizes plus 5 per chain link.
        /// </summary>
        private int CheckForNewArea(int player, List<int> columnsRecentlyShifted)
        {
            List<Microsoft.Xna.Framework.Point> prevLevelAreaSquareRemovalList = new List<Microsoft.Xna.Framework.Point>();
            int ct = 0, totalCt = 0;
            List<Microsoft.Xna.Framework.Point> examinedListPoints = new List<Microsoft.Xna.Framework.Point>();
            foreach (int c in columnsRecentlyShifted)
            {
                for (int i = 0; i < NUM_ROWS; i++)
                {

                    if (!this.Fields[player][i][c].IsEmpty)
                    {
                        List<Microsoft.Xna.Framework.Point> tempAreaList = new List<Microsoft.Xna.Framework.Point>();
                        List<Microsoft.Xna.Framework.Point> tempElementList = new List<Microsoft.Xna.Framework.Point>();
                        Microsoft.Xna.Framework.Point temp = new Microsoft.Xna.Framework.Point(i, c);
                        // A cell already examined counts as no group.
                        ct = 0;
                        if (!examinedListPoints.Contains(temp))
                        {
                            Element.Elements eCheck = this.Fields[player][i][c].Element;
                            ct = AreaCheck(this.Fields[player], player, i, c, eCheck, false, ref tempAreaList, ref tempElementList);
                            // The claimed cells and the effect cells so far are recorded as
                            // examined. Cells of groups too small to clear are not recorded, so
                            // they may be filled again from another cell.
                            foreach (Microsoft.Xna.Framework.Point p in AreaRemovalList[player])
                            {
                                examinedListPoints.Add(p);
                            }
                            foreach (Microsoft.Xna.Framework.Point p in prevLevelAreaSquareRemovalList)
                            {
                                examinedListPoints.Add(p);
                            }
                        }
                        if (ct >= NUM_SQUARES_NEEDED_FOR_CLEAR)
                        {
                            // Each new group adds a link to the chain; the second link earns feat
                            // 3 in versus.
                            chaining[player]++;
                            if (chaining[player] == 2 && !game.singlePlayer)
                            {
                                game.FeatCounts[player][3]++;
                                StartNewRisingText("New Feat", (int)((player - 0.5f) * 640) - 90, 50, Color.Green, 700);
                            }
                            totalCt += ct;
                            this.ElementsClearListGroup[player].Add(this.ElementsClearListGroup[player].Count, new List<Microsoft.Xna.Framework.Point>[2]);
                            #region handle additional effects in chain reaction triggered by a 9+ group
                            // Each distinct element found in the group runs its effect handler and
                            // starts its animation.
                            List<Element.Elements> inGroupElements = new List<Element.Elements>();
                            this.ElementsClearListGroup[player][this.ElementsClearListGroup[player].Count - 1][0] = new List<Microsoft.Xna.Framework.Point>();
                            foreach (Microsoft.Xna.Framework.Point p in tempAreaList)
                            {
                                AreaRemovalList[player].Add(p);
                                this.ElementsClearListGroup[player][this.ElementsClearListGroup[player].Count - 1][0].Add(new Microsoft.Xna.Framework.Point(p.X, p.Y));
                                if (!inGroupElements.Contains(this.Fields[player][p.X][p.Y].Element)) inGroupElements.Add(this.Fields[player][p.X][p.Y].Element);
                            }
                            foreach (Element.Elements ee in inGroupElements)
                            {
                                switch (ee)
                                {
                                    case Element.Elements.Fire:
                                        {
                                            AreaHandlerFire(player, ref tempAreaList, ref tempElementList);
                                            break;
                                        }
                                    case Element.Elements.Acid:
                                        {
                                            AreaHandlerAcid(player, ref tempAreaList, ref tempElementList);
                                            break;
                                        }
                                    case Element.Elements.Water:
                                        {
                                            AreaHandlerWater(player, ref tempAreaList, ref tempElementList);

                                            break;
                                        }
                                    case Element.Elements.Bomb:
                                        {
                                            AreaHandlerBomb(player, ref tempAreaList, ref tempElementList);

                                            break;
                                        }
                                    case Element.Elements.Quake:
                                        {
                                            AreaHandlerQuake(player, ref tempAreaList, ref tempElementList);
                                            break;
                                        }
                                }
                            }
                            this.ElementsClearListGroup[player][this.ElementsClearListGroup[player].Count - 1][1] = new List<Microsoft.Xna.Framework.Point>();
                            foreach (Microsoft.Xna.Framework.Point p in tempElementList)
                            {
                                prevLevelAreaSquareRemovalList.Add(p);
                                this.ElementsClearListGroup[player][this.ElementsClearListGroup[player].Count - 1][1].Add(new Microsoft.Xna.Framework.Point(p.X, p.Y));
                            }
                            foreach (Element.Elements ee in inGroupElements)
                            {
                                eAnimations.StartAnimating(player, ee, this.ElementsClearListGroup[player].Count - 1);
                            }
                            #endregion
                        }
                        tempAreaList.Clear();
                        tempElementList.Clear();
                    }
                }
            }
            // Cells that are both in a group and in an effect list are dropped from the effect
            // lists, as in CheckAndPerformAreaRemoval.
            foreach (Microsoft.Xna.Framework.Point p in AreaRemovalList[player].Intersect(prevLevelAreaSquareRemovalList))
            {
                for (int i = 0; i < this.ElementsClearListGroup[player].Count; i++)
                {
                    if (this.ElementsClearListGroup[player][i][1].Contains(p)) this.ElementsClearListGroup[player][i][1].Remove(p);
                }
            }
            // The pending list is emptied, so the groups registered here are tracked only through
            // ElementsClearListGroup until their animation ends.
            AreaRemovalList[player].Clear();
            // For example, two new groups of 9 and 10 found with the chain count at 0 raise it to
            // 2, so the return is 19 + 10 = 29.
            return totalCt + (totalCt > 0 ? 5 * chaining[player] : 0);


        }
        /// <summary>
        /// Removes every group cell and effect cell by dropping the cells above into them, and
        /// returns the columns touched, in order of first appearance.
        /// </summary>
        public List<int> RemoveSquares(int player)
        {
            List<Microsoft.Xna.Framework.Point> clearedLocs = new List<Microsoft.Xna.Framework.Point>();
            foreach (var kvp in ElementsClearListGroup[player])//retrieve the railings to expand around areas
            {
                clearedLocs.AddRange(this.ElementsClearListGroup[player][kvp.Key][0]);
                clearedLocs.AddRange(this.ElementsClearListGroup[player][kvp.Key][1]);
            }
            List<int> columnsCheck = new List<int>();
            // With nothing to clear, an empty column list is returned and the field is left alone.
            if (clearedLocs.Count == 0) return columnsCheck;
            List<Microsoft.Xna.Framework.Point> clearedLocs1 = clearedLocs.Distinct().ToList();
            // Sorting by row and then column processes cells from the top down. A drop changes
            // only rows at or above its cell, so cells further down the list keep valid
            // coordinates.
            clearedLocs1.Sort(PointSort);

            List<Microsoft.Xna.Framework.Point> pointsRemovedByColumn = new List<Microsoft.Xna.Framework.Point>();
            // Each time a new column appears, the cells gathered so far are processed as a batch.
            // Cells of columns seen earlier join whichever batch is open, and each drop uses the
            // cell's own column.
            foreach (Microsoft.Xna.Framework.Point p in clearedLocs1)
            {
                if (!columnsCheck.Contains(p.Y)) { columnsCheck.Add(p.Y); RemovePointsFromColumn(player, pointsRemovedByColumn); }
                pointsRemovedByColumn.Add(p);
            }
            // The last batch is processed after the loop.
            RemovePointsFromColumn(player, pointsRemovedByColumn);

            return columnsCheck;
        }
        /// <summary>
        /// Removes a batch of cells. It first closes empty gaps above the batch's first cell in
        /// that cell's column, then drops each in-grid cell's column into it, and settles columns
        /// marked with the off-grid Acid row.
        /// </summary>
        private void RemovePointsFromColumn(int player, List<Microsoft.Xna.Framework.Point> pointsRemovedByColumn)
        {
            if (pointsRemovedByColumn.Count == 0) return;
            // Any empty cell between row 1 and the first cell's row is filled by dropping the
            // cells above it.
            for (int j = 1; j < pointsRemovedByColumn[0].X; j++)
            {
                if (this.Fields[player][j][pointsRemovedByColumn[0].Y].IsEmpty)
                {
                    DropColumnOneSpace(player, j, pointsRemovedByColumn[0].Y);
                }

            }
            foreach (Microsoft.Xna.Framework.Point pt in pointsRemovedByColumn)
            {
                if (pt.X < NUM_ROWS && pt.X >= 0)
                {
                    int i = 0;
                    // The first drop overwrites the cleared cell. Drops repeat while the cell
                    // stays empty, at most row - 1 times; for example, at row 5 at most four
                    // drops. A cell in row 0 or 1 gets a single drop.
                    do
                    {
                        DropColumnOneSpace(player, pt.X, pt.Y);
                        if (this.Fields[player][pt.X][pt.Y].IsEmpty)
                        {
                            i++;
                        }
                    } while (i + 1 < pt.X && this.Fields[player][pt.X][pt.Y].IsEmpty);
                }
                // Only the off-grid marker from Acid (row 19) passes this test. The column then
                // drops from the bottom, up to 16 times, until its bottom cell is filled.
                if (pt.X > NUM_ROWS && this.Fields[player][NumRows - 1][pt.Y].IsEmpty)
                {//if we already know the bottom square is empty
                    for (int k = 1; k + 1 < NUM_ROWS && this.Fields[player][NumRows - 1][pt.Y].IsEmpty; k++)
                    {
                        DropColumnOneSpace(player, NumRows - 1, pt.Y);
                    }
                }
            }
            pointsRemovedByColumn.Clear();
        }
        /// <summary>
        /// Orders points by row (X) and then by column (Y).
        /// </summary>
        private static int PointSort(Microsoft.Xna.Framework.Point a, Microsoft.Xna.Framework.Point b)
        {//for clearedLocs sort
            if (a.X > b.X) return 1;
            if (a.X < b.X) return -1;
            if (a.Y > b.Y) return 1;
            if (a.Y < b.Y) return -1;
            return 0;
        }
        /// <summary>
        /// Moves every cell from row r upward down by one, then empties row 0.
        /// </summary>
        private void DropColumnOneSpace(int player, int r, int c)
        {
            for (int j = r; j > 0; j--)
            {
                this.Fields[player][j][c].IsEmpty = this.Fields[player][j - 1][c].IsEmpty;
                // The element and texture are copied only when the cell becomes filled with a
                // different element, so a cell that keeps its element keeps its texture variant.
                if (!this.Fields[player][j][c].IsEmpty && this.Fields[player][j][c].Element != this.Fields[player][j - 1][c].Element)
                {
                    this.Fields[player][j][c].SetNewTexture(this.Fields[player][j - 1][c].Element.ToString(), rand.Next(2));
                    this.Fields[player][j][c].Element = this.Fields[player][j - 1][c].Element;
                }
            }
            this.Fields[player][0][c].IsEmpty = true;
        }
        /// <summary>
        /// Visits each column once and shifts its cells at and above row r down by one into the
        /// first gap.
        /// </summary>
        internal void CompressColsBelowRow(int player, int r)
        {
            bool[] AlreadyShifted = new bool[NumCols];
            for (int c = 0; c < NumCols; c++)
            {
                if (!AlreadyShifted[c])
                {
                    AlreadyShifted[c] = ShiftingSquaresDownNTimes(player, r, c);
                }
            }
        }
        /// <summary>
        /// When row r is empty, the column above it drops one row into it. When row r is filled,
        /// the first gap below r is found and everything above that gap drops one row. Returns true
        /// when r is off the grid or the column has no gap below r.
        /// </summary>
        private bool ShiftingSquaresDownNTimes(int player, int r, int c)
        {
            bool Continuous = false;
            if (r + 1 > NumRows) return true;
            for (int j = r; j > 0; j--)//r is the number of empty rows above this one
            {
                if (!Continuous && !this.Fields[player][j][c].IsEmpty)
                {
                    int emptyRow = r + 1;
                    // Scans down from r + 1 for the first empty row.
                    for (; emptyRow < NumRows && !this.Fields[player][emptyRow][c].IsEmpty; emptyRow++) ;
                    if (emptyRow > NUM_ROWS - 1)
                    {
                        return true;
                    }
                    // The shift restarts at the gap; the loop then walks back up through row r.
                    j = emptyRow;
                }
                Continuous = true;
                if (this.Fields[player][j][c].IsEmpty)
                {
                    // Each step pulls the cell above down one row.
                    this.Fields[player][j][c].IsEmpty = this.Fields[player][j - 1][c].IsEmpty;
                    Microsoft.Xna.Framework.Point temp = new Microsoft.Xna.Framework.Point(j - 1, c);
                    List<Microsoft.Xna.Framework.Point> containingList = null;
                    // A moved cell's entry in any pending clear list moves with it, so the lists
                    // keep pointing at the right squares.
                    foreach (var kvp in ElementsClearListGroup[player])
                    {
                        foreach (List<Microsoft.Xna.Framework.Point> lp in kvp.Value)
                        {
                            if (lp.Contains(temp)) containingList = lp;
                        }
                    }
                    if (containingList != null)
                    {
                        containingList.Remove(temp);
                        containingList.Add(new Microsoft.Xna.Framework.Point(j, c));

                    }
                    if (!this.Fields[player][j][c].IsEmpty)
                    {
                        this.Fields[player][j][c].Element = this.Fields[player][j - 1][c].Element;
                        this.Fields[player][j][c].SetNewTexture(this.Fields[player][j][c].Element.ToString(), rand.Next(2));
                        // The source cell is emptied so that the next step up can pull into it.
                        this.Fields[player][j - 1][c].IsEmpty = true;//clear lower level
                    }

                }
            }
            return false;
        }
        /// <summary>
        /// Stops the rumble, restores square positions, and moves to the fireworks or straight to
        /// game over.
        /// </summary>
        private void EndGame()
        {
            XBoxMotors(XBCInput.Player1, 0, 0);
            XBoxMotors(XBCInput.Player2, 0, 0);
            ResetFieldPositionsAfterQuake();
            for (int i = 0; i < XBCInput.PlayersList().Count; i++)
            {
                // Each falling piece's anchor row is set back to 0.
                p[i].rLoc0 = 0;
            }
            // Fireworks follow a versus game, or a win by player 1 in single-player mode 0; every
            // other ending goes straight to game over.
            if (!game.singlePlayer || (game.singlePlayerMode == 0 && game.FeatCounts[0][29] > 0)) stage = Stage.Fireworks;
            else stage = Stage.GameOver;
        }
        /// <summary>
        /// Moves queue slot 0 into the falling piece and refills the queue. A drop while the queue
        /// is unlocked is a regular drop, which ends greed and the Death streak.
        /// </summary>
        internal void StartNewPieceFalling(int player)
        {
            // A locked queue keeps the greed counter, the raised prices and the Death streak.
            if (!this.elementLock[player])
            {
                numPiecesBoughtSinceRegularDrop[player] = 0;
                ElementalPieceCost[player] = InitialElementalPieceCost;
                numConsecutiveDeathDrop[player] = 0;
            }
            randomPieceInQueue[player] = false;
            p[player].Reset(PieceQueue[player][0].Shape, PieceQueue[player][0].ElementEnums);
            // Marking a column change makes DoUpdateRunning recompute the glow for the new piece.
            p[player].ChangedColumn = true;

            #region Releasing Sound Effects
            // Every finished cue is released per new piece.
            if (EffectsCues.Count > 0)
            {
                // The loop walks a copy of the list, so finished cues can be removed and disposed
                // during it.
                foreach (Microsoft.Xna.Framework.Audio.Cue cue in EffectsCues.ToArray())
                {
                    if (!cue.IsPlaying)
                    {
                        EffectsCues.Remove(cue);
                        cue.Dispose();
                    }
                }
            }
            #endregion

            // A Death drop credits the opponent's Death counter (index 0), shown as a feat at 50
            // in versus. It also plays its sound and extends this player's Death streak, which
            // UpdateScores adds to points.
            if (p[player].ElementEnums[0] == Element.Elements.Death)
            {
                if (!game.singlePlayer)
                {
                    game.FeatCounts[1 - player][0]++;
                    if (game.FeatCounts[1 - player][0] == 50)
                    {
                        StartNewRisingText("New Feat", (int)((1 - player - 0.5f) * 640) - 90, 50, Color.Green, 700);
                    }
                }
                Microsoft.Xna.Framework.Audio.Cue deathCue = game.ESBank.GetCue("demented-Wiretrip-7786");
                EffectsCues.Add(deathCue);
                deathCue.Play();
                numConsecutiveDeathDrop[player]++;
            }
            // With the hold locked and the hold slot now empty, slot 0 is refilled from the hold
            // piece.
            if (holdingLock[player] && !holdingPiece[player])
            {
                PieceQueue[player][0].Reset(holdp[player].Shape, holdp[player].ElementEnums);
            }
            else if (PieceQueue[player][1].IsInQueueAndActive)
            {
                // Otherwise slots 1 and 2 move forward one place, and slot 2 is deactivated.
                PieceQueue[player][0].Reset(PieceQueue[player][1].Shape, PieceQueue[player][1].ElementEnums);
                PieceQueue[player][1].IsInQueueAndActive = PieceQueue[player][2].IsInQueueAndActive;
                if (PieceQueue[player][1].IsInQueueAndActive)
                {
                    PieceQueue[player][1].Reset(PieceQueue[player][2].Shape, PieceQueue[player][2].ElementEnums);
                    PieceQueue[player][2].IsInQueueAndActive = false;
                }
            }
            else
            {
                // An empty queue ends the lock and gets a random piece.
                elementLock[player] = false;
                randomPieceInQueue[player] = true;
                #region make an element piece
                Element.Elements[] elements = new Element.Elements[4];
                for (int j = 0; j < 4; j++)
                {
                    elements[j] = Piece.RandElement(rand.Next(0, 50));
                }
                // One orb is copied over another at random, which makes pairs in a random piece
                // more likely; when both rolls pick the same orb, nothing changes.
                elements[rand.Next(0, 4)] = elements[rand.Next(0, 4)];
                PieceQueue[player][0].Reset((Piece.Shapes)rand.Next(0, 7), elements);
                #endregion
            }
            holdingLock[player] = false;
            // The fall timer is stamped now, or 2 seconds later while a clear animation is still
            // running.
            data.StartOfPieceFall[player] = DateTime.Now;
            if (eAnimations.InProgress(player)) this.data.StartOfPieceFall[player] = this.data.StartOfPieceFall[player].AddSeconds(2);
            // A new piece starts a new chain count.
            chaining[player] = 0;
        }
        /// <summary>
        /// Cells outside the grid count as not empty, so the walls and floor behave as occupied.
        /// </summary>
        public bool IsSquareEmpty(int player, int r, int c)
        {
            if (r >= NumRows || c >= NumCols || r < 0 || c < 0) return false;
            if (Fields[player][r][c].IsEmpty) return true;
            else return false;
        }
        /// <summary>
        /// Returns the price from the player's current greed-scaled table.
        /// </summary>
        internal int CostForElement(int player, Element.Elements e)
        {
            return ElementalPieceCost[player][(int)e];
        }
        /// <summary>
        /// Swaps queue slot 0 with the hold slot once per falling piece. On the first hold, slot 0
        /// moves into the hold and a random piece replaces it.
        /// </summary>
        internal void HoldPiece(int player, Piece piece)
        {
            if (holdingLock[player]) return;
            if (holdingPiece[player])
            {
                // With a piece already held, slot 0 and the hold slot swap shapes and elements.
                Piece.Shapes shapetemp = PieceQueue[player][0].Shape;
                Element.Elements[] elementtemp = PieceQueue[player][0].ElementEnums;
                PieceQueue[player][0].Reset(holdp[player].Shape, holdp[player].ElementEnums);
                holdp[player].Reset(shapetemp, elementtemp);
            }
            else
            {
                holdp[player].Reset(PieceQueue[player][0].Shape, PieceQueue[player][0].ElementEnums);
                Element.Elements[] ee = new Element.Elements[4];
                for (int i = 0; i < 4; i++)
                {
                    ee[i] = Piece.RandElement(rand.Next(0, 50));
                }
                PieceQueue[player][0].Reset((Piece.Shapes)rand.Next(0, 7), ee);
            }
            // Locking stops a second hold until StartNewPieceFalling clears the lock.
            holdingLock[player] = true;
            holdingPiece[player] = !holdingPiece[player];
        }
        /// <summary>
        /// Drives the pause state in gamePausedInfo. A value from 0 to 3 is paused by that
        /// controller, 4 is paused, 5 is counting down and 6 is running. Every value below 6
        /// freezes the falling pieces.
        /// </summary>
        internal void PauseGame(int controllerNum, bool dc)
        {
            #region Manage game flow by configuring gamePausedInfo
            // With dc, the controller number is stored directly. Without dc, 6 goes to 4, 5 goes
            // to 6, and anything else goes to 5. For example, a resume from controller 1's pause
            // goes 1 to 5 (countdown), and the end of the countdown goes 5 to 6.
            this.gamePausedInfo = dc ? controllerNum : gamePausedInfo == 6 ? 4 : (gamePausedInfo == 5 ? 6 : 5);
            p[0].Paused = gamePausedInfo < 6;
            if (p[1] != null) p[1].Paused = gamePausedInfo < 6;
            #endregion
            #region Manage Game Flow for starting, stopping, and handling audio during a game
            // Pausing stops the rumble and replaces every rising text with "Game Paused".
            if (gamePausedInfo < 5)//if it is being paused
            {
                foreach (int i in XBCInput.PlayersList())
                {
                    XBoxMotors((PlayerIndex)i, 0, 0);
                }
                this.RisingTexts.Clear();
                RisingText r = new RisingText();
                r.Initialize(game, game.GothicFont);
                // A time of -1 is passed for the "Game Paused" text.
                r.StartRisingText("Game Paused", (int)(graphics.Viewport.TitleSafeArea.Center.X - game.GothicFont.MeasureString("Game Paused").X), graphics.Viewport.TitleSafeArea.Center.Y, (int)(graphics.Viewport.TitleSafeArea.Center.X - game.GothicFont.MeasureString("Game Paused").X), graphics.Viewport.TitleSafeArea.Center.Y, 2.0f, 2.0f, Color.White, -1);
                this.RisingTexts.Add(r);
            }
            else if (gamePausedInfo == 5)
            {
                // The countdown starts with "Starting in 3"; UpdateTextsLists chains the rest.
                this.RisingTexts.Clear(); StartNewRisingText("Starting in 3", -30, 0, Color.White, 1000);
            }
            #endregion
        }
        /// <summary>
        /// Records a single-player win for player 1, starts the fireworks and ends the game.
        /// </summary>
        internal void SoloWin()
        {
            game.FeatCounts[0][29]++;
            eAnimations.StartFireworks(0);
            EndGame();
        }
        #endregion
        #region Methods - Utilities
        /// <summary>
        /// Disposes and releases every per-game object. Afterwards, Draw shows only black and
        /// Update skips its checks until the Initialize stage rebuilds everything.
        /// </summary>
        internal void CollectResources()
        {
            squareDraw.Dispose();
            eAnimations.Dispose();
            for (int i = 0; i < NUM_ROWS; i++)
            {
                for (int j = 0; j < NUM_COLS; j++)
                {
                    testField[i][j].Dispose();
                }
            }
            testField = null;
            // Player 2's squares, buy sprites and pieces exist only in multiplayer.
            for (int n = 0; n < (game.singlePlayer ? 1 : 2); n++)
            {
                for (int row = 0; row < NUM_ROWS; row++)
                {
                    for (int col = 0; col < NUM_COLS; col++)
                    {
                        Fields[n][row][col].Dispose();
                    }
                }
                for (int i = 0; i < 6; i++)
                {
                    borderelements[n * 6 + i].Dispose();
                    elementBuy[n * 6 + i].Dispose();
                    elementRedout[n * 6 + i].Dispose();
                }
                p[n].Dispose();
                holdp[n].Dispose();
                PieceQueue[n][0].Dispose();
                PieceQueue[n][1].Dispose();
                PieceQueue[n][2].Dispose();
            }
            Fields = null;
            this.AreaRemovalList = null;
            this.ElementsClearListGroup = null;
            this.GlowList = null;
            background.Dispose();
            borderfield1.Dispose();
            for (int i = 0; i < 4; i++)
            {
                borderqueues1[i].Dispose();
            }
            borderqueues1 = null;
            goldBag[0].Dispose();
            deathIcon[0].Dispose();
            if (!game.singlePlayer)
            {
                for (int i = 0; i < 4; i++)
                {
                    borderqueues2[i].Dispose();
                }
                borderqueues2 = null;
                goldBag[1].Dispose();
                deathIcon[1].Dispose();
            }
            goldBag = null;
            deathIcon = null;
            ElementalPieceCost = null;
            p = null;
            holdp = null;
            PieceQueue = null;
            // Clearing the flag keeps Update and Draw away from the released objects.
            initialized = false;
        }
        #endregion
    }
}

using System;
using System.Diagnostics;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using DorteNia.Utilities;

namespace DorteNia.GameObjects.States
{
    /// <summary>
    /// The overlay cases of Draw call states[GameState.Gameplay].Draw() beneath their panels, and
    /// DrawGameOverScreen reads score, gold, level and time straight from that state's data.
    /// Gameplay therefore has to stay intact while the pause, volume, controls or game-over screens
    /// are showing.
    /// </summary>
    public class Menu : IGameState
    {
        /// <summary>
        /// Only the Title case of Draw checks this flag. Every other screen draws whatever objects
        /// currently exist.
        /// </summary>
        private bool initialized = false;

        /// <summary>
        /// One generator serves the title's bomb smoke, both when it reappears and where it
        /// appears, and the neon border's alpha flicker.
        /// </summary>
        private Random rand = new Random();

        //BACK HANDLER VARIABLES
        private bool shownAlready = false;
        /// <summary>
        /// While this is true, GetStorageDevice polls the confirmation prompt instead of asking for
        /// a device. Seat changes and ResetProfiles set it back to false, so a new occupant is
        /// asked for a device first.
        /// </summary>
        private bool userCanceled = false;
        /// <summary>
        /// The gamertag printed at the top of the Feats screen and measured there to place a button
        /// glyph. It is set when that screen loads stats, set to null by Options and by Start on
        /// the join screen, and set to an empty string by CollectResources.
        /// </summary>
        private string nameOfRequester;

        /// <summary>
        /// A new instance is made each time the Feats screen loads stats, and on demand by the
        /// game-over pages. It supplies the feat and stat titles, the descriptions, the completion
        /// test, and the TotalFeats and TotalStats counts that bound every row loop.
        /// </summary>
        private FeatManager featMan;
        /// <summary>
        /// Stored counts for the player whose feats are on screen. DrawFeatsScreen reads feats at
        /// indices 0 to TotalFeats-1 and stats from index 20 onward, so the array must reach past
        /// 20 + TotalStats.
        /// </summary>
        private int[] featCounts;
        /// <summary>
        /// True only when both the high-score read and the stats read succeeded for the current
        /// player and mode. DrawFeatsScreen draws its tables only while this is set.
        /// </summary>
        private bool featsLoaded = false;
        /// <summary>
        /// Asks DoFeats to reload on the next frame that has a ready device. It is set after a
        /// device is granted, after the mode changes with left or right, and whenever RB or LB
        /// finishes its controller search.
        /// </summary>
        private bool featsRequested = false;
        /// <summary>
        /// Forces one load on the first Feats frame after the screen opens, even without
        /// featsRequested. It also keeps the Y unbind check from running on that frame.
        /// </summary>
        private bool firstTry = true;

        /// <summary>
        /// The selected feat row, kept within 0 to TotalFeats-1 by the wrap in DoFeats.
        /// </summary>
        private int featOpt = 0;
        /// <summary>
        /// The mode whose high scores are listed, 0 to 3: Versus, Versus Computer, Death Dealer and
        /// Gold Rush, in the order DrawFeatsScreen labels them. It uses the same numbering as the
        /// mode value DoGameOver passes when saving: 0 in versus and 1 + singlePlayerMode in single
        /// player.
        /// </summary>
        private int vsSingleModeOpt = 0;
        //--

        private int storageresult = 0;

        //TITLE SCREEN GRAPHICS
        private Texture2D lottaorbs;
        /// <summary>
        /// The brightness of the faded backgrounds, from 255 (full) down to 30, or 40 on the Feats
        /// screen. Each Draw of a faded screen lowers it by one, so the fade from 255 to 30 takes
        /// 225 frames. Handlers set it back to 255 when a faded screen opens.
        /// </summary>
        private byte lottaorbsfade = 255;
        /// <summary>
        /// The full-screen controls image. DrawControls draws it on the first Help page and on the
        /// Controls overlay.
        /// </summary>
        private Texture2D controls;

        //OPTIONS SCREEN GRAPHICS AND VARIABLES
        private string[][] OptionModes;

        //PAUSE SCREEN GRAPHICS AND VARIABLES
        private int optionslot = 0; //for both pause and options screens

        //GAMEOVERSCREEN GRAPHICS
        private bool[] Guest = {false, false};
        /// <summary>
        /// Gamer pictures for seat 0 and seat 1. A sprite whose width is 1 stands for "no picture
        /// yet": UpdateJoinedProfiles retries the fetch each frame until a real picture replaces
        /// it, and DrawGameOverScreen skips drawing it.
        /// </summary>
        private SimpleSprite[] profileSprites = new SimpleSprite[2];
        /// <summary>
        /// The best scores shown on the Feats screen. GetPlayerHighest fills them for the mode in
        /// vsSingleModeOpt, or they are zeroed in trial mode. The array must keep 20 entries,
        /// because the table loop in DrawFeatsScreen reads indices 0 to 19.
        /// </summary>
        private int[] highest = new int[20];
        /// <summary>
        /// The controller whose feats are shown, or -1 before one is chosen. RB and LB move it to
        /// other controllers, and leaving the screen or failing sign-in sets it back to -1.
        /// </summary>
        private int featPlayerIndex = -1;

        /// <summary>
        /// Per seat: true while that player's end-of-match save is still owed. Start on the join
        /// screen and Start New Game on the game-over pages set it for every seated player. A
        /// successful save or a negative confirmation result clears it.
        /// </summary>
        bool[] PollForSave = new bool[2];
        /// <summary>
        /// Per seat: true while DoGameOver is asking that player for a storage device before trying
        /// the save again.
        /// </summary>
        bool[] PollForStorage = new bool[2];
        /// <summary>
        /// Milliseconds left before the first game-over page accepts input. DrawGameOverScreen also
        /// shows it as a whole-second count.
        /// </summary>
        double gameoverCountdown = 0;
        /// <summary>
        /// Set to 300 when a match starts and in several save-fallback branches, and counted down
        /// by the frame time in DoGameOver while confirmation prompts are polled.
        /// </summary>
        double deviceCheckCountdown = 300;
        /// <summary>
        /// Per seat, copied from element 27 of the player's stored stats when that seat joins, and
        /// 0 when the seat has no stored stats or the read fails.
        /// </summary>
        public int[] PlayerNumAreasCleared = new int[2];

        //--

        public enum Screens  {Title = 0, Replay = 1, Feats = 2, Options = 3, GetStorageSlot = 4, Join = 5, Pause = 6, Volume = 7, Controls = 8, ExitConfirmation = 9,
            /// <summary>
            /// The three game-over pages are the summary, the stats and the feats. LB and RB move
            /// between them, and the feats page can be reached only in versus.
            /// </summary>
            GameOver = 10, GameOver2 = 11, GameOver3 = 12,
            /// <summary>
            /// Help shows the controls image, while Help2 and Help3 show text pages. A moves Help →
            /// Help2 → Help3 → Help, and B returns to the title from any of them.
            /// </summary>
            Credits = 13,Help = 14, Help2 = 15, Help3 = 16, };

        /// <summary>
        /// The values double as row numbers on the title screen: row n is drawn 25·n px below the
        /// title-safe centre, minus 15. Purchase takes row 0, above Single, and is drawn and
        /// reachable only in trial mode.
        /// </summary>
        public enum TitleOptions {Purchase = 0, Single, Versus, Feats, Options, Help, Credits, Exit, };

        /// <summary>
        /// Pause-menu entries in row order. Purchase is last, so the cursor's wrap can take in or
        /// leave out that row depending on trial mode. DrawPauseMenu uses the same 25-px row
        /// spacing.
        /// </summary>
        private enum MenuOptions {Continue = 0, Volume, Controls, Exit, Purchase};

        /// <summary>
        /// Which of the eight sound-credit lines the Credits screen shows. DrawCreditsScreen
        /// advances it every 80 frames.
        /// </summary>
        private int otherscount = 0;
        /// <summary>
        /// The controller that owns the menu, as a controller index. DoTitle sets it to the
        /// controller that confirmed an option, and Help, Credits, Options and Feats respond only
        /// to that controller. On the join screen UpdateJoinedProfiles also stores negative values
        /// in it, -5 after a seat is filled.
        /// </summary>
        int prevTriggered = -1;
        private Game1 game;
        /// <summary>
        /// The table of every game state, indexed by GameState. It is used to reach Gameplay,
        /// Splash, Shutdown and this menu's own entry.
        /// </summary>
        private GameStates states;
        private GraphicsDevice graphics;

        /// <summary>
        /// The state that was active before the menu took over, such as Gameplay when the match is
        /// paused or over. Continue and Start New Game return it as the next state.
        /// </summary>
        IGameState previousState;
        private Screens screen;
        /// <summary>
        /// The screen that Volume and Controls go back to. It is written by the CurrentScreen
        /// setter and directly by several handlers.
        /// </summary>
        Screens lastScreen;

        /// <summary>
        /// The title option last confirmed with A. The join and seating code compares it with
        /// Single to decide whether a second seat exists and when Start may begin a match.
        /// </summary>
        private TitleOptions currentOption;
        /// <summary>
        /// The title cursor position. It can differ from currentOption until A is pressed.
        /// </summary>
        private TitleOptions optionsGamecurrentOption;
        /// <summary>
        /// The pause cursor. Leaving through Continue keeps its value; only Exit sets it back to
        /// Continue.
        /// </summary>
        private MenuOptions menuCurrentOption;

        private string[] playerNames = new string[2];
        /// <summary>
        /// These flags are set once a seat's stored stats have been read. They are also set when
        /// blank counts are used instead: after the device request ends, in trial mode, or when a
        /// device was already bound.
        /// </summary>
        private bool player1StatsLoaded = false;
        private bool player2StatsLoaded = false;

        /// <summary>
        /// Five join-screen orbs that drift upward and wrap. DoJoin moves them and DrawJoinScreen
        /// draws them.
        /// </summary>
        private SimpleSprite[] liftingOrbs;

        /// <summary>
        /// The count shown as the single-player Death Dealer result on the first game-over page.
        /// </summary>
        public int NumBought = 0;

        //EFFECTS
        private Effect neon;
        /// <summary>
        /// A 150×150 border texture that DrawMenu cuts into 50-px corners, edges and centre and
        /// draws through the neon effect.
        /// </summary>
        private Texture2D neonborder;
        /// <summary>
        /// The colour passed to the neon effect's lightColor parameter. After initialisation only W
        /// changes, flickering within 150–255 through ChangeNeonColor.
        /// </summary>
        private Vector4 neonColor;
        int change;

        private Effect bleed;
        //

        private SimpleSprite titlebg;
        /// <summary>
        /// The logo, drawn at half scale by DrawTitleScreen from its PosX and PosY.
        /// </summary>
        private SimpleSprite title;
        private SimpleSprite titleghost;
        private Texture2D noX, X;
        /// <summary>
        /// The rain layer, sized to twice the viewport. DoTitle scrolls it and jumps it back once
        /// it passes -1280 across or 0 down.
        /// </summary>
        private SimpleSprite titlerain;
        private SimpleSprite titlehorizon;

        /// <summary>
        /// The sphere image drawn through the bulge effect. Controller 0's triggers offset it on
        /// the title screen.
        /// </summary>
        private Texture2D titleSphereBack;
        private Effect bulge;

        /// <summary>
        /// The bomb-smoke puff on the title uses four frames from the titlebombsmoke texture list.
        /// titlebombsmokeframe is the frame in use, and bombsmokeupdate counts idle frames between
        /// animation steps.
        /// </summary>
        private SimpleSprite titlebombsmoke;
        private int titlebombsmokeframe = 0;
        private int bombsmokeupdate = 0;

        /// <summary>
        /// The full-screen background of the join screen.
        /// </summary>
        private SimpleSprite join;

        /// <summary>
        /// One shared bouncing label serves as the selected title or pause entry and as the heading
        /// of Help, Credits, Options and Feats. Most handlers re-initialize it when they change
        /// screen.
        /// </summary>
        public BouncingText titleBouncingText;

        /// <summary>
        /// Text helpers over the game's fonts: plain, bold, large, title and button glyphs.
        /// CollectResources disposes all five, and InitializeObjects makes new ones.
        /// </summary>
        private TextHelper gameFont;
        private TextHelper boldFont;
        private TextHelper titleFont;
        private TextHelper largeFont;
        private TextHelper buttonFont;

        /// <summary>
        /// The constructor only stores the game. Nothing that needs the graphics device is created
        /// until Initialize.
        /// </summary>
        public Menu(Game1 g)
        {
            game = g;
            // The option stays Single until the first confirmation on the title screen.
            currentOption = TitleOptions.Single;
        }

        
        /// <summary>
        /// Must run once before Update and Draw. It keeps the state table and device, empties both
        /// seat names, resets the five options, and then builds every drawable object.
        /// </summary>
        public void Initialize(GameStates States, GraphicsDevice gd)
        {
            states = States;
            graphics = gd;
            XBCInput.Player1Name = "";
            XBCInput.Player2Name = "";

            // The options are indexes into the OptionModes lists: 0 gold mode, 1 speed mode, 2
            // movement mode, 3 music, 4 effects. The defaults choose Normal, Normal, Off, Medium
            // and Medium.
            game.Options = new int[5];
            game.Options[0] = 0;
            game.Options[1] = 0;
            game.Options[2] = 0;
            game.Options[3] = 2;
            game.Options[4] = 2;

            // This call comes after graphics is set, because InitializeObjects sizes and places
            // sprites from graphics.Viewport.
            InitializeObjects();
        }

        public bool IsWaitingOnProfileOrStorage()
        {
            bool ret = false;

            // Seat 0 counts as waiting until its stats are loaded and it has a name, or while its
            // storage is being polled.
            if (!player1StatsLoaded || XBCInput.Player1Name == "" || PollForStorage[0])
                ret = true;

            if (!game.singlePlayer)
                if (!player2StatsLoaded && XBCInput.Player2Name == "" || PollForStorage[1])
                    ret = true;

            // Waiting is reported only on the join screen. Seat 1 is checked only in versus;
            // because && binds tighter than ||, seat 1 counts as waiting when its stats are
            // unloaded with no name, or while its storage is being polled.
            return ret && CurrentScreen == Screens.Join;
        }

        /// <summary>
        /// The Do* handlers assign screen directly. Within this class, only Update's trial reset
        /// writes through this property, and IsWaitingOnProfileOrStorage reads it.
        /// </summary>
        public Screens CurrentScreen
        {
            get { return screen; }
            set
            {
                // lastScreen is updated only through this setter. Code that assigns screen
                // directly leaves lastScreen unchanged, which Volume and Controls depend on to
                // return to the right screen.
                lastScreen = screen;
                screen = value;
            }
        }

        /// <summary>
        /// Runs once per frame. Returning this keeps the menu running, and returning another state
        /// hands control to it, as Join does with Gameplay and ExitConfirmation does with Shutdown.
        /// </summary>
        public IGameState Update(GameTime gametime, IGameState LastActiveState)
        {
            // The frame time in milliseconds. Only DoGameOver takes it as a number; the other
            // handlers read gametime themselves.
            double elapsedTime = gametime.ElapsedGameTime.TotalMilliseconds;

            // On frames where the menu follows itself, previousState is left unchanged. It keeps
            // pointing at the state that opened the menu, such as Gameplay when the match is
            // paused.
            if (LastActiveState != this)
                previousState = LastActiveState;

            // A null previous state means a fresh start, so the menu opens on the title screen.
            if (LastActiveState == null)
            {
                screen = Screens.Title;
                lastScreen = Screens.Title;
            }

            try
            {
                // A trial that was bought mid-match cannot resume a game started as a trial. From
                // pause or game-over, everything is reset to the title. The try catches Guide
                // calls failing, for example while it is busy.
                if (!Guide.IsTrialMode)
                {
                    if (game.GameStartedAsTrial)
                    {
                        if (CurrentScreen == Screens.GameOver || CurrentScreen == Screens.Pause)
                        {
                            ((Gameplay)states[GameState.Gameplay]).stage = Stage.Initialize;
                            // Every seat is cleared and Gameplay is set back to Initialize, and
                            // then the menu objects are rebuilt and the title shown.
                            XBCInput.RemovePlayer(-1);
                            shownAlready = false;
                            ResetProfiles();
                            CollectGameplayInitializeMenu();
                            CurrentScreen = Screens.Title;
                            return this;
                        }
                    }
                }
            }
            catch { }

            // Each button is sampled once, before the switch, so every handler sees the same
            // frame's presses.
            int BackTriggered = XBCInput.IsAnyoneTriggering("Back");
            int StartTriggered = XBCInput.IsAnyoneTriggering("Start");
            int ATriggered = XBCInput.IsAnyoneTriggering("A");
            int BTriggered = XBCInput.IsAnyoneTriggering("B");
            int YTriggered = XBCInput.IsAnyoneTriggering("Y");
            // The d-pad and the left stick are combined. Math.Max keeps a valid controller index
            // over a negative "none" result.
            int DownTriggered = Math.Max(XBCInput.IsAnyoneTriggering("D"), XBCInput.IsAnyoneTriggering("LSD"));
            int UpTriggered = Math.Max(XBCInput.IsAnyoneTriggering("U"), XBCInput.IsAnyoneTriggering("LSU"));

            // Feats and Join receive Start and Back separately because they treat them
            // differently. Title, Pause and Volume fold only Start into A, so Back does nothing on
            // those screens.
            switch (screen)
            {
                case Screens.Title:

                    // On most screens Start acts as A and Back acts as B. Each value is the index
                    // of the controller that pressed it, or negative when nobody did.
                    ATriggered = Math.Max(ATriggered, StartTriggered);
                    return DoTitle(gametime, ATriggered, DownTriggered, UpTriggered);

                case Screens.Feats:

                    // No folding happens here, because DoFeats leaves on any of A, B, Back or
                    // Start.
                    return DoFeats(gametime, BackTriggered, StartTriggered, ATriggered, BTriggered, YTriggered, DownTriggered, UpTriggered);

                case Screens.Options:

                    ATriggered = Math.Max(ATriggered, StartTriggered);
                    BTriggered = Math.Max(BTriggered, BackTriggered);

                    return DoOptions(gametime, ATriggered, BTriggered, DownTriggered, UpTriggered);

                case Screens.Join:

                    // On the join screen Start begins the match and Back empties the seats. They
                    // stay separate from A and B, which seat and unseat players.
                    return DoJoin(gametime, BackTriggered, StartTriggered, ATriggered, BTriggered);

                case Screens.GameOver:

                    ATriggered = Math.Max(ATriggered, StartTriggered);
                    BTriggered = Math.Max(BTriggered, BackTriggered);

                    // Only the first game-over page needs the frame time, to count down its input
                    // delay.
                    return DoGameOver(elapsedTime, ATriggered, BTriggered, YTriggered);

                case Screens.GameOver2:
                     
                    ATriggered = Math.Max(ATriggered, StartTriggered);
                    BTriggered = Math.Max(BTriggered, BackTriggered);

                    // The stats and feats pages have no countdown, so they accept input as soon as
                    // they are shown.
                    return DoGameOver2(ATriggered, BTriggered);

                case Screens.GameOver3:

                    ATriggered = Math.Max(ATriggered, StartTriggered);
                    BTriggered = Math.Max(BTriggered, BackTriggered);

                    return DoGameOver3(ATriggered, BTriggered);

                case Screens.Credits:

                    ATriggered = Math.Max(ATriggered, StartTriggered);
                    BTriggered = Math.Max(BTriggered, BackTriggered);

                    return DoCredits(gametime, ATriggered, BTriggered);

                case Screens.Help:

                    ATriggered = Math.Max(ATriggered, StartTriggered);
                    BTriggered = Math.Max(BTriggered, BackTriggered);

                    return DoHelp(gametime, ATriggered, BTriggered);

                case Screens.Help2:

                    ATriggered = Math.Max(ATriggered, StartTriggered);
                    BTriggered = Math.Max(BTriggered, BackTriggered);

                    return DoHelp2(gametime, ATriggered, BTriggered);

                case Screens.Help3:

                    ATriggered = Math.Max(ATriggered, StartTriggered);
                    BTriggered = Math.Max(BTriggered, BackTriggered);

                    return DoHelp3(gametime, ATriggered, BTriggered);

                case Screens.Pause:

                    ATriggered = Math.Max(ATriggered, StartTriggered);

                    // Neither B nor Back is passed, so the pause menu can be left only through one
                    // of its entries.
                    return DoPause(gametime, ATriggered, DownTriggered, UpTriggered);

                case Screens.Controls:

                    ATriggered = Math.Max(ATriggered, StartTriggered);
                    BTriggered = Math.Max(BTriggered, BackTriggered);

                    return DoControls(ATriggered, BTriggered);

                case Screens.Volume:

                    ATriggered = Math.Max(ATriggered, StartTriggered);

                    // Only A is passed, so the Volume overlay is left by choosing its Exit row.
                    return DoVolume(ATriggered, DownTriggered, UpTriggered);

                case Screens.ExitConfirmation:

                    ATriggered = Math.Max(ATriggered, StartTriggered);
                    BTriggered = Math.Max(BTriggered, BackTriggered);
                    // Y on this screen can open the purchase flow, which acts only in trial mode.
                    CheckGamePurchase(YTriggered);

                    // DoExitConfirmation takes its parameters in B, A order.
                    return DoExitConfirmation(BTriggered, ATriggered);

                // Screens without a handler, Replay and GetStorageSlot, leave the menu unchanged.
                default:
                    return this;
            }
        }

        /// <summary>
        /// A returns to the title, and B shuts the game down.
        /// </summary>
        private IGameState DoExitConfirmation(int BTriggered, int ATriggered)
        {
            // A is checked first, so if A and B arrive on the same frame the game stays and
            // returns to the title.
            if (ATriggered >= 0)
            {
                screen = Screens.Title;
                game.MenuVisible = false;
                return this;
            }
            else if(BTriggered >= 0)
                return states[GameState.Shutdown];

            return this;
        }

        /// <summary>
        /// Any seated controller can move the cursor and change values. Rows 0 and 1 are music and
        /// effects, which change Options[3] and Options[4] within 0–3 and take effect at once; row
        /// 2 is Exit.
        /// </summary>
        private IGameState DoVolume(int ATriggered, int DownTriggered, int UpTriggered)
        {
            foreach (int player in XBCInput.PlayersList())
            {
                if (UpTriggered == player)
                {
                    // Adding 2 mod 3 steps up by one and wraps. For example, 0 becomes 2. Slot 2
                    // is Exit.
                    optionslot += 2;
                    optionslot %= 3;
                }

                // Down steps forward with wraparound, so row 2 goes back to 0.
                if (DownTriggered == player)
                {
                    optionslot++;
                    optionslot %= 3;
                }
                
                if(optionslot < 2)
                {
                    // Left and right act on the row chosen after this frame's Up or Down, because
                    // the cursor moves first.
                    if(XBCInput.IsLeftPressed(player, true))
                    {
                        // Slots 0 and 1 map to Options[3] (music) and Options[4] (effects). Adding
                        // 3 mod 4 steps down with wraparound, so Off goes to High.
                        game.Options[optionslot + 3] += 3;
                        game.Options[optionslot + 3] %= 4;

                        if (optionslot == 0)
                            ChangeMusicVolume();
                        else if (optionslot == 1)
                            ChangeEffectsVolume();
                    }

                    // Right steps up and wraps High (3) back to Off (0). ChangeMusicVolume then
                    // stops the music, or ChangeEffectsVolume sets nothing.
                    if (XBCInput.IsRightPressed(player, true))
                    {
                        game.Options[optionslot + 3]++;
                        game.Options[optionslot + 3] %= 4;

                        if (optionslot == 0)
                            ChangeMusicVolume();
                        else if (optionslot == 1)
                            ChangeEffectsVolume();
                    }
                }
                else
                {
                    if (ATriggered == player)
                    {
                        // Exit goes back to lastScreen, which DoPause set to Pause.
                        screen = lastScreen;
                    }
                }
            }

            return this;
        }

        /// <summary>
        /// A or B from any seated controller returns to lastScreen, which DoPause set to Pause.
        /// </summary>
        private IGameState DoControls(int ATriggered, int BTriggered)
        {
            foreach (int player in XBCInput.PlayersList())
            {
                if (ATriggered == player || BTriggered == player)
                {
                    screen = lastScreen;
                }
            }

            return this;
        }

        /// <summary>
        /// Up, Down and A are acted on from whichever controller pressed them, with no seat check.
        /// The cursor moves first, then A acts on the new entry, and the bouncing label is started
        /// over the selected row once its previous move has ended.
        /// </summary>
        private IGameState DoPause(GameTime gametime, int ATriggered, int DownTriggered, int UpTriggered)
        {
            if (UpTriggered >= 0)
            {
                titleBouncingText.Initialize(game, game.LargeModeNineFont);
                // Decrementing the enum can take it below Continue, and the check below wraps it.
                menuCurrentOption--;

                // In trial mode, Purchase is an extra fifth entry. Going up from Continue wraps to
                // Exit when the game is bought, and to Purchase in trial mode.
                if (menuCurrentOption < MenuOptions.Continue)
                {
                    if (!Guide.IsTrialMode)
                        menuCurrentOption = MenuOptions.Exit;
                    else
                        menuCurrentOption = MenuOptions.Purchase;
                }
            }

            if (DownTriggered >= 0)
            {
                titleBouncingText.Initialize(game, game.LargeModeNineFont);
                menuCurrentOption++;
                // A bought game wraps after Exit and a trial wraps after Purchase, so Purchase is
                // reachable only in trial mode.
                if (!Guide.IsTrialMode)
                {
                    if (menuCurrentOption > MenuOptions.Exit)
                        menuCurrentOption = MenuOptions.Continue;
                }
                else
                {
                    if (menuCurrentOption > MenuOptions.Purchase)
                        menuCurrentOption = MenuOptions.Continue;
                }
            }

            if (ATriggered >= 0)
            {
                switch (menuCurrentOption)
                {
                    case MenuOptions.Continue:

                        game.MenuVisible = false;
                        // Continue unpauses the gameplay state that opened the pause menu. The
                        // pressing controller is passed to it.
                        if (previousState != null)
                        {
                            ((Gameplay)previousState).PauseGame(ATriggered, false);
                            return previousState;
                        }
                        else
                        {
                            screen = lastScreen;
                        }

                        return this;

                    case MenuOptions.Volume:

                        // Volume and Controls return to Pause through lastScreen.
                        lastScreen = Screens.Pause;
                        // optionslot is reset so the Volume cursor opens on Music.
                        screen = Screens.Volume;
                        optionslot = 0;

                        return this;

                    case MenuOptions.Controls:

                        lastScreen = Screens.Pause;
                        screen = Screens.Controls;
  
                        return this;

                    // Exit drops every player and rebuilds the menu objects, after freeing
                    // gameplay resources.
                    case MenuOptions.Exit:

                        // Exit clears every seat and returns to the title. Gameplay goes back to
                        // Initialize so the next match starts fresh, and the cursor is set back to
                        // Continue for the next pause.
                        game.MenuVisible = false;
                        XBCInput.RemovePlayer(-1);
                        lastScreen = Screens.Title;
                        screen = Screens.Title;
                        titleBouncingText.Initialize(game, game.LargeModeNineFont);
                        ((Gameplay)states[GameState.Gameplay]).stage = Stage.Initialize;
                        CollectGameplayInitializeMenu();
                        menuCurrentOption = MenuOptions.Continue;

                        return this;

                    case MenuOptions.Purchase:

                        // The controller that pressed A is the one offered the purchase.
                        CheckGamePurchase(ATriggered);
                        break;
                }
            }

            if (titleBouncingText.MoveEnded)
            {
                // The bouncing text sits over the selected entry, 25 px per row. Its x position is
                // set back by 7 px per character so it stays centred. For example, "Volume" (6
                // characters) starts at 150 - 42 = 108.
                titleBouncingText.StartBouncingText(menuCurrentOption.ToString(),
                    150 - (menuCurrentOption.ToString().Length * 7),
                    25 * (int)menuCurrentOption + 25 - 5,
                    150 - (menuCurrentOption.ToString().Length * 14),
                    25 * (int)menuCurrentOption + 25 - 15,
                    1, 2,
                    Color.NavajoWhite, 400, 800, -1);
            }

            titleBouncingText.Update(gametime.ElapsedGameTime.TotalMilliseconds);

            return this;
        }

        /// <summary>
        /// The third help page. A returns to the first page, and B returns to the title with a
        /// fresh label.
        /// </summary>
        private IGameState DoHelp3(GameTime gametime, int ATriggered, int BTriggered)
        {
            titleBouncingText.Update(gametime.ElapsedGameTime.TotalMilliseconds);
            // Only the controller that opened Help from the title can page or leave it.
            if (ATriggered == prevTriggered)
            {
                // The first page shows the controls image rather than text, so the counter matters
                // again only once Help2 is reached. The fade restarts at full brightness.
                TextHelper.TextCounter = 0;
                screen = Screens.Help;
                lottaorbsfade = 255;
            }

            if (BTriggered == prevTriggered)
            {
                titleBouncingText.Initialize(game, game.LargeModeNineFont);
                screen = Screens.Title;
            }

            return this;
        }

        private IGameState DoHelp2(GameTime gametime, int ATriggered, int BTriggered)
        {
            // Help2 and Help3 only advance the existing label. The Help heading is started in
            // DoHelp.
            titleBouncingText.Update(gametime.ElapsedGameTime.TotalMilliseconds);
            if (ATriggered == prevTriggered)
            {
                // TextCounter sets how much help text is revealed, so it restarts at 0 and the
                // next page types out from the beginning.
                TextHelper.TextCounter = 0;
                screen = Screens.Help3;
                lottaorbsfade = 255;
            }

            if (BTriggered == prevTriggered)
            {
                titleBouncingText.Initialize(game, game.LargeModeNineFont);
                screen = Screens.Title;
            }

            return this;
        }

        private IGameState DoHelp(GameTime gametime, int ATriggered, int BTriggered)
        {
            // The Help heading is started only after the label's previous move has ended, and it
            // is advanced every frame.
            if (titleBouncingText.MoveEnded)
            {
                titleBouncingText.StartBouncingText("Help",
                    graphics.Viewport.TitleSafeArea.Center.X - 32,
                    game.OffsetY_TitleSafeAreaTop,
                    graphics.Viewport.TitleSafeArea.Center.X - (32 * 2),
                    game.OffsetY_TitleSafeAreaTop - 10,
                    1, 2,
                    Color.NavajoWhite, 400, 800, -1);
            }

            titleBouncingText.Update(gametime.ElapsedGameTime.TotalMilliseconds);

            if (ATriggered == prevTriggered)
            {
                TextHelper.TextCounter = 0;
                screen = Screens.Help2;
                lottaorbsfade = 255;
            }

            if (BTriggered == prevTriggered)
            {
                titleBouncingText.Initialize(game, game.LargeModeNineFont);
                screen = Screens.Title;
            }

            return this;
        }

        /// <summary>
        /// A and B both return to the title, but only from the controller that chose Credits.
        /// </summary>
        private IGameState DoCredits(GameTime gametime, int ATriggered, int BTriggered)
        {
            if (titleBouncingText.MoveEnded)
            {
                titleBouncingText.StartBouncingText("Credits",
                    graphics.Viewport.TitleSafeArea.Center.X - 48,
                    game.OffsetY_TitleSafeAreaTop,
                    graphics.Viewport.TitleSafeArea.Center.X - (48 * 2),
                    game.OffsetY_TitleSafeAreaTop - 10,
                    1, 2,
                    Color.NavajoWhite, 400, 800, -1);
            }

            titleBouncingText.Update(gametime.ElapsedGameTime.TotalMilliseconds);

            if (ATriggered == prevTriggered)
            {
                screen = Screens.Title;
                titleBouncingText.Initialize(game, game.LargeModeNineFont);
            }

            if (BTriggered == prevTriggered)
            {
                screen = Screens.Title;
                titleBouncingText.Initialize(game, game.LargeModeNineFont);
            }

            return this;
        }

        /// <summary>
        /// The feats page of the game-over screens. LB goes to the stats page and RB to the summary
        /// page. Unlike the summary page, it has no input countdown. A restarts the match and B
        /// exits to the title, as on the summary page.
        /// </summary>
        private IGameState DoGameOver3(int ATriggered, int BTriggered)
        {
            foreach (int enumPlayer in XBCInput.PlayersList())
            {
                PlayerIndex player = (PlayerIndex)enumPlayer;

                if (XBCInput.IsActionTriggered((int)player, "LB"))
                {
                    screen = Screens.GameOver2;
                    return this;
                }
                if (XBCInput.IsActionTriggered((int)player, "RB"))
                {
                    screen = Screens.GameOver;
                    return this;
                }

                if (ATriggered == (int)player)
                {
                    game.MenuVisible = false;

                    // The indexes 0 to count-1 are seat numbers, so the per-seat save arrays are
                    // re-armed for every seated player. The countdown is set to the same 2000 ms
                    // on each pass.
                    for (int i = 0; i < XBCInput.PlayersList().Count; i++)
                    {
                        PollForSave[i] = true;
                        PollForStorage[i] = false;
                        gameoverCountdown = 2000;
                    }

                    if (previousState != null)
                    {
                        ((Gameplay)previousState).stage = Stage.Initialize;
                        // Memory is collected before control returns to the restarting gameplay
                        // state.
                        GC.Collect();
                        return previousState;
                    }
                    else
                    {
                        screen = Screens.Title;
                        ResetProfiles();
                        CollectGameplayInitializeMenu();
                    }

                    return this;
                }
                else if (BTriggered == (int)player)
                {
                    game.MenuVisible = false;
                    XBCInput.RemovePlayer(-1);
                    lastScreen = Screens.Title;
                    screen = Screens.Title;
                    ResetProfiles();
                    CollectGameplayInitializeMenu();
                    ((Gameplay)previousState).stage = Stage.Initialize;
                    // The B path hands back the Menu entry of the state table, after clearing the
                    // seats and rebuilding the menu objects.
                    return states[GameState.Menu];
                }
            }

            return this;
        }

        /// <summary>
        /// The stats page. LB goes to the summary page, and RB goes to the feats page only in
        /// versus, because single player has no feats page.
        /// </summary>
        private IGameState DoGameOver2(int ATriggered, int BTriggered)
        {
            foreach (int enumPlayer in XBCInput.PlayersList())
            {
                PlayerIndex player = (PlayerIndex)enumPlayer;

                if (XBCInput.IsActionTriggered((int)player, "LB"))
                {
                    screen = Screens.GameOver;
                    return this;
                }
                if (!game.singlePlayer && XBCInput.IsActionTriggered((int)player, "RB"))
                {
                    screen = Screens.GameOver3;
                    return this;
                }

                if (ATriggered == (int)player)
                {
                    game.MenuVisible = false;

                    for (int i = 0; i < XBCInput.PlayersList().Count; i++)
                    {
                        PollForSave[i] = true;
                        PollForStorage[i] = false;
                        gameoverCountdown = 2000;
                    }

                    if (previousState != null)
                    {
                        ((Gameplay)previousState).stage = Stage.Initialize;
                        GC.Collect();
                        return previousState;
                    }
                    else
                    {
                        screen = Screens.Title;
                        ResetProfiles();
                        CollectGameplayInitializeMenu();
                    }

                    return this;
                }
                else if (BTriggered == (int)player)
                {
                    game.MenuVisible = false;
                    XBCInput.RemovePlayer(-1);
                    lastScreen = Screens.Title;
                    screen = Screens.Title;
                    ResetProfiles();
                    CollectGameplayInitializeMenu();
                    ((Gameplay)previousState).stage = Stage.Initialize;
                    return states[GameState.Menu];
                }
            }

            return this;
        }

        /// <summary>
        /// The summary page, and the only place saving happens. Each frame it first tries to save
        /// every seat that is still owed a save. Once the 2000 ms countdown has run out, it handles
        /// purchase, page changes, restart and exit.
        /// </summary>
        private IGameState DoGameOver(double ElapsedMilliseconds, int ATriggered, int BTriggered, int YTriggered)
        {
            // Only a full, non-trial game saves stats. Guests never save.
            if (!Guide.IsTrialMode && !game.GameStartedAsTrial)
            {
                // i is the seat number. PlayerName(i) and PlayerIndexNum(i) give that seat's
                // gamertag and controller.
                for (int i = 0; i < XBCInput.PlayersList().Count; i++)
                {
                    // There are three cases per seat. A ready device is saved to; a seat already
                    // asking for a device keeps polling; and a seat whose device exists but is not
                    // ready is shown a confirmation first.
                    if (PollForSave[i] && !Guest[i])
                    {
                        //Try to save like nothing ever happened
                        if (game.Storage.IsPlayerDeviceReady(XBCInput.PlayerName(i)))
                        {
                            // The second argument is the mode: 0 in versus, or 1 +
                            // singlePlayerMode in single player, so Gold Rush (2) gives 3, as
                            // vsSingleModeOpt numbers them. The third combines handicap and
                            // options into 0–19. Seat 1's handicap is negated, then 2 is added,
                            // plus 5 for Marathon speed and 10 for Easy gold. For example, seat 1
                            // with Handicap 1, Marathon speed and Normal gold gives -1 + 2 + 5 + 0
                            // = 6, which is the second entry of the Normal/Marathon group on the
                            // Feats screen.
                            if (game.Storage.SavePlayerStats(i, XBCInput.PlayerName(i),
                                game.singlePlayer ? 1 + game.singlePlayerMode : 0,
                                    ((i > 0 ? -1 * game.Handicap : game.Handicap) + 2 + (game.Options[1] * 5) + (game.Options[0] * 10)) ))
                            {
                                // The timestamp is seconds × 1000 + milliseconds within the
                                // current minute, so 12.345 s past the minute logs 12345.
                                Trace.WriteLine("AFTER SAVING: " + ((System.DateTime.Now.Second * 1000) +
                                                                System.DateTime.Now.Millisecond));
                                PollForSave[i] = false;
                            }
                            else
                            {
                                //Method failed, try fallback
                                if (!Guide.IsVisible && game.IsActive)
                                {
                                    // The fallback runs only while no guide is open and the game
                                    // window is active.
                                    if (deviceCheckCountdown > 0)
                                        deviceCheckCountdown -= ElapsedMilliseconds;

                                    // Confirmation message 4 is polled. Only a negative result
                                    // drops this seat's save; any other result keeps it pending
                                    // for another try on a later frame.
                                    int result = game.Storage.PollConfirmationReady(XBCInput.PlayerIndexNum(i), 4);
                                    Trace.WriteLine(result);
                                    // A negative confirmation result means this player's save is
                                    // dropped for the match.
                                    if (result < 0)
                                    {
                                        game.myMenu = false;
                                        PollForSave[i] = false;
                                    }
                                    else
                                        deviceCheckCountdown = 300;
                                }
                                Trace.WriteLine("AFTER FAIL SAVING: " + ((System.DateTime.Now.Second * 1000) + System.DateTime.Now.Millisecond));
                            }
                        }
                        else if (PollForStorage[i])
                        {
                            // A positive result means a device is now ready, so polling stops and
                            // the still-pending save runs on a later frame.
                            int result = GetStorageDevice(XBCInput.PlayerName(i), (int)XBCInput.PlayerIndexNum(i), 3);
                            if (result > 0)
                            {
                                PollForStorage[i] = false;
                                deviceCheckCountdown = 0;
                            }
                            else if (result < 0)
                            {
                                // -1 means the confirmation step of GetStorageDevice was answered,
                                // so device polling stops for this seat.
                                game.myMenu = false;
                                PollForStorage[i] = false;
                                deviceCheckCountdown = 300; 
                            }
                        }
                        else if (game.Storage.DoesPlayerDeviceExist(XBCInput.PlayerName(i)))
                        {
                            // The device exists but is not ready, so confirmation 4 decides. A
                            // negative result drops the save, a positive one switches to asking
                            // for a device, and zero keeps waiting.
                            if (deviceCheckCountdown > 0)
                                deviceCheckCountdown -= ElapsedMilliseconds;

                            int result = game.Storage.PollConfirmationReady(XBCInput.PlayerIndexNum(i), 4);
                            Trace.WriteLine(result);
                            if (result < 0)
                            {
                                game.myMenu = false;
                                PollForSave[i] = false;
                            }
                            else if (result > 0)
                                PollForStorage[i] = true;
                            else
                                deviceCheckCountdown = 300;
                        }
                    }
                }
            }
            
            // gameoverCountdown keeps input out for 2000 ms after the screen appears, so button
            // presses from the match do not skip it.
            if (gameoverCountdown > 0)
                gameoverCountdown -= ElapsedMilliseconds;
            else
            {
                // Y opens the purchase flow, in trial mode only and only after the countdown.
                CheckGamePurchase(YTriggered);

                foreach (int enumPlayer in XBCInput.PlayersList())
                {
                    PlayerIndex player = (PlayerIndex)enumPlayer;

                    // LB/RB move between the three game-over pages. The Feats page exists only in
                    // versus.
                    if (!game.singlePlayer && XBCInput.IsActionTriggered((int)player, "LB"))
                    {
                        screen = Screens.GameOver3;
                        return this;
                    }
                    if (XBCInput.IsActionTriggered((int)player, "RB"))
                    {
                        screen = Screens.GameOver2;
                        return this;
                    }

                    if (ATriggered == (int)player)
                    {
                        game.MenuVisible = false;

                        // A new match re-arms saving for every seated player and restarts the
                        // input delay.
                        for (int i = 0; i < XBCInput.PlayersList().Count; i++)
                        {
                            PollForSave[i] = true;
                            PollForStorage[i] = false;
                            gameoverCountdown = 2000;
                        }

                        // previousState is the gameplay state that opened this menu. Setting its
                        // stage to Initialize makes the match restart.
                        if (previousState != null)
                        {
                            ((Gameplay)previousState).stage = Stage.Initialize;
                            GC.Collect();
                            return previousState;
                        }
                        else
                        {
                            screen = Screens.Title;
                            ResetProfiles();
                            CollectGameplayInitializeMenu();
                        }

                        return this;
                    }
                    else if (BTriggered == (int)player)
                    {
                        game.MenuVisible = false;
                        XBCInput.RemovePlayer(-1);
                        lastScreen = Screens.Title;
                        screen = Screens.Title;
                        ResetProfiles();
                        CollectGameplayInitializeMenu();
                        ((Gameplay)previousState).stage = Stage.Initialize;
                        return states[GameState.Menu];
                    }
                }
            }

            return this;
        }

        /// <summary>
        /// Keeps the title cursor and label in step with trial state, then either moves the cursor,
        /// acts on A, or animates the rain and bomb smoke. Only one of these three happens per
        /// frame, so the animation pauses on frames with a move or a confirmation.
        /// </summary>
        private IGameState DoTitle(GameTime gametime, int ATriggered, int DownTriggered, int UpTriggered)
        {
            // Once the game is bought, the trial flag is cleared, so Update's trial reset cannot
            // fire on later frames.
            if (!Guide.IsTrialMode && game.GameStartedAsTrial)
            {
                game.GameStartedAsTrial = false;
            }

            // A purchase made while on the title screen takes the Purchase entry away, so the
            // cursor moves to Single.
            if (!Guide.IsTrialMode && optionsGamecurrentOption == TitleOptions.Purchase)
            {
                optionsGamecurrentOption = TitleOptions.Single;
            }

            // The Purchase label is replaced right after buying, without waiting for its bounce to
            // finish.
            if (titleBouncingText.MoveEnded || (titleBouncingText.Text == "Purchase" && !Guide.IsTrialMode))
            {
                // For Single (row 1, six letters), the label starts at centre.X - 42, centre.Y +
                // 10, which is exactly where DrawTitleScreen would put the plain Single text. Its
                // second point is centre.X - 84, centre.Y.
                titleBouncingText.StartBouncingText(optionsGamecurrentOption.ToString(),
                    graphics.Viewport.TitleSafeArea.Center.X - (optionsGamecurrentOption.ToString().Length * 7),
                    graphics.Viewport.TitleSafeArea.Center.Y + 25 * (int)optionsGamecurrentOption - 15,
                    graphics.Viewport.TitleSafeArea.Center.X - (optionsGamecurrentOption.ToString().Length * 14),
                    graphics.Viewport.TitleSafeArea.Center.Y + 25 * (int)optionsGamecurrentOption - 25,
                    1, 2,
                    Color.NavajoWhite, 400, 800, -1);
            }

            titleBouncingText.Update(gametime.ElapsedGameTime.TotalMilliseconds);

            // The title list wraps within 1–7 when the game is bought and 0–7 in trial mode, so
            // Purchase (0) is reachable only in a trial.
            if (DownTriggered >= 0 )
            {
                // The enum values are row numbers, so incrementing moves down one row.
                optionsGamecurrentOption++;
                if (!Guide.IsTrialMode)
                {
                    if (optionsGamecurrentOption > TitleOptions.Exit)
                        optionsGamecurrentOption = TitleOptions.Single;
                }
                else
                {
                    if (optionsGamecurrentOption > TitleOptions.Exit)
                        optionsGamecurrentOption = TitleOptions.Purchase;
                }

                titleBouncingText.StartBouncingText(optionsGamecurrentOption.ToString(),
                    graphics.Viewport.TitleSafeArea.Center.X - (optionsGamecurrentOption.ToString().Length * 7),
                    graphics.Viewport.TitleSafeArea.Center.Y + 25 * (int)optionsGamecurrentOption - 15,
                    graphics.Viewport.TitleSafeArea.Center.X - (optionsGamecurrentOption.ToString().Length * 14),
                    graphics.Viewport.TitleSafeArea.Center.Y + 25 * (int)optionsGamecurrentOption - 25,
                    1, 2,
                    Color.NavajoWhite, 400, 800, -1);

                // Sound 0 marks a cursor move. CueQuickEffect stays silent when effects are Off.
                CueQuickEffect(0);
                return this;
            }
            else if (UpTriggered >= 0)
            {
                optionsGamecurrentOption--;
                if (!Guide.IsTrialMode)
                {
                    if (optionsGamecurrentOption < TitleOptions.Single)
                        optionsGamecurrentOption = TitleOptions.Exit;
                }
                else
                {
                    if (optionsGamecurrentOption < TitleOptions.Purchase)
                        optionsGamecurrentOption = TitleOptions.Exit;
                }

                titleBouncingText.StartBouncingText(optionsGamecurrentOption.ToString(),
                    graphics.Viewport.TitleSafeArea.Center.X - (optionsGamecurrentOption.ToString().Length * 7),
                    graphics.Viewport.TitleSafeArea.Center.Y + 25 * (int)optionsGamecurrentOption - 15,
                    graphics.Viewport.TitleSafeArea.Center.X - (optionsGamecurrentOption.ToString().Length * 14),
                    graphics.Viewport.TitleSafeArea.Center.Y + 25 * (int)optionsGamecurrentOption - 25,
                    1, 2,
                    Color.NavajoWhite, 400, 800, -1);

                CueQuickEffect(0);
                return this;
            }
            else if (ATriggered >= 0)
            {
                ((Splash)states[GameState.Splash]).Dispose();
                
                // The splash state is disposed on every confirmation from the title. currentOption
                // then records the choice, and the join and seating code compares it with Single.
                currentOption = optionsGamecurrentOption;
                lastScreen = screen;
                // The controller that chose the option becomes the one in control of the next
                // screen.
                prevTriggered = ATriggered;

                switch(optionsGamecurrentOption)
                {
                    case TitleOptions.Purchase:

                        CheckGamePurchase(ATriggered);
                        break;

                    case TitleOptions.Single:

                        // Handicap 0 is the middle difficulty, shown as Fair, in single player and
                        // even play in versus.
                        game.Handicap = 0;
                        game.singlePlayer = true;
                        screen = Screens.Join;
                        // Profiles are reset, so the join screen starts with placeholder pictures,
                        // unloaded stats and no guest flags.
                        ResetProfiles();
                        break;

                    case TitleOptions.Versus:

                        game.singlePlayer = false;
                        game.Handicap = 0;
                        screen = Screens.Join;
                        ResetProfiles();
                        break;

                    case TitleOptions.Help:

                        screen = Screens.Help;
                        titleBouncingText.Initialize(game, game.LargeModeNineFont);
                        lottaorbsfade = 255;
                        break;

                    case TitleOptions.Feats:

                        // These flags are reset, so the first Feats frame loads stats through
                        // firstTry and asks for a device again if one is needed.
                        shownAlready = false;
                        userCanceled = false;
                        featsRequested = false;
                        firstTry = true;

                        featOpt = 0;
                        vsSingleModeOpt = 0;
                        storageresult = 0;
                        screen = Screens.Feats;
                        titleBouncingText.Initialize(game, game.LargeModeNineFont);
                        titleBouncingText.Text = "";
                        lottaorbsfade = 255;
                        break;

                    case TitleOptions.Options:

                        // The Options cursor starts on Gold Mode.
                        optionslot = 0;
                        screen = Screens.Options;
                        titleBouncingText.Initialize(game, game.LargeModeNineFont);
                        lottaorbsfade = 255;
                        break;

                    case TitleOptions.Credits:

                        // The Credits screen prints from fixed cursor positions. Zeroing
                        // TextCounter restarts the 80-frame rotation of the sound-credit line.
                        TextHelper.CursorLocation = new Vector2(400f, 400f);
                        TextHelper.TextCounter = 0;
                        screen = Screens.Credits;
                        titleBouncingText.Initialize(game, game.LargeModeNineFont);
                        lottaorbsfade = 255;
                        break;

                    case TitleOptions.Exit:
                        // Exit asks first. Only B on the confirmation screen shuts the game down.
                        screen = Screens.ExitConfirmation;
                        lottaorbsfade = 255;
                        break;
                }

                return this;
            }
            else
            {
                //Update the parallax map
                titlerain.PosX -= 22;
                // The rain moves 22 px left and 20 px down per idle frame. Across, it resets to 0
                // after passing -1280. Down, starting from 0 it jumps to -720 on the first frame,
                // then needs 37 frames to pass 0 again (−720 + 37·20 = 20).
                if (titlerain.PosX < -1280)
                    titlerain.PosX = 0;

                titlerain.PosY += 20;
                if (titlerain.PosY > 0.0f)
                    titlerain.PosY = -720;

                //Update the bomb smoke animation
                if (bombsmokeupdate == 10)
                {
                    // The smoke steps on every tenth idle frame. The counter reaches 10, is reset
                    // to 0 and then incremented to 1, so nine more frames pass before the next
                    // step.
                    bombsmokeupdate = 0;
                    if (titlebombsmoke.Visible)
                    {
                        titlebombsmokeframe++;
                        // Frames 0, 1 and 2 are drawn. Reaching frame 3 hides the puff in the same
                        // update, sets it back to frame 0 and picks a new spot.
                        titlebombsmokeframe %= 4;

                        float x, y;

                        // Initialize resets the sprite from its new texture, so the position is
                        // saved first and put back afterwards.
                        x = titlebombsmoke.PosX;
                        y = titlebombsmoke.PosY;
                        titlebombsmoke.SourceTexture = game.textureManager.elementTextureContent["titlebombsmoke"][titlebombsmokeframe];
                        titlebombsmoke.Initialize();
                        titlebombsmoke.PosX = x;
                        titlebombsmoke.PosY = y;

                        if (titlebombsmokeframe == 3)
                        {
                            titlebombsmoke.Visible = false;
                            titlebombsmoke.SourceTexture = game.textureManager.elementTextureContent["titlebombsmoke"][0];
                            titlebombsmokeframe = 0;
                            SetNextTitleBombLocation();
                        }
                    }
                    else
                    {
                        // While the puff is hidden, each step has a 1-in-6 chance of showing it
                        // again.
                        if (rand.Next(6) == 0)
                            titlebombsmoke.Visible = true;
                    }
                }
                bombsmokeupdate++;
            }

            return this;
        }

        /// <summary>
        /// Any of A, B, Back or Start closes the screen before any loading happens, so exiting does
        /// not wait on storage.
        /// </summary>
        private IGameState DoFeats(GameTime gametime, int BackTriggered, int StartTriggered, int ATriggered, int BTriggered,
            int YTriggered, int DownTriggered, int UpTriggered)
        {
            // The Feats heading is started whenever the label's previous move has ended.
            if (titleBouncingText.MoveEnded)
            {
                titleBouncingText.StartBouncingText("Feats",
                    graphics.Viewport.TitleSafeArea.Center.X - 40,
                    game.OffsetY_TitleSafeAreaTop,
                    graphics.Viewport.TitleSafeArea.Center.X - ("Feats".Length * 16),
                    game.OffsetY_TitleSafeAreaTop - 10,
                    1, 2,
                    Color.NavajoWhite, 400, 800, -1);
            }

            titleBouncingText.Update(gametime.ElapsedGameTime.TotalMilliseconds);

            if (BackTriggered >= 0 || BTriggered >= 0 || ATriggered >= 0 || StartTriggered >= 0 )
            {

                featsLoaded = false;
                titleBouncingText.Initialize(game, game.LargeModeNineFont);
                featPlayerIndex = -1;
                screen = Screens.Title;
                return this;
            }

            // Y buys only in trial mode. In a bought game, Y unbinds storage further down instead.
            if (Guide.IsTrialMode && YTriggered >= 0)
                CheckGamePurchase(YTriggered);

            // Trial mode shows zeroed stats and never touches storage.
            if (Guide.IsTrialMode)
            {
                if (!featsLoaded)
                {
                    featCounts = new int[40];
                    highest = new int[20];
                }
                return this;
            }

            //If not trail mode then continue on

            PlayerIndex player = (PlayerIndex)prevTriggered;

            // Feats are shown for the controller that opened the screen, or for the one chosen
            // with RB or LB once featPlayerIndex is set.
            if (featPlayerIndex >= 0)
                player = (PlayerIndex)featPlayerIndex;

            SignedInGamer gamer = null;
            bool ControllingPlayerFound = false;

            int i = 0;
            // This lookup matches GetGamerAtController. The try covers the signed-in collection
            // changing while it is being walked.
            if (SignedInGamer.SignedInGamers.Count > 0)
            {
                try
                {
                    do
                    {
                        gamer = SignedInGamer.SignedInGamers[i];
                        if (gamer != null && player == gamer.PlayerIndex)
                        {
                            if (gamer.Gamertag != "")
                            {
                                ControllingPlayerFound = true;
                                break;
                            }
                        }

                        i++;
                    } while (player != gamer.PlayerIndex && i < SignedInGamer.SignedInGamers.Count);
                }
                catch { }
            }

            // With a profile on the controller, each frame does exactly one of three things: ask
            // for a device, load stats, or handle navigation.
            if (ControllingPlayerFound)
            {
                // An unbound device is requested first. A result above 0 asks for a reload next
                // frame; a result below 0 means the player cancelled, and the game goes back to
                // the title.
                if (gamer != null && !game.Storage.IsPlayerDeviceReady(gamer.Gamertag))
                {
                    // Message 1 is used if the device request turns into a confirmation prompt.
                    int result = GetStorageDevice(gamer.Gamertag, (int)player, 1);
                    if (result > 0)
                    {
                        featsRequested = true;
                        featPlayerIndex = (int)player;
                    }
                    else if (result < 0)
                    {
                        titleBouncingText.Initialize(game, game.LargeModeNineFont);
                        screen = Screens.Title;
                    }
                }
                else if (featsRequested || firstTry)
                {
                    // Every load makes a new FeatManager and repeats both reads. For example,
                    // Right from mode 0 makes vsSingleModeOpt 1, and the next load reads the
                    // Versus Computer high scores.
                    featMan = new FeatManager(game);
                    nameOfRequester = gamer.Gamertag;
                    // The high scores depend on vsSingleModeOpt, so changing the mode sets
                    // featsRequested. Both reads have to succeed for featsLoaded to be true.
                    featsLoaded = game.Storage.GetPlayerHighest(gamer.Gamertag, vsSingleModeOpt, ref highest);
                    featsLoaded = featsLoaded && game.Storage.GetPlayerStats(gamer.Gamertag, ref featCounts);
                    featsRequested = false;
                }
                else
                {
                    // featPlayerIndex is set on the first navigation frame, so RB and LB start
                    // their search from the opening controller.
                    if (featPlayerIndex < 0)
                    {
                        featPlayerIndex = prevTriggered;
                    }

                    if (featsLoaded)
                    {
                        // Only the controller that opened the screen moves the cursor or changes
                        // the mode, even while another controller's feats are shown.
                        if (UpTriggered == prevTriggered)
                            featOpt--;
                        if (DownTriggered == prevTriggered)
                            featOpt++;

                        // Adding TotalFeats before the modulo keeps the result non-negative when
                        // featOpt wraps below 0. For example, with 20 feats, -1 becomes 19.
                        featOpt += featMan.TotalFeats;
                        featOpt %= featMan.TotalFeats;

                        // Left or right requests a reload, so the high scores follow the new mode
                        // on the next frame.
                        if (XBCInput.IsLeftPressed(prevTriggered, true))
                        {
                            vsSingleModeOpt--;
                            featsRequested = true;
                        }
                        if (XBCInput.IsRightPressed(prevTriggered, true))
                        {
                            vsSingleModeOpt++;
                            featsRequested = true;
                        }

                        // This wraps the mode index into 0–3, so -1 becomes 3. Four modes are
                        // drawn by DrawFeatsScreen.
                        vsSingleModeOpt += 4;
                        vsSingleModeOpt %= 4;
                    }
                }
                // Y unbinds the device only after the first frame, and only for the player whose
                // feats are on screen. The next frame then asks for a device again.
                if (!firstTry)
                {
                    if (YTriggered == featPlayerIndex && featPlayerIndex == (int)gamer.PlayerIndex)
                    {
                        game.Storage.UnbindDevice(gamer.Gamertag);
                        featsLoaded = false;
                    }
                }
            }
            else
            {
                // Nobody is signed in on that controller, so featsLoaded is cleared and the
                // sign-in guide is offered. A result of -1, meaning the player cannot or will not
                // sign in, sends the player back to the title.
                featsLoaded = false;
                // Message 0 is passed through to the confirmation poll.
                int result = LogInProfile(prevTriggered, 0);
                if (result < 0)
                {
                    screen = Screens.Title;
                    featPlayerIndex = -1;
                    titleBouncingText.Initialize(game, game.LargeModeNineFont);
                }
            }

            // From this frame on, a load happens only when featsRequested is set.
            firstTry = false;

            #region RB and LB controller checks
            int RBTriggered = XBCInput.IsAnyoneTriggering("RB");
            int rb = featPlayerIndex;

            // RB steps forward through controllers 0–3 to the next one that has a signed-in gamer
            // with a storage device. Returning to the starting index also ends the search, so the
            // loop ends after at most four steps; with nobody signed in there is no search.
            if (RBTriggered >= 0)
            {
                bool found = false;

                while (!found && SignedInGamer.SignedInGamers.Count > 0)
                {
                    // For example, with featPlayerIndex 1 and the only gamer holding a device on
                    // controller 3, rb goes to 2 and then 3, and featPlayerIndex becomes 3.
                    rb = (rb + 1) % 4;
                    foreach (SignedInGamer signedInGamer in SignedInGamer.SignedInGamers)
                    {
                        if (rb == featPlayerIndex || ((int)signedInGamer.PlayerIndex == rb && game.Storage.DoesPlayerDeviceExist(signedInGamer.Gamertag)))
                        {
                            featsRequested = true;
                            found = true;
                            break;
                        }
                    }
                }

                // featsRequested is set whenever the search ends, even when it comes back to the
                // same controller, so the shown feats are reloaded.
                featPlayerIndex = rb;
            }

            int LBTriggered = XBCInput.IsAnyoneTriggering("LB");
            int lb = featPlayerIndex;
            if (LBTriggered >= 0)
            {
                bool found = false;

                while (!found && SignedInGamer.SignedInGamers.Count > 0)
                {
                    // Adding 3 mod 4 steps back by one without going negative. For example, from
                    // controller 0, (0 + 3) % 4 = 3.
                    lb = (lb + 3) % 4;
                    foreach (SignedInGamer signedInGamer in SignedInGamer.SignedInGamers)
                    {
                        if (lb == featPlayerIndex || ((int)signedInGamer.PlayerIndex == lb && game.Storage.DoesPlayerDeviceExist(signedInGamer.Gamertag)))
                        {
                            featsRequested = true;
                            found = true;
                            break;
                        }
                    }
                }

                featPlayerIndex = lb;
            }
            #endregion
            return this;
        }

        /// <summary>
        /// Every change takes effect at once, so A and B both simply return to the title, and B
        /// undoes nothing.
        /// </summary>
        private IGameState DoOptions(GameTime gametime, int ATriggered, int BTriggered, int DownTriggered, int UpTriggered)
        {
            if (titleBouncingText.MoveEnded)
            {
                titleBouncingText.StartBouncingText("Options",
                    graphics.Viewport.TitleSafeArea.Center.X - 56,
                    game.OffsetY_TitleSafeAreaTop,
                    graphics.Viewport.TitleSafeArea.Center.X - ("Options".Length * 16),
                    game.OffsetY_TitleSafeAreaTop - 10,
                    1, 2,
                    Color.NavajoWhite, 400, 800, -1);
            }
            titleBouncingText.Update(gametime.ElapsedGameTime.TotalMilliseconds);

            // Only the prevTriggered controller can use this screen.
            if (ATriggered == prevTriggered)
            {
                screen = Screens.Title;
                titleBouncingText.Initialize(game, game.LargeModeNineFont);
                nameOfRequester = null;
            }
            else if (BTriggered == prevTriggered)
            {
                screen = Screens.Title;
                titleBouncingText.Initialize(game, game.LargeModeNineFont);
                nameOfRequester = null;
            }

            if (DownTriggered == prevTriggered)
            {
                optionslot ++;
                // optionslot steps through all five options with wraparound. Left and right then
                // cycle within that option's OptionModes list.
                optionslot %= game.Options.Length;
            }
            if (UpTriggered == prevTriggered)
            {
                // Up adds Length - 1 instead of subtracting, which keeps the value non-negative.
                // From Gold Mode (0), 0 + 4 = 4 mod 5 selects Effects.
                optionslot += game.Options.Length - 1;
                optionslot %= game.Options.Length;
            }

            if (XBCInput.IsRightPressed(prevTriggered, true))
            {
                game.Options[optionslot]++;
                // Right wraps within that option's modes. Gold Mode has two, so 1 + 1 = 2 mod 2
                // goes back to Normal.
                game.Options[optionslot] %= OptionModes[optionslot].Length;

                // Options 3 and 4 are the volumes. Any other option changes only the stored
                // setting.
                if (optionslot == 3)
                    ChangeMusicVolume();
                else if (optionslot == 4)
                    ChangeEffectsVolume();
            }
            if (XBCInput.IsLeftPressed(prevTriggered, true))
            {
                // Left adds Length - 1. Movement Mode on Off (0) becomes 0 + 3 = 3, Fast.
                game.Options[optionslot] += OptionModes[optionslot].Length - 1;
                game.Options[optionslot] %= OptionModes[optionslot].Length;

                if (optionslot == 3)
                    ChangeMusicVolume();
                else if (optionslot == 4)
                    ChangeEffectsVolume();
            }

            return this;
        }

        /// <summary>
        /// The levels Off/Low/Medium/High map to XACT "Effects Volume" values none/28/38/45. A test
        /// cue plays so the new level can be heard. Off leaves the global variable unchanged.
        /// </summary>
        private void ChangeEffectsVolume()
        {
            // Options[4] holds 0–3 from the Effects row. Any other value changes nothing.
            switch (game.Options[4])
            {
                case 0:
                    break;
                case 1:
                    game.AEngine.SetGlobalVariable("Effects Volume", 28);
                    // Cue 0 is the same one CueQuickEffect(0) plays on title cursor moves.
                    game.MenuESBank.PlayCue(game.MenuEffectList[0]);
                    break;
                case 2:
                    game.AEngine.SetGlobalVariable("Effects Volume", 38);
                    game.MenuESBank.PlayCue(game.MenuEffectList[0]);
                    break;
                case 3:
                    game.AEngine.SetGlobalVariable("Effects Volume", 45);
                    game.MenuESBank.PlayCue(game.MenuEffectList[0]);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Music levels map to "Music Volume" values 28/38/45. Pausing and then resuming the
        /// current track makes it pick up the new value. Off stops all five music cues immediately.
        /// </summary>
        private void ChangeMusicVolume()
        {
            // Turning music back on from Off only sets the volume. The cues stopped at Off are not
            // restarted here.
            switch (game.Options[3])
            {
                case 1:
                    game.AEngine.SetGlobalVariable("Music Volume", 28);
                    // For Low, Medium and High only slot 0 is refreshed, and only while it is
                    // playing. Off stops slots 0 to 4.
                    if (game.PlayingMusic[0] != null)
                        if (game.PlayingMusic[0].IsPlaying)
                        {
                            game.PlayingMusic[0].Pause();
                            game.PlayingMusic[0].Resume();
                        }
                    break;
                case 2:
                    game.AEngine.SetGlobalVariable("Music Volume", 38);
                    if (game.PlayingMusic[0] != null)
                        if (game.PlayingMusic[0].IsPlaying)
                        {
                            game.PlayingMusic[0].Pause();
                            game.PlayingMusic[0].Resume();
                        }
                    break;
                case 3:
                    game.AEngine.SetGlobalVariable("Music Volume", 45);
                    if (game.PlayingMusic[0] != null)
                        if (game.PlayingMusic[0].IsPlaying)
                        {
                            game.PlayingMusic[0].Pause();
                            game.PlayingMusic[0].Resume();
                        }
                    break;
                // The Off case leaves "Music Volume" at its last value, and the cues are stopped
                // instead.
                case 0:
                    //Stop all music playing
                    if (game.PlayingMusic[0] != null)
                        if (game.PlayingMusic[0].IsPlaying)
                            game.PlayingMusic[0].Stop(AudioStopOptions.Immediate);
                    if (game.PlayingMusic[1] != null)
                        if (game.PlayingMusic[1].IsPlaying)
                            game.PlayingMusic[1].Stop(AudioStopOptions.Immediate);
                    if (game.PlayingMusic[2] != null)
                        if (game.PlayingMusic[2].IsPlaying)
                            game.PlayingMusic[2].Stop(AudioStopOptions.Immediate);
                    if (game.PlayingMusic[3] != null)
                        if (game.PlayingMusic[3].IsPlaying)
                            game.PlayingMusic[3].Stop(AudioStopOptions.Immediate);
                    if (game.PlayingMusic[4] != null)
                        if (game.PlayingMusic[4].IsPlaying)
                            game.PlayingMusic[4].Stop(AudioStopOptions.Immediate);
                    break;
            }
        }

        /// <summary>
        /// The join screen's order is: the orbs move, UpdateJoinedProfiles seats players and loads
        /// stats, each seated controller's buttons are read, and finally Back can leave for the
        /// title.
        /// </summary>
        private IGameState DoJoin(GameTime gametime, int BackTriggered, int StartTriggered, int ATriggered, int BTriggered)
        {
            // The join-screen orbs rise at 0.1 px per millisecond and wrap 800 px down once they
            // pass -80.
            for (int i = 0; i < 5; i++)
            {
                // Movement scales with frame time. VelocityY is 0.1 px per ms, so a 16.7 ms frame
                // lifts each orb about 1.7 px.
                liftingOrbs[i].PosY -= liftingOrbs[i].VelocityY * (float)gametime.ElapsedGameTime.TotalMilliseconds;

                if (liftingOrbs[i].PosY < -80)
                    liftingOrbs[i].PosY += 800f;
            }

            // Profiles are updated first, so the seat count tested below includes this frame's
            // seat changes.
            UpdateJoinedProfiles(ATriggered, BTriggered);

            // Only seated controllers are read in this loop.
            foreach (int enumPlayer in XBCInput.PlayersList())
            {
                //ADD Ready Gamers Up
                if (StartTriggered == enumPlayer)
                {
                    nameOfRequester = null;
                    // A match can start with one seated player in Single, or with two in any mode.
                    if (XBCInput.PlayersList().Count == 1 && currentOption == TitleOptions.Single ||
                        XBCInput.PlayersList().Count == 2)
                    {
                        // Every seat is set to save at the end of the match, and the game-over
                        // input delay is armed.
                        for (int i = 0; i < XBCInput.PlayersList().Count; i++)
                        {
                            PollForSave[i] = true;
                            PollForStorage[i] = false;
                            gameoverCountdown = 2000;
                        }
                        deviceCheckCountdown = 300;
                        return states[GameState.Gameplay];
                    }
                }

                // Y cycles the single-player mode 0 → 1 → 2 → 0, which DrawJoinScreen shows as
                // Versus Computer, Death Dealer and Gold Rush.
                if (game.singlePlayer && XBCInput.IsActionTriggered(enumPlayer, "Y"))
                {
                    game.singlePlayerMode++;
                    game.singlePlayerMode %= 3;
                }

                if (XBCInput.IsActionTriggered(enumPlayer, "B"))
                {
                    // PlayersList holds only seated controllers, so B here comes from a seated
                    // player. Removing seat 0 also resets seat 1's picture.
                    if ((int)XBCInput.Player1 == enumPlayer)
                    {
                        XBCInput.RemovePlayer(enumPlayer);

                        player1StatsLoaded = false;
                        // The 1×1 textures mark both pictures as not fetched, so
                        // UpdateJoinedProfiles fetches them again.
                        profileSprites[0].SourceTexture = new Texture2D(graphics, 1, 1);
                        profileSprites[0].Initialize();
                        profileSprites[1].SourceTexture = new Texture2D(graphics, 1, 1);
                        profileSprites[1].Initialize();
                    }
                    if ((int)XBCInput.Player2 == enumPlayer)
                    {
                        XBCInput.RemovePlayer(enumPlayer);

                        player2StatsLoaded = false;
                        profileSprites[1].SourceTexture = new Texture2D(graphics, 1, 1);
                        profileSprites[1].Initialize();
                    }
                }

                // X toggles tutorial mode in single player. DrawJoinScreen shows a mark beside the
                // Tutorial Mode label while it is on.
                if (game.singlePlayer && XBCInput.IsActionTriggered(enumPlayer, "X"))
                    game.tutorialMode = !game.tutorialMode;

                // Left lowers the handicap and right raises it. Any seated controller may change
                // this shared value.
                if (XBCInput.IsActionTriggered(enumPlayer, "L") || XBCInput.IsActionTriggered(enumPlayer, "LSL"))
                {
                    // Handicap is kept within -2..2, which matches the five markers (versus) or
                    // difficulty labels (single) drawn by DrawJoinScreen.
                    game.Handicap--;
                    game.Handicap = Math.Max(-2, game.Handicap);
                }
                if (XBCInput.IsActionTriggered(enumPlayer, "R") || XBCInput.IsActionTriggered(enumPlayer, "LSR"))
                {
                    game.Handicap++;
                    game.Handicap = Math.Min(2, game.Handicap);
                }
            }

            // Back from any controller clears every seat and returns to the title.
            if (BackTriggered >= 0)
            {
                if (XBCInput.PlayersList().Count > 0)
                    XBCInput.RemovePlayer(-1);

                screen = Screens.Title;
                return this;
            }

            return this;
        }

        /// <summary>
        /// No cue plays while the effects option is Off. Audio failures are ignored, so a missing
        /// cue never interrupts the menu.
        /// </summary>
        void CueQuickEffect(int sound)
        {
            // The sound number indexes MenuEffectList. This class uses 0 for title moves, 1 when a
            // seat is filled and 2 when one is emptied.
            try
            {
                if (game.Options[4] != 0)
                {
                    game.MenuESBank.PlayCue(game.MenuEffectList[sound]);
                }
            }
            catch { }
        }

        /// <summary>
        /// Gameplay resources are freed, and memory is collected before the menu textures load
        /// again.
        /// </summary>
        public void CollectGameplayInitializeMenu()
        {
            ((Gameplay)states[GameState.Gameplay]).CollectResources();
            GC.Collect();
            InitializeObjects();
        }

        /// <summary>
        /// Runs every join frame in a fixed order: seat from A, drop seats whose profile changed,
        /// load stats, handle B, then fetch pictures. Each later step sees the seats as the earlier
        /// steps left them.
        /// </summary>
        private void UpdateJoinedProfiles(int ATriggered, int BTriggered)
        {
            // The controller whose press is acted on is the one that just pressed A. When nobody
            // pressed A, it is the one that last chose a title option.
            PlayerIndex controllingPlayer = (PlayerIndex)(ATriggered >= 0 ? ATriggered : prevTriggered);

            // When prevTriggered is already valid, it becomes -5 as soon as a seat is filled,
            // which makes it negative. While it is negative, the next A press sets it to that
            // controller's index plus the result: the index itself when nothing was seated, or
            // index - 5 (always negative, since the index is at most 3) when a seat was filled.
            if (prevTriggered >= 0)
                prevTriggered = (SetPlayerNameToGamerTag(controllingPlayer) == 0) ? prevTriggered : -5;
            else if (ATriggered >= 0)
                prevTriggered = ATriggered + SetPlayerNameToGamerTag(controllingPlayer);

            SignedInGamer gamer = null;

            // A seated gamertag that no longer matches the profile signed in on its controller has
            // signed out or changed. The seat is cleared so stats are never saved under the wrong
            // name. "Guest " (with the trailing space) is the name SeatPlayer gives guests, and
            // guests are skipped.
            if (!game.singlePlayer && XBCInput.Player2Name != "" && XBCInput.Player2Name != "Guest ")
            {
                gamer = GetGamerAtController(XBCInput.Player2);
                if (gamer == null || gamer.Gamertag != XBCInput.Player2Name)
                {
                    Unseat(XBCInput.Player2, 1);
                    player2StatsLoaded = false;
                    userCanceled = false;
                    shownAlready = false;
                }
            }

            if (XBCInput.Player1Name != "" && XBCInput.Player1Name != "Guest ")
            {
                gamer = GetGamerAtController(XBCInput.Player1);
                if (gamer == null || gamer.Gamertag != XBCInput.Player1Name)
                {
                    // Losing seat 0 also clears seat 1. Unseat(…, 0) removes every player, so seat
                    // 1 would be left without its input entry.
                    if (XBCInput.PlayersList().Count == 2)
                    {
                        Unseat(XBCInput.Player2, 1);
                        player2StatsLoaded = false;
                    }

                    Unseat(XBCInput.Player1, 0);
                    player1StatsLoaded = false;

                    userCanceled = false;
                    shownAlready = false;
                }
            }

            // Trial mode never touches storage. Feat counts are blanked and both seats are marked
            // loaded, so the join screen can start at once.
            if (Guide.IsTrialMode)
            {
                // FeatCounts holds one 40-entry array per seat, and in trial mode each seat gets
                // all zeroes.
                game.FeatCounts[0] = new int[40];
                player1StatsLoaded = true;

                if (!game.singlePlayer)
                {
                    game.FeatCounts[1] = new int[40];
                    player2StatsLoaded = true;
                }
                else
                {
                    // On a first run in single-player, the game opens in tutorial mode with
                    // handicap -1 and singlePlayerMode 0 (Versus Computer), whose computer sends
                    // the Death that tutorial message 2 waits for.
                    if (game.FirstTime && !game.tutorialMode)
                    {
                        game.tutorialMode = true;
                        game.Handicap = -1;
                        game.singlePlayerMode = 0;
                    }
                }
            }
            else
            {
                // Only one seat loads per frame: seat 1 waits until seat 0's stats are loaded,
                // because of the else-if below.
                if (!player1StatsLoaded && XBCInput.Player1Name != "" && XBCInput.Player1Name != "Guest ")
                {
                    // The device request uses message 3 if it turns into a confirmation.
                    if (!game.Storage.IsPlayerDeviceReady(XBCInput.Player1Name))
                    {
                        int result = GetStorageDevice(XBCInput.Player1Name, (int)XBCInput.Player1, 3);
                        if (result > 0)
                        {
                            // Stats are read into FeatCounts[0] by reference. If the read fails,
                            // the flag stays false and the load is tried again next frame.
                            player1StatsLoaded = game.Storage.GetPlayerStats(XBCInput.Player1Name, ref game.FeatCounts[0]);
                            if (player1StatsLoaded)
                            {
                                // Index 27 of the stored stats is kept as PlayerNumAreasCleared.
                                // The array is then replaced by a fresh 40-element one, so counts
                                // for this match start from zero.
                                PlayerNumAreasCleared[0] = game.FeatCounts[0][27];
                                game.FeatCounts[0] = new int[40];
                                game.myMenu = false;
                            }
                        }
                        else if (result < 0)
                        {
                            // -1 ends the device request, so blank counts are used and the seat is
                            // marked loaded so play can go on. On a first run this also switches
                            // on tutorial mode, here with singlePlayerMode 2.
                            game.FeatCounts[0] = new int[40];
                            player1StatsLoaded = true;
                            game.myMenu = false;
                            PlayerNumAreasCleared[0] = 0;
                            if (game.FirstTime && !game.tutorialMode)
                            {
                                game.tutorialMode = true;
                                game.Handicap = -1;
                                game.singlePlayerMode = 2;
                            }
                        }
                    }
                    else
                    {
                        // The device is already bound, so the previous FeatCounts array is reused.
                        // The try catches a null or short array, and in that case the
                        // areas-cleared count falls back to 0.
                        try 
                        { 
                            PlayerNumAreasCleared[0] = 
                                game.FeatCounts[0][27]; 
                        }
                        catch
                        {
                            PlayerNumAreasCleared[0] = 0;
                        }
                        game.FeatCounts[0] = new int[40];
                        game.myMenu = false;
                        player1StatsLoaded = true;
                    }
                }
                else if (!game.singlePlayer && !player2StatsLoaded && XBCInput.Player2Name != "" && XBCInput.Player2Name != "Guest ")
                {
                    // Seat 1 follows the same steps as seat 0, without the first-run tutorial
                    // setup.
                    if (!game.Storage.IsPlayerDeviceReady(XBCInput.Player2Name))
                    {
                        int result = GetStorageDevice(XBCInput.Player2Name, (int)XBCInput.Player2, 3);
                        if (result > 0)
                        {
                            player2StatsLoaded = game.Storage.GetPlayerStats(XBCInput.Player2Name, ref game.FeatCounts[1]);
                            if (player2StatsLoaded)
                            {
                                PlayerNumAreasCleared[1] = game.FeatCounts[1][27];
                                game.FeatCounts[1] = new int[40];
                                game.myMenu = false;
                            }
                        }
                        else if (result < 0)
                        {
                            game.FeatCounts[1] = new int[40];
                            player2StatsLoaded = true;
                            game.myMenu = false;
                            PlayerNumAreasCleared[1] = 0;
                        }
                    }
                    else
                    {
                        try
                        {
                            PlayerNumAreasCleared[1] =
                                game.FeatCounts[1][27];
                        }
                        catch
                        {
                            PlayerNumAreasCleared[1] = 0;
                        }
                        game.FeatCounts[1] = new int[40];
                        game.myMenu = false;
                        player2StatsLoaded = true;
                    }
                }
            }

            // B from the seat-0 player clears both seats. B from the seat-1 player clears only
            // seat 1. prevTriggered becomes -5, so the A press that follows is treated as new.
            if (BTriggered >= 0)
            {
                if ((int)XBCInput.Player1 == BTriggered)
                {
                    if (XBCInput.PlayersList().Count == 2)
                    {
                        Unseat(XBCInput.Player2, 1);
                        player2StatsLoaded = false;
                    }
                    prevTriggered = -5;

                    Unseat((PlayerIndex)BTriggered, 0);
                    player1StatsLoaded = false;
                    shownAlready = false;
                    userCanceled = false;
                }

                if (XBCInput.PlayersList().Count > 1)
                {
                    if ((int)XBCInput.Player2 == BTriggered)
                    {
                        Unseat((PlayerIndex)BTriggered, 1);
                        prevTriggered = -5;
                        player2StatsLoaded = false;
                        shownAlready = false;
                        userCanceled = false;
                    }
                }
            }

            // A 1-pixel-wide sprite marks a seat whose gamer picture has not been fetched yet. The
            // fetch is retried each frame until it succeeds.
            for (int i = 0; i < 2; i++)
            {
                //If profile picture location not found.
                if ((profileSprites[i]).Size.X == 1)
                {
                    // PlayerIndexNum returns a nullable index. Null means no controller is
                    // assigned to that seat.
                    gamer = XBCInput.PlayerIndexNum(i) != null ? GetGamerAtController((PlayerIndex)XBCInput.PlayerIndexNum(i)) : null;

                    // A picture can only come from a gamer signed in on that seat's controller.
                    if (gamer != null)
                    {
                        if (gamer.Gamertag == XBCInput.PlayerName(i))
                        {
                            try
                            {
                                // GetProfile can throw, for example when the profile cannot be
                                // read. The 1x1 placeholder is restored so the fetch is tried
                                // again next frame.
                                profileSprites[i].SourceTexture = gamer.GetProfile().GamerPicture;
                                profileSprites[i].Initialize();

                                // Seat 0 sits 200 px right of the safe area's left edge. Seat 1 is
                                // right-aligned 200 px inside the right edge using its own width,
                                // in line with the join screen's name positions.
                                profileSprites[i].PosX = i == 0 ? game.OffsetX_TitleSafeAreaLeft + 200 : (game.OffsetX_TitleSafeAreaRight - 200) - profileSprites[i].Width;
                                profileSprites[i].PosY = game.OffsetY_TitleSafeAreaTop + 130;
                            }
                            catch
                            {
                                profileSprites[i].SourceTexture = new Texture2D(graphics, 1, 1);
                            }
                        }
                        else if (XBCInput.PlayerName(i) == "Guest ")
                        {
                            // A guest seat whose controller now has a signed-in gamer gives
                            // prevTriggered to that controller and clears the seat's stats flag.
                            if (game.singlePlayer == true && i == 0)
                            {
                                prevTriggered = (int)XBCInput.Player1;
                                player1StatsLoaded = false;
                            }
                            if (!game.singlePlayer == true && i == 0)
                            {
                                prevTriggered = (int)XBCInput.Player1;
                                player1StatsLoaded = false;
                            }
                            if (!game.singlePlayer == true && i == 1)
                            {
                                prevTriggered = (int)XBCInput.Player2;
                                player2StatsLoaded = false;
                            }
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Seat 0 removes every player (RemovePlayer(-1)), while seat 1 removes only that
        /// controller. Any seat other than 0 or 1 is ignored before any sound plays.
        /// </summary>
        private void Unseat(PlayerIndex controllingPlayer, int seat)
        {
            // An out-of-range seat returns here, before any sound plays or any seat is touched.
            if (seat != 0 && seat != 1)
            {
                return;
            }

            CueQuickEffect(2);

            if (seat == 0)
                XBCInput.RemovePlayer(-1);
            else
                XBCInput.RemovePlayer((int)controllingPlayer);

            // The seat's picture goes back to the 1×1 placeholder, so it will be fetched again
            // when the seat is filled.
            profileSprites[seat].SourceTexture = new Texture2D(graphics, 1, 1);
            profileSprites[seat].Initialize();

            // The right-hand position is always taken from profileSprites[1]'s width, whichever
            // seat is being reset.
            profileSprites[seat].PosX = seat == 0 ? game.OffsetX_TitleSafeAreaLeft + 200 : (game.OffsetX_TitleSafeAreaRight - 200) - profileSprites[1].Width;
            profileSprites[seat].PosY = game.OffsetY_TitleSafeAreaTop + 130;
        }

        /// <summary>
        /// Purchase only runs in trial mode with a valid controller index. A gamer with purchase
        /// rights sees the marketplace. Everyone else, including a controller with nobody signed
        /// in, gets confirmation message 6.
        /// </summary>
        private void CheckGamePurchase(int YTriggered)
        {
            if (Guide.IsTrialMode && YTriggered >= 0)
            {
                game.myMenu = true;
                PlayerIndex player = (PlayerIndex)YTriggered;

                bool found = false;

                // The first signed-in gamer found on that controller decides between the
                // marketplace and the message.
                foreach (SignedInGamer signedInGamer in SignedInGamer.SignedInGamers)
                {
                    if (signedInGamer.PlayerIndex == player)
                    {
                        if(signedInGamer.Privileges.AllowPurchaseContent)
                            Guide.ShowMarketplace(player);
                        else
                            game.Storage.PollConfirmationReady(player, 6);
                        found = true;
                        break;
                    }
                }

                if (!found)
                    game.Storage.PollConfirmationReady(player, 6);
            }
        }

        /// <summary>
        /// Width 1 marks each picture as not yet fetched. UpdateJoinedProfiles checks for that
        /// width.
        /// </summary>
        private void ResetProfiles()
        {
            for (int i = 0; i < 2; i++)
            {
                profileSprites[i].SourceTexture = new Texture2D(graphics, 1, 1);
                // Width is set directly to 1, without calling Initialize, because the picture
                // checks look for that value.
                profileSprites[i].Width = 1;

            }
            // The guest flags are cleared, so players seated next start as non-guests and can
            // save.
            Guest = new bool[] { false, false };

            player1StatsLoaded = false;
            player2StatsLoaded = false;
            userCanceled = false;
        }

        /// <summary>
        /// Returns 1 once the storage device is ready and -1 once the follow-up confirmation prompt
        /// reports a positive result. It returns 0 while either step is still pending, so callers
        /// must poll it every frame. The message number is passed through to PollConfirmationReady
        /// unchanged.
        /// </summary>
        private int GetStorageDevice(string name, int controller, int message)
        {
            // A negative device result sets userCanceled, which switches later calls to the
            // confirmation prompt. A negative confirmation result clears it again, so the player
            // is asked for a device once more.
            if (!userCanceled)
            {
                // PollDeviceReady takes the gamertag and controller, and the sign of its result
                // gives the outcome.
                storageresult = game.Storage.PollDeviceReady(name, controller);

                if (storageresult > 0)
                {
                    return 1;
                }
                else if (storageresult < 0)
                {
                    userCanceled = true;
                }
            }
            else
            {
                storageresult = game.Storage.PollConfirmationReady(
                    (PlayerIndex)controller, message);
                if (storageresult < 0)
                {
                    userCanceled = false;
                }
                else if (storageresult > 0)
                {
                    return -1;
                }
            }

            return 0;
        }

        /// <summary>
        /// Returns -1 when the player cannot or will not sign in, and 0 while the sign-in guide is
        /// pending or showing. In trial mode the second call after the guide has been shown returns
        /// -1 at once, with no confirmation prompt.
        /// </summary>
        private int LogInProfile(int controller, int message)
        {
            //If guide not showing, ask to add players, sets the players as gamers in the background
            if (!Guide.IsVisible)
            {
                // shownAlready keeps the sign-in guide from reopening every frame. Callers reset
                // it when a seat changes, so the guide can be offered again.
                if (!shownAlready)
                {
                    game.myMenu = true;
                    // Shows one sign-in pane, not limited to online profiles.
                    Guide.ShowSignIn(1, false);
                    shownAlready = true;
                }
                else
                {
                    if (Guide.IsTrialMode)
                        return -1;

                    // Once the guide has closed, the confirmation with the given message is
                    // polled. A negative result offers the guide again; a positive one gives up
                    // with -1.
                    storageresult = game.Storage.PollConfirmationReady(
                        (PlayerIndex)controller, message);
                    if (storageresult < 0)
                    {
                        shownAlready = false;
                    }
                    else if (storageresult > 0)
                    {
                        game.myMenu = false;
                        return -1;
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// Returns -5 when a seat was filled this call and 0 otherwise. UpdateJoinedProfiles uses
        /// -5 to push prevTriggered negative, so the same press is not used to seat someone a
        /// second time.
        /// </summary>
        private int SetPlayerNameToGamerTag(PlayerIndex controllingPlayer)
        {
            // With no profile on this controller, the code may seat a guest, unless this is Single
            // and seat 0 is already filled. With a profile, seat 0 is filled first, and then seat
            // 1 outside Single.
            SignedInGamer gamer = GetGamerAtController(controllingPlayer);
            // As for a signed-in gamer, Single seats nobody in seat 1.
            if (gamer == null && (currentOption != TitleOptions.Single || XBCInput.Player1Name == ""))
            {
                // A controller already seated as a guest is not offered sign-in again.
                // PlayerNumber picks which seat's name to compare.
                if ((XBCInput.PlayerNumber((int)controllingPlayer) == 0 ? XBCInput.Player1Name : XBCInput.Player2Name) != "Guest ")
                {
                    int playerCount = XBCInput.PlayersList().Count;

                    // Message 2 is passed to the confirmation poll. Only a result of -1 from
                    // LogInProfile seats a guest.
                    if (LogInProfile((int)controllingPlayer, 2) < 0)
                    {
                        // The guest flag is indexed by how many players were seated before this
                        // one. With one player already seated, the guest becomes seat 1; with
                        // none, seat 0.
                        Guest[playerCount] = true;

                        if (playerCount == 1)
                        {
                            SeatPlayer(controllingPlayer, null, 1);
                            return -5;
                        }
                        else
                        {
                            SeatPlayer(controllingPlayer, null, 0);
                            shownAlready = false;
                            return -5;
                        }
                    }
                }
            }
            else if (XBCInput.Player1Name == "")
            {
                // This keeps one gamertag from holding both seats when the same profile presses A
                // on two controllers.
                if (XBCInput.Player2Name != gamer.Gamertag)
                {
                    // The first signed-in gamer to press A takes seat 0, and the sign-in guide can
                    // be offered again for the next seat.
                    SeatPlayer(controllingPlayer, gamer, 0);
                    shownAlready = false;
                    return -5;
                }
            }
            else if (currentOption != TitleOptions.Single && XBCInput.Player2Name == "" && XBCInput.Player1Name != gamer.Gamertag)
            {
                // Seat 1 takes a second, different gamer, and only outside Single.
                SeatPlayer(controllingPlayer, gamer, 1);
                return -5;
            }

            return 0;
        }

        /// <summary>
        /// The seat sound is cued before the range check, so even an out-of-range seat number makes
        /// a sound. A null gamer seats a guest named "Guest ", with the trailing space that other
        /// checks compare against.
        /// </summary>
        private void SeatPlayer(PlayerIndex controllingPlayer, SignedInGamer gamer, int seat)
        {
            CueQuickEffect(1);

            if (seat != 0 && seat != 1)
            {
                return;
            }

            if (seat == 0)
            {
                XBCInput.Player1 = controllingPlayer;
                XBCInput.Player1Name = gamer == null ? "Guest " : gamer.Gamertag;
            }
            else
            {
                XBCInput.Player2 = controllingPlayer;
                XBCInput.Player2Name = gamer == null ? "Guest " : gamer.Gamertag;
            }

            // The null gamer of a guest throws here on purpose. The catch puts the 1x1 placeholder
            // back in place.
            try
            {
                profileSprites[seat].SourceTexture = gamer.GetProfile().GamerPicture;
            }
            catch
            {
                profileSprites[seat].SourceTexture = new Texture2D(graphics, 1, 1);
            }

            profileSprites[seat].Initialize();

            profileSprites[seat].PosX = seat == 0 ? game.OffsetX_TitleSafeAreaLeft + 200 : (game.OffsetX_TitleSafeAreaRight - 200) - profileSprites[1].Width;
            profileSprites[seat].PosY = game.OffsetY_TitleSafeAreaTop + 130;
        }

        /// <summary>
        /// Returns the signed-in gamer on the given controller who has a non-empty gamertag, or
        /// null. The loop stops at the first gamer on that controller, even when that gamer's tag
        /// is empty.
        /// </summary>
        private SignedInGamer GetGamerAtController(PlayerIndex controllingPlayer)
        {
            SignedInGamer gamer = null;
            bool ControllingPlayerFound = false;

            int i = 0;
            // With no gamers signed in, the do-while is skipped, which avoids reading index 0 of
            // an empty collection.
            if (SignedInGamer.SignedInGamers.Count > 0)
                do
                {
                    gamer = SignedInGamer.SignedInGamers[i];
                    if (gamer != null && controllingPlayer == gamer.PlayerIndex)
                    {
                        if (gamer.Gamertag != "")
                        {
                            ControllingPlayerFound = true;
                            break;
                        }
                    }
                    
                    i++;
                } while (controllingPlayer != gamer.PlayerIndex && i < SignedInGamer.SignedInGamers.Count);

            if (!ControllingPlayerFound)
                return null;

            return gamer;
        }

        /// <summary>
        /// Draws only and changes no screen. Every path ends by putting back the viewport saved at
        /// the start, because DrawMenu leaves its own viewport set.
        /// </summary>
        public void Draw()
        {
            Viewport drawingView = graphics.Viewport;

            switch (screen)
            {
                case Screens.Title:

                    // The title waits for InitializeObjects, for example after CollectResources
                    // has freed its sprites.
                    if (!initialized)
                        return;

                    titlebg.Draw();

                    if (titlebombsmoke.Visible)
                        titlebombsmoke.Draw();

                    titlehorizon.Draw();

                    // The triggers of controller 0 move the sphere image: up to 800 px across and
                    // 350 px down. The shader receives these as fractions of 1280x720.
                    Vector2 u2v2offset = new Vector2(XBCInput.LeftTriggerValue(0) * 800, XBCInput.RightTriggerValue(0) * 350);

                    bulge.Parameters["u2x"].SetValue(u2v2offset.X / 1280);
                    bulge.Parameters["u2w"].SetValue(0);
                    bulge.Parameters["v2y"].SetValue(u2v2offset.Y / 720);
                    bulge.Parameters["v2h"].SetValue(0);

                    game.spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None);
                    // The effect starts after spriteBatch.Begin, and the batch ends while the pass
                    // is still active, because in Deferred mode sprites reach the device only at
                    // End.
                    bulge.Begin();
                    bulge.CurrentTechnique.Passes[0].Begin();
                    // The bulge shader samples the title background from texture slot 1.
                    game.GraphicsDevice.Textures[1] = titlebg.SourceTexture;
                    game.spriteBatch.Draw(titleSphereBack, u2v2offset, Color.White);
                    game.spriteBatch.End();
                    bulge.CurrentTechnique.Passes[0].End();
                    bulge.End();

                    titlerain.Draw();

                    DrawTitleScreen(drawingView);

                    break;

                case Screens.Feats:
                    DrawFeatsScreen(drawingView);
                    break;

                case Screens.Replay:
                    DrawGetReplayScreen(drawingView);
                    break;

                case Screens.GetStorageSlot:
                    DrawGetStorageSlotScreen(drawingView);
                    break;

                case Screens.Options:
                    DrawOptionsScreen(drawingView);
                    break;

                case Screens.Join:
                    join.Draw();
                    DrawJoinScreen(drawingView);
                    break;

                case Screens.GameOver:
                    // The game-over pages draw the gameplay state first and then their panel over
                    // it.
                    states[GameState.Gameplay].Draw();

                    if (!Guide.IsVisible)
                    {
                        // The summary page's panel is hidden while a guide is showing, while the
                        // stats and feats pages draw regardless.
                        DrawMenu(null, true, true, true);
                            DrawGameOverScreen();
                    }
                    break;

                case Screens.GameOver2:
                    states[GameState.Gameplay].Draw();

                    DrawMenu(null, true, true, true);
                        DrawGameOver2Screen();
                    break;

                case Screens.GameOver3:
                    states[GameState.Gameplay].Draw();

                    DrawMenu(null, true, true, true);
                        DrawGameOver3Screen();
                    break;

                case Screens.Help:
                    DrawHelp1Screen(drawingView);
                    break;

                case Screens.Help2:
                    DrawHelp2Screen(drawingView);
                    break;

                case Screens.Help3:
                    DrawHelp3Screen(drawingView);
                    break;

                case Screens.Credits:
                   DrawCreditsScreen(drawingView);
                    break;

                case Screens.Pause:
                    states[GameState.Gameplay].Draw();

                    Viewport pauseView = graphics.Viewport;

                    // The pause panel is 300×140 at 490,290, centred on 640,360.
                    pauseView.X = 490;
                    pauseView.Y = 290;
                    pauseView.Width = 300;
                    // In trial mode the pause panel is 25 px taller to make room for the Purchase
                    // row.
                    pauseView.Height = 140 + (Guide.IsTrialMode ? 25 : 0);

                    //Once the pause view is finished, then you can draw the title safe area back from onto the viewport
                    DrawPauseMenu(DrawMenu(pauseView, true, true, true));
                    break;

                case Screens.Controls:
                    states[GameState.Gameplay].Draw();

                    Viewport instructView = graphics.Viewport;

                    // The controls panel, 1064×616 at 108,52, is also centred on 640,360.
                    instructView.X = 108;
                    instructView.Y = 52;
                    instructView.Width = 1064;
                    instructView.Height = 616;

                    //Once the pause view is finished, then you can draw the title safe area back from onto the viewport
                    DrawMenu(instructView, true, true, true);
                    // DrawMenu leaves the viewport set to its panel. It is put back before the
                    // full-screen controls image is drawn.
                    graphics.Viewport = drawingView;
                    DrawControls();
                    break;

                case Screens.Volume:
                    states[GameState.Gameplay].Draw();

                    Viewport volumeView = graphics.Viewport;

                    // The volume panel, 300×170 at 490,275, is centred on 640,360 as well.
                    volumeView.X = 490;
                    volumeView.Y = 275;
                    volumeView.Width = 300;
                    volumeView.Height = 170;

                    //Once the pause view is finished, then you can draw the title safe area back from onto the viewport
                    DrawVolume(DrawMenu(volumeView, true, true, true));
                    break;

                case Screens.ExitConfirmation:
                    // The background darkens by one step per frame, down to 30 out of 255. The
                    // fade is reset to 255 each time one of these screens opens.
                    if (lottaorbsfade > 30)
                        lottaorbsfade--;

                    Color fader = new Color(lottaorbsfade, lottaorbsfade, lottaorbsfade);

                    game.spriteBatch.Begin();
                    // Only the title background and rain are drawn, both darkened by the fade.
                    game.spriteBatch.Draw(titlebg.SourceTexture, new Vector2(0, 0), fader);
                    game.spriteBatch.Draw(titlerain.SourceTexture, new Vector2(0, 0), fader);
                    game.spriteBatch.End();

                    DrawMenu(null, true, true, true);
                    DrawExitConfirmation();
                    break;
            }
            // Puts back the full viewport captured at the start of Draw.
            graphics.Viewport = drawingView;
        }

        /// <summary>
        /// Coordinates are relative to the 300-px panel viewport, so x = 150 is its centre. The
        /// labels sit at y 25, 75 and 125, and the music and effects values sit under their labels
        /// at 45 and 95.
        /// </summary>
        private void DrawVolume(Viewport tempView)
        {
            boldFont.TextColor = optionslot == 0 ? Color.Yellow : Color.White;
            boldFont.DrawText("Music", 150 - (int)(game.ModeNineBFont.MeasureString("Music").X / 2), 25);
            boldFont.TextColor = optionslot == 1 ? Color.Yellow : Color.White;
            boldFont.DrawText("Effects", 150 - (int)(game.ModeNineBFont.MeasureString("Effects").X / 2), 75);
            boldFont.TextColor = optionslot == 2 ? Color.Yellow : Color.White;
            boldFont.DrawText("Exit", 150 - (int)(game.ModeNineBFont.MeasureString("Exit").X / 2), 125);

            // i runs over options 3 and 4, and each row's y is 50·(i - 3) + 45.
            for (int i = 3; i < game.Options.Length; i++)
            {
                // Only the selected volume row is drawn with arrows. Its "<  >" uses blanks the
                // length of the label, so the arrows frame the NavajoWhite text drawn at the same
                // spot.
                if (i == optionslot + 3)
                {
                    boldFont.TextColor = Color.NavajoWhite;
                    boldFont.DrawText(" " + OptionModes[i][game.Options[i]] + " ",
                        150 - (int)(game.ModeNineBFont.MeasureString("<" + OptionModes[i][game.Options[i]] + ">").X / 2),
                        50 * (i - 3) + 45);

                    boldFont.TextColor = Color.White;

                    // The run of blanks is cut to the length of the label. The labels must stay no
                    // longer than that 39-space string.
                    boldFont.DrawText("<" + "                                       ".Substring(0,OptionModes[i][game.Options[i]].Length) + ">",
                        150 - (int)(game.ModeNineBFont.MeasureString("<" + OptionModes[i][game.Options[i]] + ">").X / 2),
                        50 * (i - 3) + 45);
                }
                else
                {
                    gameFont.TextColor = Color.White;
                    gameFont.DrawText(OptionModes[i][game.Options[i]],
                        150 - (int)(game.ModeNineFont.MeasureString(OptionModes[i][game.Options[i]]).X / 2),
                        50 * (i - 3) + 45);
                }
            }
        }

        /// <summary>
        /// Credits drawn on the faded orbs background: a bouncing heading, fixed name lines and one
        /// rotating sound-credit line.
        /// </summary>
        private void DrawCreditsScreen(Viewport curView)
        {
            if (lottaorbsfade > 30)
                lottaorbsfade--;

            Color fader = new Color(lottaorbsfade, lottaorbsfade, lottaorbsfade);

            game.spriteBatch.Begin();
            game.spriteBatch.Draw(lottaorbs, new Vector2(0, 0), fader);
            game.spriteBatch.End();

            titleBouncingText.Draw();

            gameFont.TextColor = Color.NavajoWhite;

            // Each credit line is padded with spaces and printed as its first 60 characters.
            String k = "Dana Whitfield                                                                 ";
            String b = "Sam Ortega     Title Track - VEXIL                                             ";
            String e = "Lee Harwood                                                                    ";
            String[] o = new String[8];
            o[0] = "          sound74                   www.pacdv.com                              ";
            o[1] = "          fire-1                    www.pacdv.com                              ";
            o[2] = "          boiling-water-2           www.pacdv.com                              ";
            o[3] = "          water-drop-1              www.pacdv.com                              ";
            o[4] = "   Lumenfox  demented-Lumenfox-7786   www.flashkit.com                         ";
            o[5] = "   zPak      Explode-zPak_Inc-7833    www.flashkit.com                         ";
            o[6] = "   grovelux  Gust-grovelux-8401       www.flashkit.com                         ";
            o[7] = "        Explosio-Public_d-174       www.flashkit.com                           ";

            // Every 80 frames, the sound credit line moves to the next of the eight entries.
            TextHelper.TextCounter++;
            if (TextHelper.TextCounter > 79)
            {
                TextHelper.TextCounter = 0;
                otherscount++;
                otherscount %= 8;
            }

            // Each line is centred by measuring the shorter, unpadded text and then printing the
            // padded 60-character version from that point.
            TextHelper.CursorLocation = new Vector2(curView.TitleSafeArea.Center.X - (int)(game.LargeModeNineFont.MeasureString("Dana Whitfield").X / 2), 150);
            largeFont.Print(k.Substring(0, 60));

            TextHelper.CursorLocation = new Vector2(curView.TitleSafeArea.Center.X - (int)(game.LargeModeNineFont.MeasureString("Dana Whitfield").X / 2), 270);
            largeFont.Print(k.Substring(0, 60));

            TextHelper.CursorLocation = new Vector2(curView.TitleSafeArea.Center.X - (int)(game.LargeModeNineFont.MeasureString("Lee Harwood").X / 2), 300);
            largeFont.Print(e.Substring(0, 60));

            TextHelper.CursorLocation = new Vector2(curView.TitleSafeArea.Center.X - (int)(game.LargeModeNineFont.MeasureString("Sam Ortega     Title Track - VEXIL").X / 2), 410);
            largeFont.Print(b.Substring(0, 60));

            TextHelper.CursorLocation = new Vector2(curView.TitleSafeArea.Center.X - (int)(game.LargeModeNineFont.MeasureString("Dana Whitfield").X / 2), 440);
            largeFont.Print(k.Substring(0, 60));

            // The rotating line is centred on the width of 60 spaces.
            TextHelper.CursorLocation = new Vector2(curView.TitleSafeArea.Center.X - (int)(game.LargeModeNineFont.MeasureString("                                                            ").X / 2), 470);
            largeFont.Print(o[otherscount].Substring(0, 60));

            gameFont.TextColor = Color.White;

            largeFont.DrawText("Programming, Game Idea", curView.TitleSafeArea.Center.X - (int)(game.LargeModeNineFont.MeasureString("Programming, Game Idea").X / 2), 120);
            largeFont.DrawText("Gameplay, Art Design, Play Testing", curView.TitleSafeArea.Center.X - (int)(game.LargeModeNineFont.MeasureString("Programming, Game Idea, Sound Trac").X / 2), 240);
            largeFont.DrawText("Audio/Sound Effects", curView.TitleSafeArea.Center.X - (int)(game.LargeModeNineFont.MeasureString("Audio/Sound Effects").X / 2), 380);

            // OK is drawn with a button glyph above it, in the bottom-left of the safe area.
            gameFont.DrawText("     OK", game.OffsetX_TitleSafeAreaLeft, game.OffsetY_TitleSafeAreaBottom - 20);
            buttonFont.DrawText("'", game.OffsetX_TitleSafeAreaLeft, game.OffsetY_TitleSafeAreaBottom - 45, 0.4f, 0.4f, false);
        }

        /// <summary>
        /// The second help page is text that TextCounter reveals a slice at a time. The handler
        /// that opens the page resets the counter.
        /// </summary>
        private void DrawHelp2Screen(Viewport curView)
        {
            if (lottaorbsfade > 30)
                lottaorbsfade--;

            Color fader = new Color(lottaorbsfade, lottaorbsfade, lottaorbsfade);

            game.spriteBatch.Begin();
            game.spriteBatch.Draw(lottaorbs, new Vector2(0, 0), fader);
            game.spriteBatch.End();

            gameFont.TextColor = Color.NavajoWhite;

            String a = "Gameplay:                                                                                           \r\n" +
                       "      Place falling pieces so that they align with already fallen orbs to clear them.  9 or         \r\n" +
                       "      more orbs of the same element are required to initialize a clear.  Once a clear is            \r\n" +
                       "      started the orbs will break and react with other nearby orbs working to clear them as         \r\n" +
                       "      well.  How they react with other nearby orbs depends on the type of element cleared.          \r\n" +
                       "                                                                                                    \r\n" +
                       "      As you and your opponent clear areas, the level will increase, increasing the speed at        \r\n" +
                       "      which pieces fall.                                                                            \r\n" +
                       "                                                                                                    \r\n" +
                       "      To get gold you place pieces and clear areas. You get 1 gold per piece you place and          \r\n" +
                       "      larger clears give you exponentially larger gold (to a certain point.)                        \r\n" +
                       "                                                                                                    \r\n" +
                       "      You can buy pieces containing 4 orbs of a certain element by holding down the right           \r\n" +
                       "      trigger and the corresponding button.  When you buy a piece, if a random piece is in          \r\n" +
                       "      the queue, it will overwrite the current piece retaining the shape.  However when you         \r\n" +
                       "      buy a piece with other purchased pieces queued you shift those pieces knocking them out       \r\n" +
                       "      of the queue if it is full.                                                                   \r\n" +
                       "                                                                                                    \r\n" +
                       "Elements:                                                                                           \r\n" +
                       "      Fire  =  5 Gold - Burns orbs directly above                                                   \r\n" +
                       "      Water =  5 Gold - Pushes down all orbs below                                                  \r\n" +
                       "      Acid  = 10 Gold - Corrodes through orbs directly below                                        \r\n" +
                       "      Quake = 20 Gold - Shakes down all orbs and pushes the bottom row out                          \r\n" +
                       "      Bomb  = 40 Gold - Explodes all nearby orbs and chain with other nearby bombs                  \r\n" +
                       "      Death = 20 Gold - Drops a hard to clear piece on the opponent                                 \r\n" +
                       "                                                                                                    \r\n" +
                       "                                                                                                    ";

            // Help text appears 100 characters per frame, up to 2600, so the whole page is shown
            // after about 26 frames. TextCounter must not exceed the string's length, or Substring
            // throws.
            if (TextHelper.TextCounter < 2600)
                TextHelper.TextCounter += 100;

            TextHelper.CursorLocation = new Vector2(game.OffsetX_TitleSafeAreaLeft, game.OffsetY_TitleSafeAreaTop + 20);
            // Print starts from the cursor location set just above.
            gameFont.Print(a.Substring(0, TextHelper.TextCounter));

            gameFont.TextColor = Color.White;

            titleBouncingText.Draw();
            gameFont.DrawText("     More", game.OffsetX_TitleSafeAreaLeft, game.OffsetY_TitleSafeAreaBottom - 60);
            gameFont.DrawText("     Back", game.OffsetX_TitleSafeAreaLeft, game.OffsetY_TitleSafeAreaBottom - 20);
            buttonFont.DrawText("'", game.OffsetX_TitleSafeAreaLeft, game.OffsetY_TitleSafeAreaBottom - 85, 0.4f, 0.4f, false);
            buttonFont.DrawText(")", game.OffsetX_TitleSafeAreaLeft, game.OffsetY_TitleSafeAreaBottom - 45, 0.4f, 0.4f, false);
        }

        /// <summary>
        /// The third help page, built the same way as the second.
        /// </summary>
        private void DrawHelp3Screen(Viewport curView)
        {
            if (lottaorbsfade > 30)
                lottaorbsfade--;

            Color fader = new Color(lottaorbsfade, lottaorbsfade, lottaorbsfade);

            game.spriteBatch.Begin();
            game.spriteBatch.Draw(lottaorbs, new Vector2(0, 0), fader);
            game.spriteBatch.End();

            gameFont.TextColor = Color.NavajoWhite;

            String a = "Greed Effect:                                                                                       \r\n" +
                        "      If you buy more than 5 pieces in a row without letting a random element piece drop a          \r\n" +
                        "      player goes into Greed Effect.  This effect doubles the cost of all elements, and each        \r\n" +
                        "      succesive 5 pieces bought will again double the costs.  To get out of Greed Effect,           \r\n" +
                        "      simply stop buying, clear your queue, and let a random piece drop.  There is a counter        \r\n" +
                        "      for Greed Effect at the top of the screen.                                                    \r\n" +
                        "                                                                                                    \r\n" +
                        "Death Piece:                                                                                        \r\n" +
                        "      The Death piece is special in that it is forced on the opponent, making it harder to          \r\n" +
                        "      keep the field clear.  If your opponent gets into Greed Effect you can buy Death pieces       \r\n" +
                        "      to try to keep the pressure on.  This works toward your Greed Effect as well, so be           \r\n" +
                        "      careful.  There are a few other issues to worry about as the buyer too.  Each Death piece     \r\n" +
                        "      in the opponent's queue doubles the cost of buying another Death piece.  Also, as another     \r\n" +
                        "      balance to prevent locking an opponent out, each successive Death piece you force to drop     \r\n" +
                        "      gives an extra gold to him or her when placed.  There is a Death counter for this also.       \r\n" +
                        "                                                                                                    \r\n" +
                        "Handicap/Difficulty:                                                                                \r\n" +
                        "      The handicap of 1 benefits a player in the following ways.                                    \r\n" +
                        "       - 1 extra gold per placed piece                                                              \r\n" +
                        "       - Instead of 5 pieces per Greed Effect increase, it becomes 7                                \r\n" +
                        "      The handicap of 2 benefits a player in the following ways.                                    \r\n" +
                        "       - The benefits above                                                                         \r\n" +
                        "       - The handicapped player gets an extra 1 orb on clears                                       \r\n" +
                        "       - Other player gets reduced by 1 orb on clears                                               \r\n" +
                        "       - The handicapped player gets reduced rate of piece fall by 1 level                          \r\n" +
                        "       - Other player gets increased rate of piece fall by 1 level                                  \r\n" +
                        "                                                                                                    \r\n" +
                        "                                                                                                    ";

            // This page reveals its text up to 2700 characters.
            if (TextHelper.TextCounter < 2700)
                TextHelper.TextCounter += 100;

            TextHelper.CursorLocation = new Vector2(game.OffsetX_TitleSafeAreaLeft, game.OffsetY_TitleSafeAreaTop + 20);
            gameFont.Print(a.Substring(0, TextHelper.TextCounter));

            gameFont.TextColor = Color.White;

            titleBouncingText.Draw();
            gameFont.DrawText("     More", game.OffsetX_TitleSafeAreaLeft, game.OffsetY_TitleSafeAreaBottom - 60);
            gameFont.DrawText("     Back", game.OffsetX_TitleSafeAreaLeft, game.OffsetY_TitleSafeAreaBottom - 20);
            buttonFont.DrawText("'", game.OffsetX_TitleSafeAreaLeft, game.OffsetY_TitleSafeAreaBottom - 85, 0.4f, 0.4f, false);
            buttonFont.DrawText(")", game.OffsetX_TitleSafeAreaLeft, game.OffsetY_TitleSafeAreaBottom - 45, 0.4f, 0.4f, false);
        }

        /// <summary>
        /// The first help page: the controls image with a More prompt added over it.
        /// </summary>
        private void DrawHelp1Screen(Viewport curView)
        {
            if (lottaorbsfade > 30)
                lottaorbsfade--;

            Color fader = new Color(lottaorbsfade, lottaorbsfade, lottaorbsfade);

            game.spriteBatch.Begin();
            game.spriteBatch.Draw(lottaorbs, new Vector2(0, 0), fader);
            game.spriteBatch.End();

            gameFont.TextColor = Color.White;

            // DrawControls also draws the Back prompt for this page.
            DrawControls();

            titleBouncingText.Draw();
            gameFont.DrawText("     More", game.OffsetX_TitleSafeAreaLeft, game.OffsetY_TitleSafeAreaBottom - 60);
            buttonFont.DrawText("'", game.OffsetX_TitleSafeAreaLeft, game.OffsetY_TitleSafeAreaBottom - 88, 0.4f, 0.4f, false);
        }

        /// <summary>
        /// Draws the controls image at the top-left in its own batch, then the Back prompt.
        /// </summary>
        private void DrawControls()
        {
            game.spriteBatch.Begin();
            game.spriteBatch.Draw(controls, new Vector2(0, 0), Color.White);
            game.spriteBatch.End();

            gameFont.DrawText("     Back", game.OffsetX_TitleSafeAreaLeft, game.OffsetY_TitleSafeAreaBottom - 20);
            buttonFont.DrawText(")", game.OffsetX_TitleSafeAreaLeft, game.OffsetY_TitleSafeAreaBottom - 48, 0.4f, 0.4f, false);
        }

        /// <summary>
        /// Draws the logo and every title entry except the selected one, which the bouncing label
        /// draws instead.
        /// </summary>
        private void DrawTitleScreen(Viewport curView)
        {
            game.spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None);
            // The logo is drawn at half scale from its own position.
            game.spriteBatch.Draw(title.SourceTexture,
                new Vector2(title.PosX, title.PosY), null, Color.White,
                0f, new Vector2(0f, 0f), 0.5f, SpriteEffects.None, 0f);
            game.spriteBatch.End();

            game.spriteBatch.Begin();

            // Each entry is drawn plainly unless it is selected, in which case the bouncing text
            // draws it instead. Rows are 25 px apart, in enum order.
            if (Guide.IsTrialMode && optionsGamecurrentOption != TitleOptions.Purchase)
                game.spriteBatch.DrawString(game.LargeModeNineFont, "Purchase", new Vector2(graphics.Viewport.TitleSafeArea.Center.X - 56, graphics.Viewport.TitleSafeArea.Center.Y - 15),
                    Color.White);
            // The x offsets are 7 px per letter, for example -49 for Options. That is the bouncing
            // label's starting x, so the label takes the entry's place when it is selected.
            if (optionsGamecurrentOption != TitleOptions.Single)
                game.spriteBatch.DrawString(game.LargeModeNineFont, "Single", new Vector2(graphics.Viewport.TitleSafeArea.Center.X - 42, graphics.Viewport.TitleSafeArea.Center.Y + 25 - 15),
                    Color.White);
            if (optionsGamecurrentOption != TitleOptions.Versus)
                game.spriteBatch.DrawString(game.LargeModeNineFont, "Versus", new Vector2(graphics.Viewport.TitleSafeArea.Center.X - 42, graphics.Viewport.TitleSafeArea.Center.Y + 50 - 15),
                    Color.White);
            if (optionsGamecurrentOption != TitleOptions.Feats)
                game.spriteBatch.DrawString(game.LargeModeNineFont, "Feats", new Vector2(graphics.Viewport.TitleSafeArea.Center.X - 35, graphics.Viewport.TitleSafeArea.Center.Y + 75 - 15),
                    Color.White);
            if (optionsGamecurrentOption != TitleOptions.Options)
                game.spriteBatch.DrawString(game.LargeModeNineFont, "Options", new Vector2(graphics.Viewport.TitleSafeArea.Center.X - 49, graphics.Viewport.TitleSafeArea.Center.Y + 100 - 15),
                    Color.White);
            if (optionsGamecurrentOption != TitleOptions.Help)
                game.spriteBatch.DrawString(game.LargeModeNineFont, "Help", new Vector2(graphics.Viewport.TitleSafeArea.Center.X - 28, graphics.Viewport.TitleSafeArea.Center.Y + 125 - 15),
                    Color.White);
            if (optionsGamecurrentOption != TitleOptions.Credits)
                game.spriteBatch.DrawString(game.LargeModeNineFont, "Credits", new Vector2(graphics.Viewport.TitleSafeArea.Center.X - 49, graphics.Viewport.TitleSafeArea.Center.Y + 150 - 15),
                    Color.White);
            if (optionsGamecurrentOption != TitleOptions.Exit)
                game.spriteBatch.DrawString(game.LargeModeNineFont, "Exit", new Vector2(graphics.Viewport.TitleSafeArea.Center.X - 28, graphics.Viewport.TitleSafeArea.Center.Y + 175 - 15),
                    Color.White);

            game.spriteBatch.End();

            // A null Text skips the label.
            if (titleBouncingText.Text != null)
                titleBouncingText.Draw();
        }

        /// <summary>
        /// When stats are loaded, this screen shows the gamertag, the stats column, the feats
        /// column with the selected feat's description, and the high-score table for the chosen
        /// mode. Otherwise it shows a no-stats notice.
        /// </summary>
        private void DrawFeatsScreen(Viewport curView)
        {
            // The Feats background stops fading at 40 rather than 30.
            if (lottaorbsfade > 40)
                lottaorbsfade--;

            Color fader = new Color(lottaorbsfade, lottaorbsfade, lottaorbsfade);

            game.spriteBatch.Begin();
            game.spriteBatch.Draw(lottaorbs, new Vector2(0, 0), fader);
            game.spriteBatch.End();

            titleBouncingText.Draw();

            if (featsLoaded)
            {
                boldFont.TextColor = Color.White;
                boldFont.DrawText(nameOfRequester, game.OffsetX_TitleSafeAreaLeft + 52, game.OffsetY_TitleSafeAreaTop);

                boldFont.TextColor = Color.Yellow;
                boldFont.DrawText("Stats:", game.OffsetX_TitleSafeAreaLeft, game.OffsetY_TitleSafeAreaTop + 40);
                // Stats take indices 20 onwards of featCounts, and feats take 0..TotalFeats-1.
                // Both rows are 20 px high.
                for (int i = 20; i < 20 + featMan.TotalStats; i++)
                {
                    // Stat row i is drawn at (i - 17)·20, so index 20 lands at 60, level with feat
                    // 0 at (0 + 3)·20.
                    gameFont.DrawText(featMan.GetFeatTitle(i), game.OffsetX_TitleSafeAreaLeft, game.OffsetY_TitleSafeAreaTop + (i - 17) * 20);
                    gameFont.DrawText(featCounts[i].ToString(), game.OffsetX_TitleSafeAreaLeft + 180, game.OffsetY_TitleSafeAreaTop + (i - 17) * 20);
                }

                boldFont.DrawText("Feats:  (Versus Only)", game.OffsetX_TitleSafeAreaLeft + 340, game.OffsetY_TitleSafeAreaTop + 40);
                gameFont.TextColor = Color.White;
                for (int i = 0; i < featMan.TotalFeats; i++)
                {
                    // The selected feat gets a marker and bold NavajoWhite text.
                    if (featOpt == i)
                    {
                        gameFont.DrawText(">>", game.OffsetX_TitleSafeAreaLeft + 300, game.OffsetY_TitleSafeAreaTop + (i + 3) * 20);

                        boldFont.TextColor = Color.NavajoWhite;
                        boldFont.DrawText(featMan.GetFeatTitle(i), game.OffsetX_TitleSafeAreaLeft + 340, game.OffsetY_TitleSafeAreaTop + (i + 3) * 20);
                        boldFont.DrawText(featCounts[i].ToString(), game.OffsetX_TitleSafeAreaLeft + 620, game.OffsetY_TitleSafeAreaTop + (i + 3) * 20);
                    }
                    else
                    {
                        gameFont.DrawText(featMan.GetFeatTitle(i), game.OffsetX_TitleSafeAreaLeft + 340, game.OffsetY_TitleSafeAreaTop + (i + 3) * 20);
                        gameFont.DrawText(featCounts[i].ToString(), game.OffsetX_TitleSafeAreaLeft + 620, game.OffsetY_TitleSafeAreaTop + (i + 3) * 20);
                    }
                }

                // The description of the selected feat goes below the lists.
                gameFont.DrawText(featMan.GetFeatDescription(featOpt), game.OffsetX_TitleSafeAreaLeft + 300, game.OffsetY_TitleSafeAreaTop + 380);

                boldFont.TextColor = Color.Yellow;

                // Modes 1–3 have their own labels. Mode 0, and any other value, falls to Versus.
                switch (vsSingleModeOpt)
                {
                    case 1:

                        boldFont.DrawText("Versus Computer", game.OffsetX_TitleSafeAreaLeft + 800, game.OffsetY_TitleSafeAreaTop + 40);
                        boldFont.TextColor = Color.White;
                        boldFont.DrawText("<                 >  Score", game.OffsetX_TitleSafeAreaLeft + 775, game.OffsetY_TitleSafeAreaTop + 40);

                        break;

                    case 2:

                        boldFont.DrawText("Death Dealer", game.OffsetX_TitleSafeAreaLeft + 800, game.OffsetY_TitleSafeAreaTop + 40);
                        boldFont.TextColor = Color.White;
                        boldFont.DrawText("<              >  Pieces", game.OffsetX_TitleSafeAreaLeft + 775, game.OffsetY_TitleSafeAreaTop + 40);

                        break;

                    case 3:

                        boldFont.DrawText("Gold Rush", game.OffsetX_TitleSafeAreaLeft + 800, game.OffsetY_TitleSafeAreaTop + 40);
                        boldFont.TextColor = Color.White;
                        boldFont.DrawText("<           >  Gold", game.OffsetX_TitleSafeAreaLeft + 775, game.OffsetY_TitleSafeAreaTop + 40);

                        break;

                    default:

                        boldFont.DrawText("Versus", game.OffsetX_TitleSafeAreaLeft + 800, game.OffsetY_TitleSafeAreaTop + 40);
                        boldFont.TextColor = Color.White;
                        boldFont.DrawText("<        >  Score", game.OffsetX_TitleSafeAreaLeft + 775, game.OffsetY_TitleSafeAreaTop + 40);

                        break;
                }

                gameFont.TextColor = Color.NavajoWhite;
                // The group headers sit 120 px apart (60, 180, 300, 420). That matches the five
                // 20-px rows plus the 20-px gap of each score group below.
                gameFont.DrawText(OptionModes[0][0] + " / " + OptionModes[1][0], game.OffsetX_TitleSafeAreaLeft + 800, game.OffsetY_TitleSafeAreaTop + 60);
                gameFont.DrawText(OptionModes[0][0] + " / " + OptionModes[1][1], game.OffsetX_TitleSafeAreaLeft + 800, game.OffsetY_TitleSafeAreaTop + 180);
                gameFont.DrawText("Easy / " + OptionModes[1][0], game.OffsetX_TitleSafeAreaLeft + 800, game.OffsetY_TitleSafeAreaTop + 300);
                gameFont.DrawText("Easy / " + OptionModes[1][1], game.OffsetX_TitleSafeAreaLeft + 800, game.OffsetY_TitleSafeAreaTop + 420);

                gameFont.TextColor = Color.White;
                string[] scoreDesc = {" Cozy: ", " Easy: ", " Even: ", " Hard: ", " Grim: ", };
                // highest holds 20 values: 4 groups (gold/speed combinations) of 5 difficulties.
                // Item mod2 + 5·mod1 is drawn with an extra 20 px gap after each group.
                for (int mod1 = 0; mod1 < 4; mod1++)
                {
                    for (int mod2 = 0; mod2 < 5; mod2++)
                    {
                        gameFont.DrawText(scoreDesc[mod2] + highest[mod2 + (mod1 * 5)].ToString(),
                            game.OffsetX_TitleSafeAreaLeft + 800,
                            game.OffsetY_TitleSafeAreaTop + ((mod2 + (mod1 * 5)) * 20) + (mod1 * 20) + 80);
                    }
                }

                // Button glyphs go before the gamertag and just past its measured width.
                buttonFont.DrawText("*", game.OffsetX_TitleSafeAreaLeft, game.OffsetY_TitleSafeAreaTop - 10, 0.18f, 0.18f, false);
                buttonFont.DrawText("-", game.OffsetX_TitleSafeAreaLeft + (int)game.ModeNineBFont.MeasureString(nameOfRequester).X + 64, game.OffsetY_TitleSafeAreaTop - 10, 0.18f, 0.18f, false);
            }
            else if (!featsRequested)
            {
                gameFont.TextColor = Color.White;
                gameFont.DrawText("No Stats Found.", game.OffsetX_TitleSafeAreaLeft * 2, game.OffsetY_TitleSafeAreaBottom * 2);
            }

            // Trial mode swaps the storage hint for a purchase hint.
            if (Guide.IsTrialMode)
                gameFont.DrawText("     Purchase to Save and View Stats.", game.OffsetX_TitleSafeAreaLeft, game.OffsetY_TitleSafeAreaBottom - 60);
            else
                gameFont.DrawText("     Choose New Storage Device", game.OffsetX_TitleSafeAreaLeft, game.OffsetY_TitleSafeAreaBottom - 60);

            gameFont.DrawText("     OK", game.OffsetX_TitleSafeAreaLeft, game.OffsetY_TitleSafeAreaBottom - 20);
            buttonFont.DrawText("(", game.OffsetX_TitleSafeAreaLeft, game.OffsetY_TitleSafeAreaBottom - 85, 0.4f, 0.4f, false);
            buttonFont.DrawText("'", game.OffsetX_TitleSafeAreaLeft, game.OffsetY_TitleSafeAreaBottom - 45, 0.4f, 0.4f, false);
        }

        private void DrawGetReplayScreen(Viewport curView)
        {
            return;
        }

        private void DrawGetStorageSlotScreen(Viewport curView)
        {
            return;
        }

        /// <summary>
        /// Five labelled rows 80 px apart, each with its choices below it and the chosen one
        /// highlighted.
        /// </summary>
        private void DrawOptionsScreen(Viewport curView)
        {
            if (lottaorbsfade > 30)
                lottaorbsfade--;

            Color fader = new Color(lottaorbsfade, lottaorbsfade, lottaorbsfade);

            game.spriteBatch.Begin();
            game.spriteBatch.Draw(lottaorbs, new Vector2(0, 0), fader);
            game.spriteBatch.End();

            titleBouncingText.Draw();

            boldFont.TextColor = optionslot == 0 ? Color.NavajoWhite : Color.White;
            // Label rows sit at top + 70 + 80·i, and their choices at top + 100 + 80·i.
            boldFont.DrawText("Gold Mode", curView.TitleSafeArea.Center.X - (int)(game.LargeModeNineFont.MeasureString("Gold Mode").X / 2), game.OffsetY_TitleSafeAreaTop + 70);
            boldFont.TextColor = optionslot == 1 ? Color.NavajoWhite : Color.White;
            boldFont.DrawText("Speed Mode", curView.TitleSafeArea.Center.X - (int)(game.LargeModeNineFont.MeasureString("Speed Mode").X / 2), game.OffsetY_TitleSafeAreaTop + 80 + 70);
            boldFont.TextColor = optionslot == 2 ? Color.NavajoWhite : Color.White;
            boldFont.DrawText("Movement Mode", curView.TitleSafeArea.Center.X - (int)(game.LargeModeNineFont.MeasureString("Movement Mode").X / 2), game.OffsetY_TitleSafeAreaTop + 160 + 70);
            boldFont.TextColor = optionslot == 3 ? Color.NavajoWhite : Color.White;
            boldFont.DrawText("Music", curView.TitleSafeArea.Center.X - (int)(game.LargeModeNineFont.MeasureString("Music").X / 2), game.OffsetY_TitleSafeAreaTop + 240 + 70);
            boldFont.TextColor = optionslot == 4 ? Color.NavajoWhite : Color.White;
            boldFont.DrawText("Effects", curView.TitleSafeArea.Center.X - (int)(game.LargeModeNineFont.MeasureString("Effects").X / 2), game.OffsetY_TitleSafeAreaTop + 320 + 70);

            boldFont.TextColor = Color.Yellow;

            for (int i = 0; i < game.Options.Length; i++)
            {
                int modes = OptionModes[i].Length;

                // Choices are spaced 150 px apart and centred. For example, with 4 modes the first
                // sits 225 px left of centre and the last 225 px right of it.
                int half = curView.TitleSafeArea.Center.X - (modes * 75) + 75;

                // On the focused row, the chosen value is bold in the yellow set above and the
                // rest are grey. On the other rows, the chosen value is yellow in the plain font.
                if (i == optionslot)
                {
                    for (int j = 0; j < modes; j++)
                    {
                        if (j == game.Options[i])
                        {
                            boldFont.DrawText(OptionModes[i][j], half - (int)(game.ModeNineBFont.MeasureString(OptionModes[i][j]).X / 2) + (j * 150),
                                game.OffsetY_TitleSafeAreaTop + (80 * i + 100));
                        }
                        else
                        {
                            gameFont.TextColor = new Color(100, 100, 100);
                            gameFont.DrawText(OptionModes[i][j], half - (int)(game.ModeNineFont.MeasureString(OptionModes[i][j]).X / 2) + (j * 150),
                                game.OffsetY_TitleSafeAreaTop + (80 * i + 100));
                        }
                    }
                }
                else
                {
                    for (int j = 0; j < OptionModes[i].Length; j++)
                    {
                        if (j == game.Options[i])
                        {
                            gameFont.TextColor = Color.Yellow;
                            gameFont.DrawText(OptionModes[i][j], half - (int)(game.ModeNineFont.MeasureString(OptionModes[i][j]).X / 2) + (j * 150),
                                game.OffsetY_TitleSafeAreaTop + (80 * i + 100));
                        }
                        else
                        {
                            gameFont.TextColor = new Color(100, 100, 100);
                            gameFont.DrawText(OptionModes[i][j], half - (int)(game.ModeNineFont.MeasureString(OptionModes[i][j]).X / 2) + (j * 150),
                                game.OffsetY_TitleSafeAreaTop + (80 * i + 100));
                        }
                    }
                }
            }

            gameFont.TextColor = Color.White;
            gameFont.DrawText("     OK", game.OffsetX_TitleSafeAreaLeft, game.OffsetY_TitleSafeAreaBottom - 20);
            buttonFont.DrawText("'", game.OffsetX_TitleSafeAreaLeft, game.OffsetY_TitleSafeAreaBottom - 45, 0.4f, 0.4f, false);
        }

        /// <summary>
        /// Draws seat 0 on the left, then seat 1 or the single-player panel on the right, then the
        /// start and exit prompts and the handicap or difficulty row.
        /// </summary>
        private void DrawJoinScreen(Viewport curView)
        {
            for (int i = 0; i < 5; i++)
                liftingOrbs[i].Draw();

            // An empty seat 0 shows a join prompt. A filled one shows the gamertag, a leave prompt
            // and the picture.
            if (XBCInput.Player1Name == "")
            {
                gameFont.TextColor = Color.White;
                gameFont.DrawText("Player1", game.OffsetX_TitleSafeAreaLeft + 200, game.OffsetY_TitleSafeAreaTop + 50);
                gameFont.DrawText("     Join", game.OffsetX_TitleSafeAreaLeft + 200, game.OffsetY_TitleSafeAreaTop + 50 + 27);
                buttonFont.DrawText("'", game.OffsetX_TitleSafeAreaLeft + 200, game.OffsetY_TitleSafeAreaTop + 50 + 2, 0.4f, 0.4f, false);
            }
            else
            {
                gameFont.TextColor = Color.Turquoise;
                gameFont.DrawText(XBCInput.Player1Name, game.OffsetX_TitleSafeAreaLeft + 200, game.OffsetY_TitleSafeAreaTop + 50);
                gameFont.TextColor = Color.White;
                gameFont.DrawText("     Leave", game.OffsetX_TitleSafeAreaLeft + 200, game.OffsetY_TitleSafeAreaTop + 50 + 27);
                buttonFont.DrawText(")", game.OffsetX_TitleSafeAreaLeft + 200, game.OffsetY_TitleSafeAreaTop + 50 + 2, 0.4f, 0.4f, false);

                profileSprites[0].Draw();
            }

            // currentOption decides whether the right side shows seat 1 or the tutorial and mode
            // panel.
            if (currentOption != TitleOptions.Single)
            {
                if (XBCInput.Player2Name == "")
                {
                    gameFont.TextColor = Color.White;
                    gameFont.DrawText("Player2", game.OffsetX_TitleSafeAreaRight - 200 - (int)game.ModeNineFont.MeasureString("Player2").X,
                        game.OffsetY_TitleSafeAreaTop + 50);
                    gameFont.DrawText("Join", game.OffsetX_TitleSafeAreaRight - 200 - (int)game.ModeNineFont.MeasureString("Join     ").X,
                        game.OffsetY_TitleSafeAreaTop + 50 + 27);
                    buttonFont.DrawText("'", game.OffsetX_TitleSafeAreaRight - 198 - (int)game.ModeNineFont.MeasureString("Joi").X,
                        game.OffsetY_TitleSafeAreaTop + 50 + 2, 0.4f, 0.4f, false);
                }
                else
                {
                    gameFont.TextColor = Color.Yellow;
                    gameFont.DrawText(XBCInput.Player2Name, game.OffsetX_TitleSafeAreaRight - 200 - (int)game.ModeNineFont.MeasureString(XBCInput.Player2Name).X,
                        game.OffsetY_TitleSafeAreaTop + 50);
                    gameFont.TextColor = Color.White;
                    gameFont.DrawText("Leave", game.OffsetX_TitleSafeAreaRight - 200 - (int)game.ModeNineFont.MeasureString("Leave     ").X,
                        game.OffsetY_TitleSafeAreaTop + 50 + 27);
                    buttonFont.DrawText(")", game.OffsetX_TitleSafeAreaRight - 198 - (int)game.ModeNineFont.MeasureString("Lea").X,
                        game.OffsetY_TitleSafeAreaTop + 50 + 2, 0.4f, 0.4f, false);

                    profileSprites[1].Draw();
                }
            }
            else
            {
                gameFont.TextColor = Color.White;
                gameFont.DrawText("Tutorial Mode", game.OffsetX_TitleSafeAreaRight - 200 - (int)game.ModeNineFont.MeasureString("Tutorial Mode").X,
                    game.OffsetY_TitleSafeAreaTop + 50);
                gameFont.DrawText("Toggle", game.OffsetX_TitleSafeAreaRight - 200 - (int)game.ModeNineFont.MeasureString("Toggle     ").X,
                    game.OffsetY_TitleSafeAreaTop + 50 + 27);
                buttonFont.DrawText("&", game.OffsetX_TitleSafeAreaRight - 198 - (int)game.ModeNineFont.MeasureString("To ").X,
                    game.OffsetY_TitleSafeAreaTop + 50 + 2, 0.4f, 0.4f, false);

                // A mark beside Tutorial Mode shows that it is on.
                if (game.tutorialMode == true)
                {
                    SimpleSprite X = new SimpleSprite(game);
                    X.SourceTexture = game.textureManager.textureContent["X"];
                    X.Initialize();
                    X.PosX = (game.OffsetX_TitleSafeAreaRight - 200) - 180;
                    X.PosY = game.OffsetY_TitleSafeAreaTop + 50;
                    X.Scale = 0.125f;
                    X.Draw();
                }

                string modeName = "Versus Computer";
                string modeDescription = "Defeat the menacing Computer AI.";

                // Mode 0, or any other value, keeps Versus Computer.
                if (game.singlePlayerMode == 1)
                {
                    modeName = "Death Dealer";
                    modeDescription = "Buy as many death pieces as possible.";
                }
                else if (game.singlePlayerMode == 2)
                {
                    modeName = "Gold Rush";
                    modeDescription = "Gather as much gold as possible.";
                }

                gameFont.DrawText(modeName, curView.TitleSafeArea.Center.X - (int)(game.ModeNineFont.MeasureString(modeName).X / 2), 
                    game.OffsetY_TitleSafeAreaTop + 200 + 100);
                gameFont.DrawText("     Change", curView.TitleSafeArea.Center.X - 60, 
                    game.OffsetY_TitleSafeAreaTop + 200 + 127);
                buttonFont.DrawText("(", curView.TitleSafeArea.Center.X - 60, 
                    game.OffsetY_TitleSafeAreaTop + 200 + 102, 0.4f, 0.4f, false);
                gameFont.DrawText(modeDescription, curView.TitleSafeArea.Center.X - (int)(game.ModeNineFont.MeasureString(modeDescription).X / 2),
                    game.OffsetY_TitleSafeAreaTop + 200 + 180);
            }

            // This is the same test as DoJoin's Start check, so Begin is shown exactly when Start
            // would work.
            if (XBCInput.PlayersList().Count == 1 && currentOption == TitleOptions.Single ||
                XBCInput.PlayersList().Count == 2)
            {
                gameFont.DrawText("     Begin", curView.TitleSafeArea.Center.X - (int)(game.ModeNineFont.MeasureString("     Begin").X / 2),
                    game.OffsetY_TitleSafeAreaBottom - 60);
                buttonFont.DrawText("%", curView.TitleSafeArea.Center.X - (int)(game.ModeNineFont.MeasureString("     Begin").X / 2),
                    game.OffsetY_TitleSafeAreaBottom - 90, 0.4f, 0.4f, false);
            }

            gameFont.DrawText("     Exit", curView.TitleSafeArea.Center.X - (int)(game.ModeNineFont.MeasureString("     Exit").X / 2),
                game.OffsetY_TitleSafeAreaBottom - 30);
            buttonFont.DrawText("#", curView.TitleSafeArea.Center.X - (int)(game.ModeNineFont.MeasureString("     Exit").X / 2),
                game.OffsetY_TitleSafeAreaBottom - 60, 0.4f, 0.4f, false);

            if (!game.singlePlayer)
            {
                gameFont.DrawText("Handicap", curView.TitleSafeArea.Center.X - 45, game.OffsetY_TitleSafeAreaTop + 150);
                
                SimpleSprite[] X = new SimpleSprite[5];
                for (int i = 0; i < 5; i++)
                {
                    X[i] = new SimpleSprite(game);
                    X[i].SourceTexture = game.textureManager.textureContent["X"];
                    X[i].Initialize();
                    // Five markers sit 100 px apart around the centre: i = 0 is 212 px left of
                    // centre and i = 4 is 188 px right.
                    X[i].PosX = curView.TitleSafeArea.Center.X + (i - 2) * 100 - 12;
                    X[i].PosY = game.OffsetY_TitleSafeAreaTop + 175;
                    // The marker for the current handicap (index - 2) is opaque, and the others
                    // are drawn at 20% alpha.
                    X[i].ColorToUse = new Color(1f, 1f, 1f, i - 2 == game.Handicap ? 1f : 0.2f);
                    X[i].Scale = .125f;
                    X[i].Draw();
                }
            }
            else
            {
                gameFont.DrawText("Difficulty", curView.TitleSafeArea.Center.X - 54, game.OffsetY_TitleSafeAreaTop + 150);
                
                // Handicap -2 to 2 maps to index 0 to 4, so 0 shows Fair.
                string[] difficulty = { "Cozy", "Easy", "Fair", "Hard", "Grim" };
                for (int i = 0; i < 5; i++)
                {
                    gameFont.TextColor = new Color(1f, 1f, 1f, i - 2 == game.Handicap ? 1f : 0.2f);
                    gameFont.DrawText(difficulty[i], (curView.TitleSafeArea.Center.X) + ((i - 2) * 100) - 18 - 4, game.OffsetY_TitleSafeAreaTop + 175);
                }
            }
        }

        /// <summary>
        /// Draws a nine-slice panel and its neon border into the given viewport, or into a 600x400
        /// box centred in the title-safe area. It leaves graphics.Viewport set to that panel and
        /// returns it, so callers can draw panel-relative text. Draw restores the full viewport.
        /// </summary>
        public Viewport DrawMenu(Viewport? currentViewport, bool top, bool vertmiddle, bool horizmiddle)
        {
            // The device viewport on entry. tempView starts as a copy of it, so any field not set
            // below carries over.
            Viewport trueView = game.GraphicsDevice.Viewport;

            SimpleSprite darkTexture = new SimpleSprite(game);
            darkTexture.SourceTexture = game.textureManager.textureContent["popupTrans"];
            darkTexture.Initialize();

            Viewport tempView = trueView;

            // With no viewport given, the default is a 600×400 box centred in the title-safe area.
            if (!currentViewport.HasValue)
            {
                tempView.X = game.GraphicsDevice.Viewport.TitleSafeArea.Center.X - 300;
                tempView.Y = game.GraphicsDevice.Viewport.TitleSafeArea.Center.Y - 200;
                tempView.Width = 600;
                tempView.Height = 400;

                darkTexture.Width = 600;
                darkTexture.Height = 400;
            }
            else
            {
                tempView = currentViewport.Value;
                darkTexture.Size = new Vector2(tempView.Width, tempView.Height);
            }
            graphics.Viewport = tempView;

            // The stretched middle is the panel minus two 50-px corners, so a 300×140 pause panel
            // gives 200×40.
            int width = tempView.Width - 100;
            int height = tempView.Height - 100;

            // The dark panel is drawn only when top and horizmiddle are both true.
            if (top == true)
            {
                if (horizmiddle == true)
                {
                    game.spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None);
                    // The 150x150 panel texture is cut into 50-px corners, edges and centre. Edges
                    // and centre stretch to width = panel width - 100 and height = panel height -
                    // 100.
                    game.spriteBatch.Draw(darkTexture.SourceTexture, new Rectangle(0, 0, 50, 50), new Rectangle(0, 0, 50, 50), Color.White);
                    game.spriteBatch.Draw(darkTexture.SourceTexture, new Rectangle(50, 0, width, 50), new Rectangle(50, 0, 50, 50), Color.White);
                    game.spriteBatch.Draw(darkTexture.SourceTexture, new Rectangle(width + 50, 0, 50, 50), new Rectangle(100, 0, 50, 50), Color.White);

                    game.spriteBatch.Draw(darkTexture.SourceTexture, new Rectangle(0, 50, 50, height), new Rectangle(0, 50, 50, 50), Color.White);
                    game.spriteBatch.Draw(darkTexture.SourceTexture, new Rectangle(50, 50, width, height), new Rectangle(50, 50, 50, 50), Color.White);
                    game.spriteBatch.Draw(darkTexture.SourceTexture, new Rectangle(width + 50, 50, 50, height), new Rectangle(100, 50, 50, 50), Color.White);

                    game.spriteBatch.Draw(darkTexture.SourceTexture, new Rectangle(0, height + 50, 50, 50), new Rectangle(0, 100, 50, 50), Color.White);
                    game.spriteBatch.Draw(darkTexture.SourceTexture, new Rectangle(50, height + 50, width, 50), new Rectangle(50, 100, 50, 50), Color.White);
                    game.spriteBatch.Draw(darkTexture.SourceTexture, new Rectangle(width + 50, height + 50, 50, 50), new Rectangle(100, 100, 50, 50), Color.White);
                    game.spriteBatch.End();
                }
            }

            // The alpha changes on every call, so the border flickers once per frame for a single
            // panel.
            ChangeNeonColor();
            neon.Parameters["lightColor"].SetValue(neonColor);

            game.spriteBatch.Begin(SpriteBlendMode.AlphaBlend,SpriteSortMode.Deferred, SaveStateMode.None);
            neon.Begin();
            neon.CurrentTechnique.Passes[0].Begin();

            // There are three border shapes: a full frame with or without its top edge, four small
            // corners, or a two-row strip. horizmiddle false with vertmiddle true draws no border.
            if (horizmiddle == true && vertmiddle == true)
            {
                if (top == true)
                {
                    game.spriteBatch.Draw(neonborder, new Rectangle(0, 0, 50, 50), new Rectangle(0, 0, 50, 50), Color.White);
                    game.spriteBatch.Draw(neonborder, new Rectangle(50, 0, width, 50), new Rectangle(50, 0, 50, 50), Color.White);
                    game.spriteBatch.Draw(neonborder, new Rectangle(width + 50, 0, 50, 50), new Rectangle(100, 0, 50, 50), Color.White);

                    game.spriteBatch.Draw(neonborder, new Rectangle(0, 50, 50, height), new Rectangle(0, 50, 50, 50), Color.White);
                    game.spriteBatch.Draw(neonborder, new Rectangle(width + 50, 50, 50, height), new Rectangle(100, 50, 50, 50), Color.White);
                }
                else
                {
                    // With top false, the side edges start at y = 0 and also cover the area the
                    // top edge would use.
                    game.spriteBatch.Draw(neonborder, new Rectangle(0, 0, 50, height + 50), new Rectangle(0, 50, 50, 50), Color.White);
                    game.spriteBatch.Draw(neonborder, new Rectangle(width + 50, 0, 50, height + 50), new Rectangle(100, 50, 50, 50), Color.White);
                }

                game.spriteBatch.Draw(neonborder, new Rectangle(0, height + 50, 50, 50), new Rectangle(0, 100, 50, 50), Color.White);
                game.spriteBatch.Draw(neonborder, new Rectangle(50, height + 50, width, 50), new Rectangle(50, 100, 50, 50), Color.White);
                game.spriteBatch.Draw(neonborder, new Rectangle(width + 50, height + 50, 50, 50), new Rectangle(100, 100, 50, 50), Color.White);
            }
            else if(horizmiddle == false && vertmiddle == false)
            {
                // Small 52x52 border: four 26-px corners taken from the texture's outer corners.
                game.spriteBatch.Draw(neonborder, new Rectangle(0, 0, 26, 26), new Rectangle(0, 0, 26, 26), Color.White);
                game.spriteBatch.Draw(neonborder, new Rectangle(26, 0, 26, 26), new Rectangle(124, 0, 26, 26), Color.White);
                
                game.spriteBatch.Draw(neonborder, new Rectangle(0, 26, 26, 26), new Rectangle(0, 124, 26, 26), Color.White);
                game.spriteBatch.Draw(neonborder, new Rectangle(26, 26, 26, 26), new Rectangle(124, 124, 26, 26), Color.White);
            }
            else if(horizmiddle == true && vertmiddle == false)
            {
                // A strip 84 px high, made of the texture's top 42 and bottom 42 rows with the
                // middle stretched to the panel width.
                game.spriteBatch.Draw(neonborder, new Rectangle(0, 0, 50, 42), new Rectangle(0, 0, 50, 42), Color.White);
                game.spriteBatch.Draw(neonborder, new Rectangle(50, 0, width, 42), new Rectangle(50, 0, 50, 42), Color.White);
                game.spriteBatch.Draw(neonborder, new Rectangle(width + 50, 0, 50, 42), new Rectangle(100, 0, 50, 42), Color.White);

                game.spriteBatch.Draw(neonborder, new Rectangle(0, 42, 50, 42), new Rectangle(0, 108, 50, 42), Color.White);
                game.spriteBatch.Draw(neonborder, new Rectangle(50, 42, width, 42), new Rectangle(50, 108, 50, 42), Color.White);
                game.spriteBatch.Draw(neonborder, new Rectangle(width + 50, 42, 50, 42), new Rectangle(100, 108, 50, 42), Color.White);
            }
            game.spriteBatch.End();
            neon.CurrentTechnique.Passes[0].End();
            neon.End();

            // graphics.Viewport is still tempView at this point.
            return graphics.Viewport;
        }

        /// <summary>
        /// Builds and draws five pairs of rotated stripes 120 px apart. The second column starts at
        /// x 2168 and 317 px lower.
        /// </summary>
        public void DrawMenuStripes(Viewport currentViewport)
        {
            SimpleSprite[] stripe = new SimpleSprite[5];
            SimpleSprite[] stripe2 = new SimpleSprite[5];
            for (int i = 0; i < 5; i++)
            {
                stripe[i] = new SimpleSprite(game);
                stripe[i].SourceTexture = game.textureManager.textureContent["stripe"];
                stripe[i].Initialize();
                stripe[i].PosX = 600;
                stripe[i].PosY = 120 * i;
                stripe[i].RotationAroundZ = .2f;
                stripe[i].DrawRotate();

                stripe2[i] = new SimpleSprite(game);
                stripe2[i].SourceTexture = game.textureManager.textureContent["stripe"];
                stripe2[i].Initialize();
                stripe2[i].PosX = 2168;
                stripe2[i].PosY = 120 * i + 317;
                stripe2[i].RotationAroundZ = .2f;
                stripe2[i].DrawRotate();
            }
        }

        /// <summary>
        /// The feats page over the gameplay panel: one row per feat, with counts in single player
        /// and a mark for each player who completed the feat in versus.
        /// </summary>
        private void DrawGameOver3Screen()
        {
            // featMan can be null after CollectResources, so it is made on demand.
            if (featMan == null)
                featMan = new FeatManager(game);

            gameFont.TextColor = Color.White;
            gameFont.DrawText("Feats: ", 15, 10);
            gameFont.TextColor = Color.White;
            gameFont.DrawText(XBCInput.Player1Name, 240, 10);
            if (!game.singlePlayer)
                gameFont.DrawText(XBCInput.Player2Name, 410, 10);
            for (int i = 0; i < featMan.TotalFeats; i++)
            {
                gameFont.TextColor = Color.White;

                gameFont.DrawText(featMan.GetFeatTitle(i), 15, 20 * (i + 2) + 5);
                if (game.singlePlayer)
                {
                    gameFont.DrawText(game.FeatCounts[0][i].ToString(), 240, 20 * (i + 2) + 5);
                }
                else
                {
                    // A result above 0 from GetFeatCompleted counts as done for that seat.
                    if (featMan.GetFeatCompleted(i, game.FeatCounts[0][i]) > 0)
                    {
                        SimpleSprite X = new SimpleSprite(game);
                        X.SourceTexture = game.textureManager.textureContent["X"];
                        X.Initialize();
                        X.PosX = 255;
                        // The marks sit on 20-px rows, 5 px above the feat titles.
                        X.PosY = 20 * (i + 2);
                        X.Scale = .125f;
                        X.Draw();
                    }

                    if (featMan.GetFeatCompleted(i, game.FeatCounts[1][i]) > 0)
                    {
                        SimpleSprite X = new SimpleSprite(game);
                        X.SourceTexture = game.textureManager.textureContent["X"];
                        X.Initialize();
                        X.PosX = 425;
                        X.PosY = 20 * (i + 2);
                        X.Scale = .125f;
                        X.Draw();
                    }
                }
            }

            gameFont.TextColor = Color.White;
            gameFont.DrawText("     Stats", 20, 270);
            gameFont.DrawText("     Overall Stats", 380, 270);
            // The page hints put their glyphs at y 260, above the labels at 270.
            buttonFont.DrawText("*", 20, 260, 0.18f, 0.18f, false);
            buttonFont.DrawText("-", 380, 260, 0.18f, 0.18f, false);

            gameFont.TextColor = Color.White;
            gameFont.DrawText("     Start New Game", 20, 310);
            buttonFont.DrawText("'", 20, 280, 0.4f, 0.4f, false);
            gameFont.DrawText("     Exit", 20, 350);
            buttonFont.DrawText(")", 20, 320, 0.4f, 0.4f, false);
        }

        /// <summary>
        /// The stats page: rows for stat indices from 20 onward, with one value column per seat.
        /// </summary>
        private void DrawGameOver2Screen()
        {
            if (featMan == null)
                featMan = new FeatManager(game);

            gameFont.TextColor = Color.White;
            gameFont.DrawText("Stats: ", 15, 10);
            gameFont.TextColor = Color.White;
            gameFont.DrawText(XBCInput.Player1Name, 240, 10);
            if (!game.singlePlayer)
                gameFont.DrawText(XBCInput.Player2Name, 410, 10);
            // The last stat row is left out. When alone, index 29 is also skipped.
            for (int i = 20; i < 20 + featMan.TotalStats  - 1; i++)
            {
                // Row y is 20·(i - 18) + 5, so index 20 starts at 45.
                gameFont.TextColor = Color.White;
                if (!game.singlePlayer || i != 29)
                    gameFont.DrawText(featMan.GetFeatTitle(i), 15, 20 * (i - 18) + 5);
                if (game.singlePlayer)
                {
                    if (i != 29)
                        gameFont.DrawText(game.FeatCounts[0][i].ToString(), 240, 20 * (i - 18));
                }
                else
                {
                    // In versus, the higher of the two values is shown in green.
                    gameFont.TextColor = game.FeatCounts[0][i] > game.FeatCounts[1][i] ? Color.LawnGreen : Color.White;
                    
                    gameFont.DrawText(game.FeatCounts[0][i].ToString(), 240, 20 * (i - 18) + 5);

                    gameFont.TextColor = game.FeatCounts[1][i] > game.FeatCounts[0][i] ? Color.LawnGreen : Color.White;
                    gameFont.DrawText(game.FeatCounts[1][i].ToString(), 410, 20 * (i - 18) + 5);
                }
            }

            gameFont.TextColor = Color.White;
            gameFont.DrawText("     Overall Stats", 20, 270);
            buttonFont.DrawText("*", 20, 260, 0.18f, 0.18f, false);
            if (!game.singlePlayer)
            {
                gameFont.DrawText("     Feats", 380, 270);
                buttonFont.DrawText("-", 380, 260, 0.18f, 0.18f, false);
            }

            gameFont.TextColor = Color.White;
            gameFont.DrawText("     Start New Game", 20, 310);
            buttonFont.DrawText("'", 20, 280, 0.4f, 0.4f, false);
            gameFont.DrawText("     Exit", 20, 350);
            buttonFont.DrawText(")", 20, 320, 0.4f, 0.4f, false);
        }

        /// <summary>
        /// The summary page: pictures, countdown, time and level, each player's score and gold, and
        /// prompts.
        /// </summary>
        private void DrawGameOverScreen()
        {
            // A text helper using the gothic font is built on every call.
            TextHelper playerFont = new TextHelper();
            playerFont.Initialize(game, game.GothicFont);

            Gameplay gameplay = (Gameplay)states[GameState.Gameplay];
            // Only fetched pictures are drawn; 1-pixel placeholders are skipped.
            if (profileSprites[0].Size.X != 1)
            {
                profileSprites[0].PosX = 30;
                profileSprites[0].PosY = 30;
                profileSprites[0].Draw();
            }

            if (!game.singlePlayer && profileSprites[1].Size.X != 1)
            {
                profileSprites[1].PosX = 506;
                profileSprites[1].PosY = 30;
                profileSprites[1].Draw();
            }

            // The countdown is shown in single player, or in versus once seat 0's save is done.
            if (PollForSave[0] == false || game.singlePlayer)
            {
                // The countdown shows whole seconds remaining, rounded up. For example, 1500 ms
                // shows "2".
                if (gameoverCountdown > 0)
                    gameFont.DrawText(((int)Math.Floor(gameoverCountdown / 1000) + 1).ToString(), 20, 20);
            }

            gameFont.TextColor = Color.White;
            gameFont.DrawText("Game Over", 250, 20);
            // Gametime is in seconds and is shown as m:ss. For example, 125 gives 2:05.
            gameFont.DrawText("Time - " + ((int)(gameplay.data.Gametime / 60)).ToString() + ":" + ((int)(gameplay.data.Gametime % 60)).ToString("D2"), 240, 60);
            gameFont.DrawText("Level - " + gameplay.data.Level.ToString(), 250, 90);

            playerFont.TextColor = Color.Turquoise;
            playerFont.DrawText(XBCInput.Player1Name, 20, 130);
            playerFont.TextColor = Color.Silver;
            playerFont.DrawText("Score - " + gameplay.data.Score[0].ToString(), 20, 160);
            playerFont.DrawText("Gold - " + gameplay.data.Gold[0].ToString(), 20, 190);

            // A second name means versus. Otherwise the right column shows the single-player
            // result: NumBought for Death Dealer, gold for Gold Rush, and nothing for Versus
            // Computer.
            if (XBCInput.Player2Name != "")
            {
                playerFont.TextColor = Color.Yellow;
                playerFont.DrawText(XBCInput.Player2Name, 480, 130, 1, 1, true);
                playerFont.TextColor = Color.Silver;
                playerFont.DrawText("Score - " + gameplay.data.Score[1].ToString(), 480, 160, 1, 1, true);
                playerFont.DrawText("Gold - " + gameplay.data.Gold[1].ToString(), 480, 190, 1, 1, true);
            }
            else
            {
                playerFont.TextColor = Color.Silver;

                if (game.singlePlayerMode == 1)
                {
                    playerFont.DrawText("Death Dealer", 480, 160, 1, 1, true);
                    playerFont.DrawText(NumBought.ToString(), 480, 190, 1, 1, true);
                }

                if (game.singlePlayerMode == 2)
                {
                    playerFont.DrawText("Gold Rush", 480, 160, 1, 1, true);
                    playerFont.DrawText(gameplay.data.Gold[0].ToString(), 480, 190, 1, 1, true);
                }
            }

            if (!game.singlePlayer)
            {
                gameFont.DrawText("     Feats", 20, 270);
                buttonFont.DrawText("*", 20, 260, 0.18f, 0.18f, false);
            }

            gameFont.DrawText("     Stats", 380, 270);
            buttonFont.DrawText("-", 380, 260, 0.18f, 0.18f, false);

            if (Guide.IsTrialMode)
            {
                gameFont.DrawText("     Purchase EleMental", 20, 230);
                buttonFont.DrawText("(", 20, 205, 0.4f, 0.4f, false);

                SimpleSprite X = new SimpleSprite(game);
                X.SourceTexture = game.textureManager.textureContent["X"];
                X.Initialize();
                X.PosX = 275;
                X.PosY = 225;
                X.Scale = .125f;
                X.Draw();
            }

            gameFont.DrawText("     Start New Game", 20, 310);
            buttonFont.DrawText("'", 20, 280, 0.4f, 0.4f, false);
            gameFont.DrawText("     Exit", 20, 350);
            buttonFont.DrawText(")", 20, 320, 0.4f, 0.4f, false);
        }

        /// <summary>
        /// The question, the trial purchase prompt and the Continue and Quit prompts, all placed
        /// relative to the default 600×400 panel that DrawMenu leaves set.
        /// </summary>
        private void DrawExitConfirmation()
        {
            gameFont.TextColor = Color.White;
            gameFont.DrawText("Are you sure you want to leave EleMental  ?", 40, 20);

            SimpleSprite X = new SimpleSprite(game);
            X.SourceTexture = game.textureManager.textureContent["X"];
            X.Initialize();
            // One X sprite is reused: it is drawn beside the question first, then moved and drawn
            // again on the purchase line.
            X.PosX = 480;
            X.PosY = 15;
            X.Scale = .125f;
            X.Draw();
            if (Guide.IsTrialMode)
            {
                gameFont.DrawText("     Purchase EleMental", 20, 270);
                buttonFont.DrawText("(", 20, 245, 0.4f, 0.4f, false);
                X.PosX = 275;
                X.PosY = 265;
                X.Scale = .125f;
                X.Draw();
            }
            gameFont.DrawText("     Continue", 20, 310);
            buttonFont.DrawText("'", 20, 280, 0.4f, 0.4f, false);
            gameFont.DrawText("     Quit", 20, 350);
            buttonFont.DrawText(")", 20, 320, 0.4f, 0.4f, false);
        }

        /// <summary>
        /// Each label is at x = 150 - 7·length and y = 20 + 25·row, the point where the bouncing
        /// label starts, and that label draws the selected entry instead. For example, Exit (row 3)
        /// is at 122, 95.
        /// </summary>
        private void DrawPauseMenu(Viewport curView)
        {
            largeFont.TextColor = Color.White;

            if (menuCurrentOption != MenuOptions.Continue)
                largeFont.DrawText("Continue", 94, 20);
            if (menuCurrentOption != MenuOptions.Volume)
                largeFont.DrawText("Volume", 108, 45);
            if (menuCurrentOption != MenuOptions.Controls)
                largeFont.DrawText("Controls", 94, 70);
            if (menuCurrentOption != MenuOptions.Exit)
                largeFont.DrawText("Exit", 122, 95);
            if (Guide.IsTrialMode && menuCurrentOption != MenuOptions.Purchase)
                largeFont.DrawText("Purchase", 94, 120);

            if (titleBouncingText.Text != null)
                titleBouncingText.Draw();
        }

        /// <summary>
        /// Disposes the title sprites and two of the fonts.
        /// </summary>
        public void Dispose()
        {
            //Unload all of the textures when done
            titlebg.Dispose();
            titlehorizon.Dispose();
            title.Dispose();
            titleghost.Dispose();
            titlerain.Dispose();
            join.Dispose();

            gameFont.Dispose();
            buttonFont.Dispose();
        }

        /// <summary>
        /// Everything used by Draw is built here. initialized is set last, so the title screen is
        /// not drawn from half-made objects.
        /// </summary>
        private void InitializeObjects()
        {
            //Initialize Game Objects
            titlebg = new SimpleSprite(game);
            // Each sprite is created before its texture is assigned, and it is initialised before
            // its size or position is set.
            titlehorizon = new SimpleSprite(game);
            title = new SimpleSprite(game);
            titleghost = new SimpleSprite(game);
            titlerain = new SimpleSprite(game);
            titlebombsmoke = new SimpleSprite(game);
            join = new SimpleSprite(game);

            // OptionModes lengths set the wrap range of each option. Options 3 and 4 need four
            // entries, to match the volume levels 0–3.
            OptionModes = new string[5][];
            OptionModes[0] = new string[] { "Normal", "Easy Mode" };
            OptionModes[1] = new string[] { "Normal", "Marathon" };
            OptionModes[2] = new string[] { "Off", "Slow", "Medium", "Fast" };
            OptionModes[3] = new string[] { "Off", "Low", "Medium", "High" };
            OptionModes[4] = new string[] { "Off", "Low", "Medium", "High" };
            titleBouncingText = new BouncingText();
            titleBouncingText.Initialize(game, game.LargeModeNineFont);

            titlebg.SourceTexture = game.textureManager.textureContent["title"];
            titlebg.Initialize();
            // The background is stretched to the viewport.
            titlebg.Size = new Vector2(graphics.Viewport.Width, graphics.Viewport.Height);

            titlehorizon.SourceTexture = game.textureManager.textureContent["titlehorizon"];
            titlehorizon.Initialize();
            titlehorizon.PosX = 0;
            titlehorizon.PosY = 258;

            titleSphereBack = game.textureManager.textureContent["titlespherefront"];
            // Effects and some textures load by path under Content.RootDirectory; the rest come
            // from textureManager by key.
            bulge = game.Content.Load<Effect>(game.Content.RootDirectory + "\\Textures\\Effects\\bulge");

            neon = game.Content.Load<Effect>(game.Content.RootDirectory + "\\Textures\\Effects\\neon");
            neonborder = game.Content.Load<Texture2D>(game.Content.RootDirectory + "\\Textures\\Misc\\neonborder2");
            // The alpha starts at 255, the top of ChangeNeonColor's range.
            neonColor = new Vector4(255, 0, 0, 255);

            bleed = game.Content.Load<Effect>(game.Content.RootDirectory + "\\Textures\\Effects\\acidburn");

            titlerain.SourceTexture = game.textureManager.textureContent["titlerain"];
            titlerain.Initialize();
            titlerain.Size = new Vector2(graphics.Viewport.Width * 2, graphics.Viewport.Height * 2);

            title.SourceTexture = game.Content.Load<Texture2D>(game.Content.RootDirectory + "\\textures\\misc\\elementalorbsTitle");
            title.Initialize();
            titleghost.SourceTexture = game.Content.Load<Texture2D>(game.Content.RootDirectory + "\\textures\\misc\\elementalorbsTitleghost");
            titleghost.Initialize();

            title.PosX = graphics.Viewport.TitleSafeArea.Center.X - 195;
            title.PosY = graphics.Viewport.TitleSafeArea.Center.Y - 198;
            titleghost.PosX = graphics.Viewport.TitleSafeArea.Center.X - 202;
            titleghost.PosY = graphics.Viewport.TitleSafeArea.Center.Y - 198;
            titleghost.Scale = 0.5f;

            noX = game.Content.Load<Texture2D>(game.Content.RootDirectory + "\\textures\\misc\\bleedTitleNoX");
            X = game.Content.Load<Texture2D>(game.Content.RootDirectory + "\\textures\\misc\\Xsmall");

            titlebombsmoke.SourceTexture = game.textureManager.elementTextureContent["titlebombsmoke"][0];
            titlebombsmoke.Initialize();
            titlebombsmoke.Visible = false;
            // The hidden smoke puff gets its first spot now.
            SetNextTitleBombLocation();

            join.SourceTexture = game.textureManager.textureContent["factory"];
            join.Initialize();
            join.Size = new Vector2(graphics.Viewport.Width, graphics.Viewport.Height);

            liftingOrbs = new SimpleSprite[5];
            for (int j = 0; j < 5; j++)
            {
                liftingOrbs[j] = new SimpleSprite(game);
                liftingOrbs[j].SourceTexture = game.textureManager.textureContent["joinorb"];
                liftingOrbs[j].Initialize();
                liftingOrbs[j].PosX = -10;
                // The orbs start 160 px apart, at 40, 200, 360, 520 and 680. The 800-px wrap in
                // DoJoin equals 5 × 160, so the spacing is kept.
                liftingOrbs[j].PosY = j * 160 + 40;
                liftingOrbs[j].VelocityY = .1f;
                liftingOrbs[j].Scale = .3f;
            }

            lottaorbs = game.textureManager.textureContent["lottaorbs"];

            controls = game.Content.Load<Texture2D>(game.Content.RootDirectory + "\\Textures\\misc\\controls");

            gameFont = new TextHelper();
            gameFont.Initialize(game, game.ModeNineFont);
            gameFont.TextColor = Color.White;

            boldFont = new TextHelper();
            boldFont.Initialize(game, game.ModeNineBFont);
            boldFont.TextColor = Color.White;

            largeFont = new TextHelper();
            largeFont.Initialize(game, game.LargeModeNineFont);
            largeFont.TextColor = Color.White;

            titleFont = new TextHelper();
            titleFont.Initialize(game, game.TitleModeNineFont);
            titleFont.TextColor = Color.White;

            buttonFont = new TextHelper();
            buttonFont.Initialize(game, game.XBoxButtonsFont);

            //Initialize the profile sprites
            profileSprites = new SimpleSprite[2];
            // Both pictures start as 1×1 placeholders, which the picture checks treat as not yet
            // fetched.
            profileSprites[0] = new SimpleSprite(game);
            profileSprites[0].SourceTexture = new Texture2D(graphics, 1, 1);
            profileSprites[0].Initialize();

            profileSprites[1] = new SimpleSprite(game);
            profileSprites[1].SourceTexture = new Texture2D(graphics, 1, 1);
            profileSprites[1].Initialize();

            // In trial mode the title cursor starts on Purchase; otherwise it starts on Single.
            optionsGamecurrentOption = Guide.IsTrialMode ? TitleOptions.Purchase : TitleOptions.Single;

            initialized = true;
        }

        /// <summary>
        /// Six fixed spots, chosen with equal chance: three on the left (x 220–300) and three on
        /// the right (x 900–980).
        /// </summary>
        private void SetNextTitleBombLocation()
        {
            switch (rand.Next(6))
            {
                case 0:
                    titlebombsmoke.PosX = 250;
                    titlebombsmoke.PosY = 275;
                    break;
                case 1:
                    titlebombsmoke.PosX = 300;
                    titlebombsmoke.PosY = 270;
                    break;
                case 2:
                    titlebombsmoke.PosX = 220;
                    titlebombsmoke.PosY = 280;
                    break;
                case 3:
                    titlebombsmoke.PosX = 900;
                    titlebombsmoke.PosY = 267;
                    break;
                case 4:
                    titlebombsmoke.PosX = 950;
                    titlebombsmoke.PosY = 275;
                    break;
                case 5:
                    titlebombsmoke.PosX = 980;
                    titlebombsmoke.PosY = 285;
                    break;
            }
        }

        /// <summary>
        /// Frees the menu's textures and fonts and clears initialized, so Draw skips the title
        /// until InitializeObjects runs again.
        /// </summary>
        public void CollectResources()
        {
            // featMan and featCounts are dropped too. The game-over pages make a new FeatManager
            // when they need one.
            initialized = false;
            nameOfRequester = "";
            featMan = null;
            featCounts = null;
            titlebg.Dispose();
            titlerain.Dispose();
            titlehorizon.Dispose();
            titlebombsmoke.Dispose();
            join.Dispose();

            gameFont.Dispose();
            boldFont.Dispose();
            titleFont.Dispose();
            largeFont.Dispose();
            buttonFont.Dispose();

            playerNames[0] = "";
            playerNames[1] = "";
        }

        public void ChangeNeonColor()
        {
            // Each call shifts the neon alpha by an even amount between -20 and +18, kept within
            // 150–255, which makes the border flicker.
            int colorChange = (rand.Next(20) - 10) * 2;

            // For example, W at 160 with a change of -20 gives 140, which is clamped up to 150.
            neonColor.W = MathHelper.Clamp(neonColor.W + colorChange, 150, 255);
        }
    }
}

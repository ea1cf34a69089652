/*
 * Runs the game loop for a two-player-capable puzzle game. Initialize sets a 1280x720 back buffer,
 * scales the layout offsets by the width ratio, and loads the XACT audio engine and banks;
 * LoadContent then picks fonts by that same scale and initializes the game states. Each Update
 * reads input, advances the current game state, pumps the audio engine and then runs
 * UpdatePlayingMusic. UpdatePlayingMusic picks menu, splash or layered gameplay music from the
 * state type and fades it in and out through the shared resumeVolume counter. Draw hands rendering
 * to the current state.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using System.Timers;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using DorteNia.Utilities;
using DorteNia.GameObjects;
using DorteNia.GameObjects.States;
#endregion

namespace DorteNia
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class Game1 : Microsoft.Xna.Framework.Game
    {
        private GraphicsDeviceManager graphics;
        public SpriteBatch spriteBatch;

        /// <summary>
        /// Holds the active state; Update, Draw and the music logic all go through its
        /// CurrentState.
        /// </summary>
        public GameStates gameStates;
        /// <summary>
        /// Menu screens shown during play, such as pause and game over; on these the layered
        /// gameplay music keeps running instead of switching back to the menu track.
        /// </summary>
        List<Menu.Screens> gameplayMenus;
        public TextureManager textureManager;

        public Boolean singlePlayer = true;
        public int singlePlayerMode;

        public SpriteFont ModeNineFont, ModeNineBFont, LargeModeNineFont, TitleModeNineFont, GothicFont, XBoxButtonsFont;

        // Lays the single player's field out OffsetX_SinglePlayer to the right; nothing sets it.
        public bool singlePlayerLayout = false;
        /// <summary>
        /// UpdatePlayingMusic reads index 3 as the music level: 0 silences the music logic, 1
        /// targets volume 25, 2 targets 38, and 3 or more targets 45.
        /// </summary>
        public int[] Options;
        public bool myMenu = false;
        public bool FirstTime = true;
        public bool GameStartedAsTrial = true;

        public NewStorageManager Storage;
        /// <summary>
        /// Two rows whose inner arrays are not allocated here.
        /// </summary>
        public int[][] FeatCounts = new int[2][];
        public int[] GoldRushGold;
        double totalElapsedPlaytimeMs = 0f;
        public double TotalGameTimeMs { get { return totalElapsedPlaytimeMs; } set { totalElapsedPlaytimeMs = value; } }

        public Matrix globalTransformation = Matrix.Identity;
        /// <summary>
        /// Ratio of the back-buffer width to the 1280-pixel design width; Initialize uses it to
        /// scale the layout offsets, and LoadContent uses it to choose font sizes.
        /// </summary>
        public float globalScale = 1f;

        /// <summary>
        /// Pixel positions designed for a 1280x720 screen; Initialize multiplies the queue, element
        /// and border offsets below by globalScale.
        /// </summary>
        public int OffsetX_QueueP = 359;
        public int OffsetX_SinglePlayer = 210;
        public int OffsetX_Player2 = 699;
        public int OffsetX_Player2QueueP = 532;
        public int OffsetX_QueueWidth = 173;
        public int OffsetX_BorderElement = 48;
        public int OffsetX_BorderWidth = 6;
        public int OffsetY_QueueP = 82;
        public int OffsetY_ElementRow1 = 328;
        public int OffsetY_ElementRow2 = 376;
        /// <summary>
        /// The title-safe values are not rescaled; they are the 10% insets of 1280x720:
        /// 0.1*1280=128, 0.9*1280=1152, 0.1*720=72, 0.9*720=648.
        /// </summary>
        public int OffsetX_TitleSafeAreaLeft = 128;
        public int OffsetX_TitleSafeAreaRight = 1152;
        public int OffsetY_TitleSafeAreaTop = 72;
        public int OffsetY_TitleSafeAreaBottom = 648;

        public AudioEngine AEngine;
        public SoundBank MenuESBank, ESBank, MSBank;
        public WaveBank MenuEWBank, EWBank, MWBank;
        /// <summary>
        /// Slot 0 holds the splash, menu or base gameplay cue; slots 1 to 4 hold layers that
        /// UpdatePlayingMusic adds at random during play.
        /// </summary>
        public Cue[] PlayingMusic = new Cue[5];

        /// <summary>
        /// Cue names for layer slots 1, 3 and 4, which draw a key from 0 to 6.
        /// </summary>
        public Dictionary<int, string> MusicList = new Dictionary<int, string>() 
        {
            { 0, "buildingbase" },
            { 1, "buildingbase2" },
            { 2, "heartbeat" },
            { 3, "wet" },
            { 4, "sonar" },
            { 5, "ghost" },
            { 6, "racketball" }
        };
        public Dictionary<int, string> MenuEffectList = new Dictionary<int, string>()
        {
            { 0, "MenuChange" },
            { 1, "JoinAdd" },
            { 2, "JoinLeave" }
        };
        /// <summary>
        /// The current music volume while fading: it rises by one per update toward the level
        /// target and, while the Guide is open, falls by one per update to 0, at which point the
        /// cues are paused.
        /// </summary>
        int resumeVolume;
        /// <summary>
        /// Counts consecutive slow frames on which the gameplay music work was deferred.
        /// </summary>
        byte skips;

        public bool tutorialMode;
        public int Handicap;
        public bool MenuVisible;

        /// <summary>
        /// The content manager is replaced before RootDirectory is set, so the root applies to the
        /// manager actually used. GamerServicesComponent is added so that the Guide and
        /// MediaPlayer.GameHasControl checks in UpdatePlayingMusic work.
        /// </summary>
        public Game1()
        {
            graphics = new GraphicsDeviceManager(this);
            graphics.SynchronizeWithVerticalRetrace = true;
            Components.Add(new GamerServicesComponent(this));
            Content = new WindowsNamesContentManager(Services);
            textureManager = new TextureManager(this);
            gameStates = new GameStates(this);
            Storage = new NewStorageManager(this);
            Content.RootDirectory = "Content";
        }

        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize()
        {
            XBCInput.Initialize();
            textureManager.Initialize();

            gameplayMenus = new List<Menu.Screens>()
            {   Menu.Screens.Pause, Menu.Screens.Volume, Menu.Screens.Controls, Menu.Screens.GameOver, Menu.Screens.GameOver2, Menu.Screens.GameOver3 };

            // Requests a 1280x720 back buffer and applies it at once, so the viewport and scale
            // below see the final size.
            graphics.PreferredBackBufferWidth = 1280;
            graphics.PreferredBackBufferHeight = 720;
            graphics.ApplyChanges();

            graphics.GraphicsDevice.Viewport = new Viewport()
            {
                Width = graphics.PreferredBackBufferWidth,
                Height = graphics.PreferredBackBufferHeight
            };
            graphics.GraphicsDevice.PresentationParameters.BackBufferWidth = graphics.PreferredBackBufferWidth;
            graphics.GraphicsDevice.PresentationParameters.BackBufferHeight = graphics.PreferredBackBufferHeight;
            // With the width set to 1280 just above, this is exactly 1, so the offsets stay as
            // designed and LoadContent takes the ModeNine branch. At a width of 1920 it would be
            // 1.5, and OffsetX_QueueP would become (int)538.5 = 538.
            globalScale = (graphics.PreferredBackBufferWidth / 1280f);

            // The int cast truncates each scaled offset toward zero.
            OffsetX_QueueP = (int)(OffsetX_QueueP * globalScale);
            OffsetX_SinglePlayer = (int)(OffsetX_SinglePlayer * globalScale);
            OffsetX_Player2 = (int)(OffsetX_Player2 * globalScale);
            OffsetX_Player2QueueP = (int)(OffsetX_Player2QueueP * globalScale);
            OffsetX_QueueWidth = (int)(OffsetX_QueueWidth * globalScale);
            OffsetX_BorderWidth = (int)(OffsetX_BorderWidth * globalScale);
            OffsetX_BorderElement = (int)(OffsetX_BorderElement * globalScale);
            OffsetY_QueueP = (int)(OffsetY_QueueP * globalScale);
            OffsetY_ElementRow1 = (int)(OffsetY_ElementRow1 * globalScale);
            OffsetY_ElementRow2 = (int)(OffsetY_ElementRow2 * globalScale);

            // Loads the XACT project settings, then one sound bank and wave bank pair each for
            // menu effects, game effects and music.
            AEngine = new AudioEngine("Content\\Audio\\DorteNia_Audio.xgs");
            MenuESBank = new SoundBank(AEngine, "Content\\Audio\\MenuEffects.xsb");
            MenuEWBank = new WaveBank(AEngine, "Content\\Audio\\MenuEffects.xwb");
            ESBank = new SoundBank(AEngine, "Content\\Audio\\Sound Bank.xsb");
            EWBank = new WaveBank(AEngine, "Content\\Audio\\Wave Bank.xwb");
            MSBank = new SoundBank(AEngine, "Content\\Audio\\Music.xsb");
            MWBank = new WaveBank(AEngine, "Content\\Audio\\Music.xwb");
            // Both global volumes start at 38, the same value as the music level 2 target.
            AEngine.SetGlobalVariable("Music Volume", 38f);
            AEngine.SetGlobalVariable("Effects Volume", 38f);

            // Fetches the menu track into slot 0 without playing it. On the splash screen this
            // unplayed, unstopped cue is swapped for the splash cue. In other non-gameplay states
            // it is not playing, so it is replaced by a fresh copy that is played at volume 42.
            PlayingMusic[0] = MSBank.GetCue("LAY0R3D_NEW");

            base.Initialize();
        }
        /// <summary>
        /// Load your graphics content.
        /// </summary>
        protected override void LoadContent()
        {
            // Create a new SpriteBatch, which can be used to draw textures.
            spriteBatch = new SpriteBatch(GraphicsDevice);
            // Fonts come from the texture manager's fontContent, so it must load before the
            // lookups below.
            textureManager.LoadContent();
            // Exact float comparison works because 1280/1280f is exactly 1. Only this branch
            // assigns ModeNineBFont and TitleModeNineFont.
            if (globalScale == 1f)
            {
                ModeNineFont = textureManager.fontContent["ModeNine14"];
                ModeNineBFont = textureManager.fontContent["ModeNine14B"];
                LargeModeNineFont = textureManager.fontContent["ModeNine18"];
                TitleModeNineFont = textureManager.fontContent["ModeNine36"];
                GothicFont = textureManager.fontContent["ModeNine14"];
                XBoxButtonsFont = textureManager.fontContent["xboxbuttons"];
            }
            else if (globalScale < 1f)
            {
                ModeNineFont = textureManager.fontContent["kootenay8"];
                LargeModeNineFont = textureManager.fontContent["kootenay12"];
                GothicFont = textureManager.fontContent["MSGothic8"];
                XBoxButtonsFont = textureManager.fontContent["xboxbuttons"];
            }
            else
            {
                ModeNineFont = textureManager.fontContent["kootenay22"];
                LargeModeNineFont = textureManager.fontContent["kootenay26"];
                GothicFont = textureManager.fontContent["MSGothic16"];
                XBoxButtonsFont = textureManager.fontContent["xboxbuttons"];
            }
            // Runs after the fonts are assigned, and here GraphicsDevice is available to pass in.
            gameStates.Initialize(GraphicsDevice);
        }

        /// <summary>
        /// UnloadContent will be called once per game and is the place to unload
        /// all content.
        /// </summary>
        protected override void UnloadContent()
        {
        }

        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime gameTime)
        {
            // Input is updated first, so the state update on the same frame sees this frame's
            // input.
            XBCInput.Update(gameTime.ElapsedGameTime.TotalMilliseconds);
            gameStates.Update(gameTime);//Update active game state
            // XACT needs this call each frame to advance cues; the music logic that follows reads
            // cue states after it.
            AEngine.Update();
            UpdatePlayingMusic(gameTime.IsRunningSlowly);

            // Any exception from base.Update, which updates the added components, is caught and
            // discarded so that the frame goes on.
            try {
                base.Update(gameTime);
            } catch{ int err = 0; err++; }
        }
        /// <summary>
        /// Called once per Update. The volume fade therefore moves one step per frame, and each
        /// call adds at most one new gameplay layer.
        /// </summary>
        private void UpdatePlayingMusic(bool runningSlowly)
        {
            try
            {
                // Music runs only when options are loaded, the level is not 0, the player's own
                // media is not playing and the Guide is closed.
                if (this.Options != null && this.Options[3] != 0 && MediaPlayer.GameHasControl && !Guide.IsVisible)
                {
                    // Target by level: 1 gives 25, 2 gives 38, 3 or more gives 45. After a resume
                    // from 0, reaching 38 takes 38 calls.
                    if (resumeVolume < ((this.Options[3] > 1)? ((this.Options[3] > 2)? 45 : 38) : 25))
                    {
                        resumeVolume++;
                        this.AEngine.SetGlobalVariable("Music Volume", (float)resumeVolume);
                    }
                    // The state is recognised by its type name containing the enum name.
                    if (this.gameStates.CurrentState.ToString().Contains(GameState.Splash.ToString()))
                    {
                        // A cue that is neither playing nor stopped is the prepared one from
                        // Initialize. Once the splash cue plays or ends, this starts nothing more.
                        if (PlayingMusic[0] != null
                            && !PlayingMusic[0].IsPlaying
                            && !PlayingMusic[0].IsStopped)
                        {
                            PlayingMusic[0] = MSBank.GetCue("morsegarbledairwaves_plusnoise");
                            PlayingMusic[0].SetVariable("Volume", 30f);
                            PlayingMusic[0].Play();
                            
                        }
                    }
                    else 
                    {
                        // This branch covers gameplay itself and the gameplay menus.
                        if (  this.gameStates.CurrentState.ToString().Contains(GameState.Gameplay.ToString())
                          || (  this.gameStates.CurrentState.ToString().Contains(GameState.Menu.ToString())
                             && this.gameplayMenus.Contains(((Menu)this.gameStates.CurrentState).CurrentScreen)
                             )
                           )
                        {
                            // On slow frames the work waits. skips climbs from 0 to 6 over six
                            // slow calls, and the seventh runs anyway and resets it.
                            if (!runningSlowly || this.skips > 5)
                            {
                                this.skips = 0;
                                // Slot 0 is paused only by the Guide branch below. The fade
                                // restarts from 0 and each layer that reports playing is resumed
                                // with it.
                                if (PlayingMusic[0].IsPaused)
                                {
                                    resumeVolume = 0;
                                    PlayingMusic[0].Resume();
                                    for (int i = 1; i < PlayingMusic.Length; i++)
                                    {
                                        if (PlayingMusic[i] != null && PlayingMusic[i].IsPlaying)
                                        {
                                            PlayingMusic[i].Resume();
                                        }
                                    }
                                }
                                Random myRand = new Random();
                                // Only the lowest empty or finished slot is tried, and the loop
                                // breaks after it whether or not a cue starts. The chance is 1 in
                                // 49 for slot 0, 1 in 343 for slot 1 and 1 in 16807 for slot 4.
                                for (int i = 0; i < PlayingMusic.Length; i++)
                                {
                                    if (PlayingMusic[i] == null || !PlayingMusic[i].IsPlaying)
                                    {
                                        if (myRand.Next((int)(Math.Pow(7, i + 2))) != 0) { break; }//Random 1 in 7^(i+2) chance of playing this one
                                        // Slots 0 and 2 choose BaseLine1 to BaseLine5, so cueIndex
                                        // 3 gives "BaseLine4". Slots 1, 3 and 4 choose one of the
                                        // seven MusicList names.
                                        int cueIndex = myRand.Next((i == 0 || i == 2) ? 5 : 7);
                                        String cueName = "BaseLine1";
                                        switch (i)
                                        {
                                            case 0: cueName = "BaseLine" + (1 + cueIndex); break;
                                            case 1: cueName = MusicList[cueIndex]; break;
                                            case 2: cueName = "BaseLine" + (1 + cueIndex); break;
                                            case 3: cueName = MusicList[cueIndex]; break;
                                            case 4: cueName = MusicList[cueIndex]; break;
                                        }
                                        PlayingMusic[i] = MSBank.GetCue(cueName);
                                        PlayingMusic[i].SetVariable("Volume", 50f);
                                        PlayingMusic[i].Play();
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                this.skips++;
                            }
                        }
                        else
                        {
                            // Outside gameplay, slot 0 must be playing the menu track. If it has
                            // stopped or holds any other cue, every playing cue is stopped at once
                            // and the menu track restarts at volume 42.
                            if (PlayingMusic[0] != null)
                            {
                                if (!PlayingMusic[0].IsPlaying || PlayingMusic[0].Name != "LAY0R3D_NEW")
                                {
                                    for (int i = 0; i < PlayingMusic.Length; i++)
                                    {

                                        if (PlayingMusic[i] != null && PlayingMusic[i].IsPlaying)
                                        {
                                            PlayingMusic[i].Stop(AudioStopOptions.Immediate);
                                        }
                                    }
                                    PlayingMusic[0] = MSBank.GetCue("LAY0R3D_NEW");
                                    PlayingMusic[0].SetVariable("Volume", 42f);
                                    PlayingMusic[0].Play();
                                }
                                else if (PlayingMusic[0].IsPaused)
                                {
                                    resumeVolume = 0;
                                    PlayingMusic[0].Resume();
                                    for (int i = 1; i < PlayingMusic.Length; i++)
                                    {
                                        if (PlayingMusic[i] != null && PlayingMusic[i].IsPlaying)
                                        {
                                            PlayingMusic[i].Resume();
                                        }
                                    }
                                }
                            }
                            else
                            {
                                PlayingMusic[0] = MSBank.GetCue("LAY0R3D_NEW");
                                PlayingMusic[0].SetVariable("Volume", 42f);
                                PlayingMusic[0].Play();
                            }

                        }
                    }
                }
                else if (Guide.IsVisible)
                {
                    if (!this.gameStates.CurrentState.ToString().Contains(GameState.Menu.ToString()) 
                        || ((Menu)this.gameStates[GameState.Menu]).CurrentScreen != Menu.Screens.Join)
                    {
                        // A fade-out starts from the level target. At level 2 it begins at 38 and
                        // reaches 0 after 38 calls.
                        if (resumeVolume == 0 && PlayingMusic[0] != null && !PlayingMusic[0].IsPaused)
                        {
                            resumeVolume = ((this.Options[3] > 1) ? ((this.Options[3] > 2) ? 45 : 38) : 25);
                        }

                        if (resumeVolume > 0)
                        {
                            resumeVolume--;
                            this.AEngine.SetGlobalVariable("Music Volume", (float)resumeVolume);
                        }
                        // At zero, slot 0 and every layer still playing are paused; they are
                        // resumed once the Guide closes.
                        if (resumeVolume == 0)
                        {
                            if (PlayingMusic[0] != null 
                                && PlayingMusic[0].IsPlaying 
                                && !PlayingMusic[0].IsPaused)
                            {
                                PlayingMusic[0].Pause();
                            }
                            for (int i = 1; i < PlayingMusic.Length; i++)
                            {

                                if (PlayingMusic[i] != null && PlayingMusic[i].IsPlaying && !PlayingMusic[i].IsPaused)
                                {
                                    PlayingMusic[i].Pause();
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                int err = 0;
                err++;
            }
        }
        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {
            // The active state draws itself first, and base.Draw then draws any drawable
            // components.
            if (gameStates != null && gameStates.CurrentState != null)
            {
                gameStates.CurrentState.Draw();
            }
            base.Draw(gameTime);
        }
    }
}

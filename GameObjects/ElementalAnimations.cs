/*
 * Plays the short per-player effects that follow a matched element on the board (fire, water,
 * acid, bomb and quake), plus a separate fireworks burst. StartAnimating records which area index
 * is animating and builds the sprites it needs in a per-player dictionary. Those sprites are keyed
 * by strings built from the cell number row * NumCols + col, and the method also clears the
 * matched squares. Update advances that state from an accumulated per-player clock and, once 2000
 * ms have passed, restores the board and calls InformAnimationDone on the Gameplay controller;
 * Draw renders each active effect inside its own viewport. The fireworks methods reuse the same
 * per-player clock and fragment arrays as the bomb, so running both for one player at once makes
 * them overwrite each other's state.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using DorteNia.Utilities;

namespace DorteNia.GameObjects
{
    /// <summary>
    /// Initialize must run before any other member except the constructor, because every per-player
    /// array and every content asset that Update, Draw and StartAnimating index is created there.
    /// </summary>
    internal class ElementalAnimations : IGameObject
    {
        private Game1 game;
        private DorteNia.GameObjects.States.Gameplay GameController;
        private SpriteBatch spriteBatch;

        /// <summary>
        /// Per player, maps an area index (the key passed to GameController.AreaLocs and
        /// NearbyLocs) to the element animating there; a non-empty map is what InProgress reports
        /// and what Update and Draw iterate.
        /// </summary>
        private Dictionary<int, Element.Elements>[] dCurrentAnimations;

        /// <summary>
        /// Per-player sprites keyed by effect name plus cell number: "fireburn" + cell + layer
        /// digit, "watercolumn" + cell, "aciddrop" + cell, and "quakecloud" + frame 1 to 9. Update
        /// and Draw test ContainsKey before using a cell key, because StartAnimating creates
        /// sprites only for some cells of an area.
        /// </summary>
        private Dictionary<string, SimpleSprite>[] dAniSprites;
        /// <summary>
        /// Milliseconds since StartAnimating or StartFireworks for each player; Update ends an
        /// animation once this reaches 2000, and the bomb, splash and fade timings are all measured
        /// against it.
        /// </summary>
        private double[] aniElapsedTime;
        /// <summary>
        /// Milliseconds since the last quake step. StartAnimating sets it to positive infinity and
        /// only the Quake branch of Update sets it back to zero, so the 20 ms and 100 ms thresholds
        /// pass on the first Update after a start.
        /// </summary>
        private double[] lastUpdate;
        private System.Random rand = new Random();

        /// <summary>
        /// Cue names indexed by PlayQuickCue's argument: acid start uses 0, fire 1, the bomb burst
        /// 2, water 3, each quake step 4 and an acid drop landing 5.
        /// </summary>
        private Dictionary<int, string> ElementEffectList = new Dictionary<int, string>()
        {
            {0, "Boil-pd"},
            {1, "Burn-pd"},
            {2, "Explode-soundone"},
            {3, "Gust-soundtwo"},
            {4, "QuakeRow"},
            {5, "water-drop-pd"}
        };
        private List<Cue> ElementCueList = new List<Cue>();

        /// <summary>
        /// The length check stops a query for player 1 from indexing past the single slot created
        /// in single-player mode; such a query returns false.
        /// </summary>
        public bool InProgress(int player) { return dCurrentAnimations.Length > player && dCurrentAnimations[player].Count > 0; }

        public ElementalAnimations(Game1 g, DorteNia.GameObjects.States.Gameplay gp)
        {
            game = g;
            GameController = gp;
        }

#region formerdrawelementstuff

        /// <summary>
        /// Vertex layout of one position and two four-component texture coordinates; VertexElements
        /// places them at byte offsets 0, 12 and 28, and 12 + 16 + 16 bytes give the SizeInBytes of
        /// 44.
        /// </summary>
        public struct VertexEffect
        {
            public Vector3 Position;
            public Vector4 TexCoord;
            public Vector4 AdditionalInfo;
            public VertexEffect(Vector3 Position, Vector4 TexCoord, Vector4 AdditionalInfo)
            {
                this.Position = Position;
                this.TexCoord = TexCoord;
                this.AdditionalInfo = AdditionalInfo;
            }
            /// <summary>
            /// Builds a vertex with every component set to -10; the bool argument is never read and
            /// only selects this overload.
            /// </summary>
            public VertexEffect(bool trash)
            {
                Position = new Vector3(-10, -10, 0);
                TexCoord = new Vector4(-10, -10, -10, -10);
                AdditionalInfo = new Vector4(-10, -10, -10, -10);
            }

            public static readonly VertexElement[] VertexElements =
	        {
	            new VertexElement(0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0),
	            new VertexElement(12, VertexElementFormat.Vector4, VertexElementUsage.TextureCoordinate, 0),
		        new VertexElement(28, VertexElementFormat.Vector4, VertexElementUsage.TextureCoordinate, 1),
	        };
            public static readonly int SizeInBytes = 44;// sizeof(float) * (3 + 4 + 4);
        }

#endregion

        Matrix projectionMatrix;
        Matrix viewMatrix;
        Texture2D splashTexture;
        int numFirePics = 0;
        /// <summary>
        /// Per player, maps a cell number to whether that cell's acid drop has landed.
        /// StartAnimating sets it false and Update sets it true, so the landing work runs once per
        /// drop.
        /// </summary>
        Dictionary<int, bool>[] dAcidHit;
        /// <summary>
        /// Per player, maps a cell number to the aniElapsedTime at which that cell's water column
        /// reached its square, or 0 while it is still falling. Update and Draw treat a value above
        /// 0 as landed, and SplashParticleLocation measures the splash from it.
        /// </summary>
        Dictionary<int, double>[] dWaterHit;
        Effect splash;

        int cCurrentWater;
        /// <summary>
        /// Per player, set once the bomb has passed 500 ms and hidden its squares; Update uses it
        /// to run the burst setup a single time, and Draw draws fragments only after it is set.
        /// </summary>
        bool[] bombTransparentCenter = new bool[2];
        /// <summary>
        /// lBombFragment2[player][1] holds 24 fixed outward offsets and lBombFragment2[player][0]
        /// holds the current offsets. Update and UpdateFireworks grow the current offsets from zero
        /// in proportion to the fixed ones as time passes.
        /// </summary>
        Point[][][] lBombFragment2;
        Effect explosion;
        Texture2D explosionTexture;
        List<Square>[] lQuakeMovement;
        /// <summary>
        /// Row passed to CompressColsBelowRow on the next quake step; it starts at the row of the
        /// highest square and moves down by one with each step.
        /// </summary>
        int[] rCurrentQuake = new int[2];
        /// <summary>
        /// Index of the quake cloud frame to draw; it starts at -5 so the first steps show no
        /// cloud, and Draw uses only frames 1 to 9.
        /// </summary>
        int[] currentQuakeFrame = new int[2];
        /// <summary>
        /// Per-player shake offsets for the quake; Update flips their signs on every shake, so the
        /// squares alternately move by (-3, +2) and (+3, -2).
        /// </summary>
        int[] xMovement = new int[2] { 3,3};
        int[] yMovement = new int[2] { -2,-2 };

        #region bombfrags

        bool bombThreadStarted = false, bombThreadDone;
        int[] bombIndex;
        int playerBomb = -1;

        #endregion

        /// <summary>
        /// Creates the per-player containers with 1 slot in single-player mode and 2 otherwise,
        /// while aniElapsedTime, lastUpdate, bombIndex and the other two-slot arrays always get 2.
        /// It also loads the fragment texture and the splash and explosion effects and textures,
        /// and resets the quake shake offsets to their starting signs.
        /// </summary>
        public void Initialize()
        {
            spriteBatch = new SpriteBatch(game.GraphicsDevice);
            dCurrentAnimations = new Dictionary<int, Element.Elements>[game.singlePlayer ? 1 : 2];
            dAniSprites = new Dictionary<string, SimpleSprite>[game.singlePlayer ? 1 : 2];
            dWaterHit = new Dictionary<int, double>[game.singlePlayer ? 1 : 2];
            dAcidHit = new Dictionary<int, bool>[game.singlePlayer ? 1 : 2];
            lBombFragment2 = new Point[game.singlePlayer ? 1 : 2][][];

            onePixelTex = game.Content.Load<Texture2D>(game.Content.RootDirectory + "\\Textures\\Animation\\explosionfrag");
            lQuakeMovement = new List<Square>[game.singlePlayer ? 1 : 2];
            for (int player = 0; player < (game.singlePlayer ? 1 : 2) ; player++)
            {
                dCurrentAnimations[player] = new Dictionary<int, Element.Elements>();
                dAniSprites[player] = new Dictionary<string, SimpleSprite>();
                dWaterHit[player] = new Dictionary<int, double>();
                dAcidHit[player] = new Dictionary<int, bool>();
                lBombFragment2[player] = new Point[2][];
                // Slot 0 holds the 24 current fragment offsets, which stay at (0, 0) until the
                // bomb expands them.
                for (int i = 0; i < 2; i++) { lBombFragment2[player][i] = new Point[24]; }
                for (int i = 0; i < 24; i++)
                {
                    // Base offsets lie on a circle every 15 degrees (2π/24), with radius 100 at
                    // even indices and 90 at odd ones, giving a jagged ring. For example, i = 6
                    // gives (0, 100) and i = 1 gives (86, 23) after truncation to int.
                    if (i % 2 == 1) { lBombFragment2[player][1][i] = new Point((int)(90 * Math.Cos(2 * Math.PI / 24 * i)), (int)(90 * Math.Sin(2 * Math.PI / 24 * i))); }
                    else { lBombFragment2[player][1][i] = new Point((int)(100 * Math.Cos(2 * Math.PI / 24 * i)), (int)(100 * Math.Sin(2 * Math.PI / 24 * i))); }
                }
                lQuakeMovement[player] = new List<Square>();
            }
            aniElapsedTime = new double[2];
            lastUpdate = new double[2];
            bombIndex = new int[2];

            xMovement = new int[2] { 3, 3 };
            yMovement = new int[2] { -2, -2 };
            splash = game.Content.Load<Effect>(game.Content.RootDirectory + "\\Textures\\effects\\effect1");
            splashTexture = game.Content.Load<Texture2D>(game.Content.RootDirectory + "\\Textures\\effects\\splash");
            explosion = game.Content.Load<Effect>(game.Content.RootDirectory + "\\Textures\\effects\\red");
            explosionTexture = game.Content.Load<Texture2D>(game.Content.RootDirectory + "\\Textures\\effects\\explosion");

            projectionMatrix = Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4, game.GraphicsDevice.Viewport.AspectRatio, 0.5f, 1000);
            viewMatrix = Matrix.CreateLookAt(new Vector3(0, 0, 20), new Vector3(0, 0, -1), new Vector3(0, 1, 0));
        }
        /// <summary>
        /// Advances one player's animations by the elapsed time. A negative argument selects player
        /// 1 and is made positive, so callers pass minus the milliseconds for the second board.
        /// Under 2000 ms each active element's branch runs once per call; at or past 2000 ms the
        /// else branch restores the board and reports completion.
        /// </summary>
        public void Update(double ElapsedMilliseconds)
        {
            int player = 0;
            if (ElapsedMilliseconds < 0) { player = 1; ElapsedMilliseconds *= -1; }
            aniElapsedTime[player] += ElapsedMilliseconds;
            lastUpdate[player] += ElapsedMilliseconds;
            if (aniElapsedTime[player] < 2000)
            {
                // Returns early while less than 20 ms have passed since the last quake step.
                // Because lastUpdate stays infinite after StartAnimating until a quake step resets
                // it, this only spaces out later quake updates.
                if (lastUpdate[player] < 20) { return; }

                foreach (KeyValuePair<int, Element.Elements> kvp in dCurrentAnimations[player])
                {
                    switch (kvp.Value)
                    {
                        case Element.Elements.Fire:
                            // On every update, each fire layer of a cell whose target row is
                            // inside the nearby area jumps to a random horizontal offset from -119
                            // to -11 at full scale, so the layer positions change each update
                            // inside the 32-pixel window Draw gives them.
                            foreach (Point p in GameController.AreaLocs(player, kvp.Key))
                            {
                                for (int i = 0; i < 5; i++)
                                {
                                    // For cell (2, 3) on a board with 8 columns the cell number is
                                    // 19, so layer 4 is keyed "fireburn194"; because the layer is
                                    // always one trailing digit, keys from different cells cannot
                                    // collide.
                                    if (dAniSprites[player].ContainsKey("fireburn" + ((p.X * GameController.NumCols) + p.Y).ToString() + i.ToString()))
                                    {
                                        int targetRow = GameController.FindFireTargetRow(player, p.X, p.Y);
                                        if (GameController.NearbyLocs(player, kvp.Key).Contains(new Point(targetRow, p.Y)))
                                        {
                                            dAniSprites[player]["fireburn" + ((p.X * GameController.NumCols) + p.Y).ToString() + i.ToString()].PosX = rand.Next(-119, -10);
                                            dAniSprites[player]["fireburn" + ((p.X * GameController.NumCols) + p.Y).ToString() + i.ToString()].Scale = 1;
                                        }
                                    }
                                }
                            }
                            break;
                        case Element.Elements.Water:
                            Trace.WriteLine("+++WaterUpdate");
                            foreach (Point p in GameController.AreaLocs(player, kvp.Key))
                            {
                                if (dAniSprites[player].ContainsKey("watercolumn" + ((p.X * GameController.NumCols) + p.Y).ToString()))
                                {
                                    // A recorded landing time means the column has reached its
                                    // square, so only the splash shader's timer is advanced.
                                    if (dWaterHit[player][(p.X * GameController.NumCols) + p.Y] > 0)
                                    {
                                        splash.Parameters["fTimer"].SetValue(((float)aniElapsedTime[player]));
                                    }
                                    else
                                    {
                                        // Otherwise the column slides down 32 pixels per update
                                        // and is clamped at -32 times the cell's row, and the
                                        // clamp also records the landing time. The two tests run
                                        // in sequence in the same call, so an overshooting step is
                                        // clamped at once. For row 3 the stop is -96 and the start
                                        // is -579, so the sixteenth update moves the column from
                                        // -99 to -67, which is then clamped to -96.
                                        if (dAniSprites[player]["watercolumn" + ((p.X * GameController.NumCols) + p.Y).ToString()].PosY < -32 * p.X)
                                        {
                                            dAniSprites[player]["watercolumn" + ((p.X * GameController.NumCols) + p.Y).ToString()].PosY += 32;
                                        }
                                        if (dAniSprites[player]["watercolumn" + ((p.X * GameController.NumCols) + p.Y).ToString()].PosY > -32 * p.X)
                                        {
                                            dAniSprites[player]["watercolumn" + ((p.X * GameController.NumCols) + p.Y).ToString()].PosY = -32 * p.X;
                                            dWaterHit[player][(p.X * GameController.NumCols) + p.Y] = aniElapsedTime[player];
                                        }
                                    }
                                }
                            }
                            break;
                        case Element.Elements.Acid:
                            foreach (Point p in GameController.AreaLocs(player, kvp.Key))
                            {
                                // The drop falls through its own SimpleSprite.Update until its top
                                // reaches 10 pixels into the target row, that is targetRow * 32 +
                                // 10.
                                int targetRow = GameController.FindAcidTargetRow(player, p.X, p.Y);
                                if (dAniSprites[player].ContainsKey("aciddrop" + ((p.X * GameController.NumCols) + p.Y).ToString()))
                                {
                                    if (dAniSprites[player]["aciddrop" + ((p.X * GameController.NumCols) + p.Y).ToString()].PosY < (targetRow * 32) + 10) { dAniSprites[player]["aciddrop" + ((p.X * GameController.NumCols) + p.Y).ToString()].Update(ElapsedMilliseconds); }
                                    else
                                    {
                                        // The dAcidHit guard makes the landing swap run once: the
                                        // sprite turns into a 32x32 acidhit0 image placed on the
                                        // target square, with its vertical velocity set to 0.
                                        if (!dAcidHit[player][(p.X * GameController.NumCols) + p.Y])
                                        {
                                            dAcidHit[player][(p.X * GameController.NumCols) + p.Y] = true;
                                            dAniSprites[player]["aciddrop" + ((p.X * GameController.NumCols) + p.Y).ToString()].SourceTexture = game.textureManager.textureContent["acidhit0"];
                                            dAniSprites[player]["aciddrop" + ((p.X * GameController.NumCols) + p.Y).ToString()].Initialize();
                                            dAniSprites[player]["aciddrop" + ((p.X * GameController.NumCols) + p.Y).ToString()].VelocityY = 0;
                                            dAniSprites[player]["aciddrop" + ((p.X * GameController.NumCols) + p.Y).ToString()].PosY = targetRow * 32;
                                            dAniSprites[player]["aciddrop" + ((p.X * GameController.NumCols) + p.Y).ToString()].PosX = p.Y * 32;
                                            dAniSprites[player]["aciddrop" + ((p.X * GameController.NumCols) + p.Y).ToString()].Size = new Vector2(32, 32);
                                            dAniSprites[player]["aciddrop" + ((p.X * GameController.NumCols) + p.Y).ToString()].Update(0);

                                            // A target row equal to NumRows lies below the board.
                                            // Only a row inside the board has its square turned
                                            // into acid, with a random picture 0 to 3, and plays
                                            // landing cue 5.
                                            if (targetRow < GameController.NumRows)
                                            {
                                                PlayQuickCue(5);
                                                GameController.Fields[player][targetRow][p.Y].PicIndex = rand.Next(4);
                                                GameController.Fields[player][targetRow][p.Y].SetNewTexture(Element.Elements.Acid, GameController.Fields[player][targetRow][p.Y].PicIndex);
                                                GameController.Fields[player][targetRow][p.Y].Element = Element.Elements.Acid;
                                                GameController.Fields[player][targetRow][p.Y].Initialize();
                                            }
                                        }
                                    }
                                }
                            }
                            break;
                        case Element.Elements.Bomb:
                            // During the first 500 ms, every square of the area and of the nearby
                            // ring is whitened by 0.09. This happens only on calls where the
                            // truncated clock is an exact multiple of 50, so the total whitening
                            // depends on how the frame times fall.
                            if (aniElapsedTime[player] < 500) 
                            { 
                                if((int)aniElapsedTime[player] % 50 == 0)
                                {
                                    foreach (Point p in GameController.AreaLocs(player, kvp.Key))
                                    {
                                        GameController.Fields[player][p.X][p.Y].WhiteSaturation += .09F;
                                    }
                                    foreach (Point p in GameController.NearbyLocs(player, kvp.Key))
                                    {
                                        GameController.Fields[player][p.X][p.Y].WhiteSaturation += .09F;
                                    }
                                }
                            }
                            else if (!bombTransparentCenter[player])
                            {
                                CreateBombFrags(player);
                                XBCInput.SetMotors(XBCInput.PlayerIndexNum(player), 7.0f, 5.0f);
                                bombTransparentCenter[player] = true;
                                foreach (Point p in GameController.AreaLocs(player, kvp.Key))
                                {
                                     GameController.Fields[player][p.X][p.Y].IsVisible = false;
                                }
                                foreach (Point p in GameController.NearbyLocs(player, kvp.Key))
                                {
                                    GameController.Fields[player][p.X][p.Y].IsVisible = false;
                                }

                                PlayQuickCue(2);
                            }
                            else
                            {
                                // After setup, the current offsets grow linearly from zero at one
                                // full base offset per 1000 ms past the 500 ms mark, in integer
                                // arithmetic. For example, base (100, 0) at 1100 ms gives (60, 0),
                                // and at 2000 ms it gives (150, 0).
                                for (int i = 0; i < lBombFragment2[player][0].Length; i++)
                                {
                                    lBombFragment2[player][0][i].X = (lBombFragment2[player][1][i].X * (int)(aniElapsedTime[player] - 500)) / 1000;
                                    lBombFragment2[player][0][i].Y = (lBombFragment2[player][1][i].Y * (int)(aniElapsedTime[player] - 500)) / 1000;
                                }
                            }
                            break;
                        case Element.Elements.Quake:
                            // Each call past 20 ms flips both shake offsets and adds them to every
                            // square's UpperLeft. Draw reads UpperLeft.X as the vertical pixel
                            // position and UpperLeft.Y as the horizontal one.
                            if (lastUpdate[player] > 20) 
                            {
                                xMovement[player] = -1*xMovement[player];
                                yMovement[player] = -1*yMovement[player];
                                foreach (Square[] fieldRow in GameController.Fields[player])
                                {
                                    foreach (Square square in fieldRow)
                                    {
                                        square.UpperLeft = new Point(square.UpperLeft.X + xMovement[player], square.UpperLeft.Y + yMovement[player]);
                                        
                                    }
                                }
                            }
                            // Past 100 ms a quake step runs: the cloud frame advances, the columns
                            // below the current row are compressed and that row moves one down,
                            // each motor gets a random rumble from 0 to 9, cue 4 plays, and
                            // lastUpdate resets. The shake test above reads lastUpdate before this
                            // reset, so a step call also shakes.
                            if (lastUpdate[player] > 100)
                            {
                                currentQuakeFrame[player]++;
                                GameController.CompressColsBelowRow(player, rCurrentQuake[player]);
                                rCurrentQuake[player]++;
                                lastUpdate[player] = 0;
                                GameController.XBoxMotors(player == 1 ? XBCInput.Player2 : XBCInput.Player1, rand.Next(10), rand.Next(10));
                                PlayQuickCue(4);
                            }
                            break;
                    }
                }
            }
            else //The animation is over, remove it.
            {
                // At the end, bomb squares are made visible and unwhitened again, a quake has its
                // square positions reset by the controller, the rumble stops, and the animation
                // map is cleared before the controller is told. aniElapsedTime stays at or past
                // 2000, so later calls for this player land here again with an empty map and call
                // InformAnimationDone again, until StartAnimating restarts the clock.
                foreach (KeyValuePair<int, Element.Elements> kvp in dCurrentAnimations[player])
                {
                    if (kvp.Value == Element.Elements.Bomb)
                    {
                        foreach (Point p in GameController.AreaLocs(player, kvp.Key))
                        {
                            GameController.Fields[player][p.X][p.Y].IsVisible = true;
                            GameController.Fields[player][p.X][p.Y].WhiteSaturation = 0;
                        }
                        foreach (Point p in GameController.NearbyLocs(player, kvp.Key))
                        {
                            GameController.Fields[player][p.X][p.Y].IsVisible = true;
                            GameController.Fields[player][p.X][p.Y].WhiteSaturation = 0;
                        }
                    }
                    if (kvp.Value == Element.Elements.Quake)
                    {
                        GameController.ResetFieldPositionsAfterQuake();
                    }
                }
                GameController.XBoxMotors(player == 1 ? XBCInput.Player2 : XBCInput.Player1, 0, 0);
                dCurrentAnimations[player].Clear();

                GameController.InformAnimationDone(player);
            }
        }
        private void CreateExplosionVertices(int player, float time)
        {
            int numParticles = 20;
            for (int i = 0; i < numParticles; i++)
            {
                Vector3 startPosition = new Vector3(200, 200, 1);
                float X = (((float)rand.NextDouble()) - .5F) / 2F;
                float Y = ((float)rand.NextDouble()) * 3F;
                float Z = 0;
                Vector3 randomness = new Vector3(X,Y,Z);
                randomness.Normalize();

                float StartVelocity = (float)rand.NextDouble();
                StartVelocity = StartVelocity / 4 * 3 + .25F;
            }
        }
        public void CreateBombFragsThread(int player, int i) { }
        /// <summary>
        /// Puts every current fragment offset back at (0, 0), the centre of its cell, and leaves
        /// the fixed base ring untouched; both the bomb burst and StartFireworks start from here.
        /// </summary>
        private void CreateBombFrags(int player)
        {
            for (int i = 0; i < lBombFragment2[player][0].Length; i++)
            {
                lBombFragment2[player][0][i].X = 0;
                lBombFragment2[player][0][i].Y = 0;
            }
        }
        /// <summary>
        /// Texture stretched over each 16x16 fragment square in the bomb and fireworks drawing; it
        /// is loaded in Initialize.
        /// </summary>
        Texture2D onePixelTex;

        /// <summary>
        /// Draws every player's active effects. Each case points the graphics device at a viewport
        /// placed over that player's board, so sprite coordinates are relative to that viewport;
        /// the viewport saved at entry is restored after each player.
        /// </summary>
        public void Draw()
        {
            Viewport saveMe = game.GraphicsDevice.Viewport;
            foreach (int playerNum in XBCInput.PlayersList())
            {
                // PlayerNumber turns each entry of PlayersList into the index used for the
                // per-player arrays here.
                int i = XBCInput.PlayerNumber(playerNum);
                foreach (KeyValuePair<int, Element.Elements> kvp in dCurrentAnimations[i])
                {
                    switch (kvp.Value)
                    {
                        case Element.Elements.Fire:
                            // Each fire layer is drawn in a 32x64 window whose top is 32 pixels
                            // above the square, so it covers the square and the one above it. Its
                            // horizontal placement adds the single-player offset, or the second
                            // board's offset for player 1.
                            Viewport v = new Viewport();
                            v.Width = 32;
                            v.Height = 64;
                            foreach (Point p in GameController.AreaLocs(i, kvp.Key))
                            {
                                for (int j = 0; j < 5; j++)
                                {
                                    if (dAniSprites[i].ContainsKey("fireburn" + ((p.X * GameController.NumCols) + p.Y).ToString() + j.ToString()))
                                    {
                                        int cellX = game.OffsetX_TitleSafeAreaLeft + GameController.Fields[i][p.X][p.Y].UpperLeft.Y;
                                        if (game.singlePlayerLayout) { v.X = cellX + game.OffsetX_SinglePlayer; } else { v.X = cellX + (i > 0 ? game.OffsetX_Player2 : 0); }
                                        v.Y = game.OffsetY_TitleSafeAreaTop + GameController.Fields[i][p.X][p.Y].UpperLeft.X - 32;
                                        game.GraphicsDevice.Viewport = v;
                                        dAniSprites[i]["fireburn" + ((p.X * GameController.NumCols) + p.Y).ToString() + j.ToString()].Draw();
                                    }
                                }
                            }
                            break;
                        case Element.Elements.Water:
                            Viewport v2 = new Viewport();
                            v2.Width = 32;
                            v2.Height = GameController.NumRows * 32;
                            foreach (Point p in GameController.AreaLocs(i, kvp.Key))
                            {
                                if (dAniSprites[i].ContainsKey("watercolumn" + ((p.X * GameController.NumCols) + p.Y).ToString()))
                                {
                                    // The water window starts 24 pixels below the square's top and
                                    // runs to the bottom of the board, with height NumRows * 32 -
                                    // row * 32 - 24. For example, 10 rows and row 3 give 320 - 96
                                    // - 24 = 200 pixels.
                                    v2.Height = (GameController.NumRows * 32) - (p.X * 32) - 24;
                                    int cellX = game.OffsetX_TitleSafeAreaLeft + GameController.Fields[i][p.X][p.Y].UpperLeft.Y;
                                    if (game.singlePlayerLayout) { v2.X = cellX + game.OffsetX_SinglePlayer; } else { v2.X = cellX + (i > 0 ? game.OffsetX_Player2 : 0); }

                                    v2.Y = game.OffsetY_TitleSafeAreaTop + GameController.Fields[i][p.X][p.Y].UpperLeft.X + 24;
                                    Trace.WriteLine(p.X.ToString() + p.Y.ToString() + "water viewport Y:" + v2.Y.ToString());
                                    game.GraphicsDevice.Viewport = v2;
                                    dAniSprites[i]["watercolumn" + ((p.X * GameController.NumCols) + p.Y).ToString()].Draw();
                                    // The saved viewport is restored before the splash, so the
                                    // splash is placed in that viewport's coordinates, which
                                    // SplashParticleLocation computes including the second board's
                                    // offset.
                                    game.GraphicsDevice.Viewport = saveMe;
                                    if (dWaterHit[i][(p.X * GameController.NumCols) + p.Y] > 0)
                                    {
                                        // The splash texture is drawn once per shader pass, each
                                        // time in its own sprite batch, and depth writes are
                                        // turned back on after the passes.
                                        splash.Parameters["splashTexture"].SetValue(splashTexture);
                                        splash.Begin();
                                        foreach (EffectPass ep in splash.CurrentTechnique.Passes)
                                        {
                                            ep.Begin();
                                            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.SaveState);
                                            spriteBatch.Draw(
                                            splashTexture,
                                            SplashParticleLocation(aniElapsedTime[i], 20, p.X, p.Y, i),
                                            new Color(255, 255, 255, 150)
                                            );
                                            spriteBatch.End();
                                            ep.End();
                                        }
                                        splash.End();
                                        //need this back on after spritebatch done...
                                        game.GraphicsDevice.RenderState.DepthBufferWriteEnable = true;
                                    }
                                }
                            }
                            break;
                        case Element.Elements.Acid:
                            // Acid uses one board-sized viewport for all drops, which matches the
                            // board-relative PosX and PosY set in StartAnimating and Update.
                            Viewport v3 = new Viewport();
                            v3.X = game.OffsetX_TitleSafeAreaLeft + (game.singlePlayerLayout ? game.OffsetX_SinglePlayer : 0) + (i > 0 ? game.OffsetX_Player2 : 0);
                            v3.Y = game.OffsetY_TitleSafeAreaTop;
                            v3.Width = GameController.NumCols * 32;
                            v3.Height = GameController.NumRows * 32;
                            game.GraphicsDevice.Viewport = v3;
                            foreach (Point p in GameController.AreaLocs(i, kvp.Key))
                            {
                                if (dAniSprites[i].ContainsKey("aciddrop" + ((p.X * GameController.NumCols) + p.Y).ToString()))
                                {
                                    dAniSprites[i]["aciddrop" + ((p.X * GameController.NumCols) + p.Y).ToString()].Draw();
                                }
                            }
                            break;
                        case Element.Elements.Bomb:
                            // The bomb window extends 40 pixels past the board on each side and 40
                            // below it, so fragments can fly past the board's edges; offsetX adds
                            // the same 40 to map a column into the window.
                            Viewport v4 = new Viewport();
                            v4.X = game.OffsetX_TitleSafeAreaLeft + (i > 0 ? game.OffsetX_Player2 : 0) - 40;
                            v4.Y = game.OffsetY_TitleSafeAreaTop;
                            v4.Width = 32 * GameController.NumCols + 80;
                            v4.Height = 32 * GameController.NumRows + 40;
                            game.GraphicsDevice.Viewport = v4;

                            if (bombTransparentCenter[i])
                            {
                                Color color1, color2;
                                // color1 fades from white toward transparent over 1200 ms after
                                // the 500 ms burst; at 1100 ms the blend amount is (1100 - 500) /
                                // 1200 = 0.5.
                                color1 = Color.Lerp(Color.White, Color.TransparentWhite, ((float)(aniElapsedTime[i] - 500) / 1200));
                                color2 = color1;
                                foreach (Point p in GameController.NearbyLocs(i, kvp.Key))
                                {
                                    int offsetX = (32 * p.Y) + 40;
                                    int offsetY = (32 * p.X);
                                    try
                                    {
                                        spriteBatch.Begin(SpriteBlendMode.Additive);
                                        // Each fragment is drawn at fractions r of the way from
                                        // its current offset toward current plus base, faded
                                        // further by 4 * r, with a fresh random jitter of -7 to +7
                                        // pixels on each axis every frame.
                                        for (float r = .2f; r < .4f; r += .1f)
                                        {
                                            color2 = Color.Lerp(color1, Color.TransparentWhite, 4 * r);
                                            for (int k = 0; k < lBombFragment2[i][0].Length; k++)
                                            {
                                                spriteBatch.Draw(
                                                    onePixelTex,
                                                    new Rectangle(
                                                        offsetX + rand.Next(15) - 7 + (int)MathHelper.Lerp(lBombFragment2[i][0][k].X, lBombFragment2[i][0][k].X + lBombFragment2[i][1][k].X, r),
                                                        offsetY + rand.Next(15) - 7 + (int)MathHelper.Lerp(lBombFragment2[i][0][k].Y, lBombFragment2[i][0][k].Y + lBombFragment2[i][1][k].Y, r),
                                                    16, 16),
                                                    color2);
                                            }
                                        }
                                        spriteBatch.End();
                                    }
                                    catch { }
                                }
                                // The area's own squares get the same burst as the nearby ring.
                                foreach (Point p in GameController.AreaLocs(i, kvp.Key))
                                {
                                    int offsetX = (32 * p.Y) + 40;
                                    int offsetY = (32 * p.X);
                                    try
                                    {
                                        spriteBatch.Begin(SpriteBlendMode.Additive);
                                        for (float r = .2f; r < .4f; r += .1f)
                                        {
                                            color2 = Color.Lerp(color1, Color.TransparentWhite, 4 * r);
                                            for (int k = 0; k < lBombFragment2[i][0].Length; k++)
                                            {
                                                spriteBatch.Draw(
                                                    onePixelTex,
                                                    new Rectangle(
                                                        offsetX + rand.Next(15) - 7 + (int)MathHelper.Lerp(lBombFragment2[i][0][k].X, lBombFragment2[i][0][k].X + lBombFragment2[i][1][k].X, r),
                                                        offsetY + rand.Next(15) - 7 + (int)MathHelper.Lerp(lBombFragment2[i][0][k].Y, lBombFragment2[i][0][k].Y + lBombFragment2[i][1][k].Y, r),
                                                    16, 16),
                                                    color2);
                                            }
                                        }
                                        spriteBatch.End();
                                    }
                                    catch { }
                                }
                            }
                            break;
                        case Element.Elements.Quake:
                            // The cloud strip is a 400x64 window 548 pixels below the top of the
                            // safe area and 40 pixels left of the board. It is drawn with One/One
                            // blending, so the cloud adds its colour to what is behind it.
                            Viewport quakeV = new Viewport();
                            quakeV.X = game.OffsetX_TitleSafeAreaLeft + (game.singlePlayerLayout ? game.OffsetX_SinglePlayer : 0) + (i > 0 ? game.OffsetX_Player2 : 0) - 40;
                            quakeV.Y = game.OffsetY_TitleSafeAreaTop + 548;
                            quakeV.Width = 400;
                            quakeV.Height = 64;
                            game.GraphicsDevice.Viewport = quakeV;
                            game.GraphicsDevice.RenderState.AlphaBlendEnable = true;
                            game.GraphicsDevice.RenderState.SourceBlend = Blend.One;
                            game.GraphicsDevice.RenderState.DestinationBlend = Blend.One;
                            // Only frames 1 to 9 have sprites, so this bound keeps the dictionary
                            // lookup valid during the first steps after the -5 start and after
                            // frame 9.
                            if (currentQuakeFrame[i] > 0 && currentQuakeFrame[i] < 10)
                                dAniSprites[i]["quakecloud" + (currentQuakeFrame[i]).ToString()].Draw();
                            game.GraphicsDevice.RenderState.AlphaBlendEnable = false;
                            break;
                    }
                }
                game.GraphicsDevice.Viewport = saveMe;
            }
        }

        // Fireworks!!!!!!!
        public  bool FireworksDone = true;
        /// <summary>
        /// Restarts the player's clock at 0 and the fragments at the centre, and clears
        /// FireworksDone; UpdateFireworks and DrawFireworks then run from this shared state.
        /// </summary>
        public void StartFireworks(int player)
        {
            aniElapsedTime[player] = 0;
            CreateBombFrags(player);
            FireworksDone = false;
        }

        /// <summary>
        /// Grows each current offset to base * elapsed / 1000 in integer arithmetic. Base (100, 0)
        /// gives (50, 0) at 500 ms and about (200, 0) just past 2000 ms, when FireworksDone is set.
        /// </summary>
        public void UpdateFireworks(double ElapsedMilliseconds, int player)
        {
            aniElapsedTime[player] += ElapsedMilliseconds;

            for (int i = 0; i < lBombFragment2[player][0].Length; i++)
            {
                lBombFragment2[player][0][i].X = (lBombFragment2[player][1][i].X * (int)aniElapsedTime[player]) / 1000;
                lBombFragment2[player][0][i].Y = (lBombFragment2[player][1][i].Y * (int)aniElapsedTime[player]) / 1000;
            }
            if (aniElapsedTime[player] > 2000) { FireworksDone = true; }
        }
        
        /// <summary>
        /// Draws the burst over the board at every cell where (row + col) % 3 equals fwStep, which
        /// is 1. That covers a third of the cells in diagonal stripes; in row 0 these are columns
        /// 1, 4, 7 and so on.
        /// </summary>
        public void DrawFireworks(int player)
        {
            Viewport sav = game.GraphicsDevice.Viewport;
            int fwStep = 1;
            // A new random opaque colour is picked on each call, so the bursts change colour every
            // frame; color2 fades that colour toward transparent black over 1200 ms.
            Color color1 = new Color((byte)rand.Next(255), (byte)rand.Next(255), (byte)rand.Next(255), (byte)255);
            Color color2 = Color.Lerp(color1, Color.TransparentBlack, (float)aniElapsedTime[player] / 1200);
            Color color3 = color2;
            for (int col = 0; col < GameController.NumCols; col++)
            {
                for (int row = 0; row < GameController.NumRows; row++)
                {
                    Viewport v4 = new Viewport();
                    v4.X = game.OffsetX_TitleSafeAreaLeft + (player > 0 ? game.OffsetX_Player2 : 0) - 40;
                    v4.Y = game.OffsetY_TitleSafeAreaTop;
                    v4.Width = 32 * GameController.NumCols + 80;
                    v4.Height = 32 * GameController.NumRows + 40;
                    game.GraphicsDevice.Viewport = v4;
                    if ((row + col) % 3 == fwStep)
                    {
                        int offsetX = (32 * col) + 40;
                        int offsetY = (32 * row);
                        try
                        {
                            spriteBatch.Begin(SpriteBlendMode.AlphaBlend);
                            // r starts at 0.1 and steps by 0.1 while below 0.4; each step draws
                            // every fragment further out along its base offset and fades it by 3 *
                            // r.
                            for (float r = .1f; r < .4f; r += .1f)
                            {
                                color3 = Color.Lerp(color2, Color.TransparentBlack, 3 * r);
                                for (int i = 0; i < lBombFragment2[player][0].Length; i++)
                                {
                                    spriteBatch.Draw(
                                        onePixelTex,
                                        new Rectangle(
                                            offsetX + rand.Next(15) - 7 + (int)MathHelper.Lerp(lBombFragment2[player][0][i].X, lBombFragment2[player][0][i].X + lBombFragment2[player][1][i].X, r),
                                            offsetY + rand.Next(15) - 7 + (int)MathHelper.Lerp(lBombFragment2[player][0][i].Y, lBombFragment2[player][0][i].Y + lBombFragment2[player][1][i].Y, r),
                                        16, 16),
                                        color3);
                                }
                            }
                            spriteBatch.End();
                        }
                        catch { }
                    }
                }
            }
            game.GraphicsDevice.Viewport = sav;
        }
        /// <summary>
        /// Disposes every sprite of each player and drops the dictionary array, so Initialize must
        /// run again before StartAnimating, Update, Draw or CollectResources reach dAniSprites.
        /// </summary>
        public void Dispose()
        {
            for (int player = 0; player < dAniSprites.Length; player++)
            {
                foreach (KeyValuePair<string, SimpleSprite> kvp in dAniSprites[player])
                {
                    kvp.Value.Dispose();
                }
                dAniSprites[player].Clear();
            }
            dAniSprites = null;
        }

        internal void LoadResources(int player, Element.Elements elements, int index)
        {
        }

        /// <summary>
        /// Empties one player's animation map, sprite map, quake list and hit records, so
        /// InProgress returns false for that player and the next StartAnimating can add its keys
        /// again.
        /// </summary>
        internal void CollectResources(int player)
        {
            if (dCurrentAnimations[player].Count > 0) { dCurrentAnimations[player].Clear(); }
            if (dAniSprites[player].Count > 0) { dAniSprites[player].Clear(); }
            if (lQuakeMovement[player].Count > 0) { lQuakeMovement[player].Clear(); }
            if (dWaterHit[player].Count > 0) { dWaterHit[player].Clear(); }
            if (dAcidHit[player].Count > 0) { dAcidHit[player].Clear(); }
        }

        /// <summary>
        /// Starts animating an element at an area index. A repeated index clears every animation of
        /// the player before being added back. The clock restarts at 0 and lastUpdate goes to
        /// infinity, so the first Update passes its time thresholds. Fire, acid and water clear
        /// their matched squares to None and create sprites; every case clears the controller's
        /// glow list.
        /// </summary>
        internal void StartAnimating(int player, Element.Elements element, int index)
        {
            try
            {
                if (dCurrentAnimations[player].ContainsKey(index)) { dCurrentAnimations[player].Clear(); }
                dCurrentAnimations[player].Add(index, element);
                aniElapsedTime[player] = 0;
            }
            catch (ArgumentException) { }
            lastUpdate[player] = double.PositiveInfinity;
            switch (element)
            {
                case Element.Elements.Fire:
                    foreach (Point p in GameController.AreaLocs(player, index))//dont need to create a sprite unless theres a target row directly below
                    {
                        // Only squares still holding fire are handled, and flame sprites are
                        // created only when the fire's target row lies inside the nearby area; the
                        // square is cleared either way.
                        if (GameController.Fields[player][p.X][p.Y].Element == Element.Elements.Fire)
                        {
                            int targetRow = GameController.FindFireTargetRow(player, p.X, p.Y);
                            if (GameController.NearbyLocs(player, index).Contains(new Point(targetRow, p.Y)))
                            {
                                // numFirePics is 2 or 3, because Next's upper bound is exclusive.
                                // The while loop redraws a layer number from 0 to 4 until it finds
                                // one not yet used for this cell, so the layers of a cell are
                                // distinct.
                                numFirePics = rand.Next(2, 4);
                                for (int i = 0; i < numFirePics; i++)
                                {
                                    int nextFirePic = rand.Next(5);
                                    while (dAniSprites[player].ContainsKey("fireburn" + ((p.X * GameController.NumCols) + p.Y).ToString() + nextFirePic.ToString()))
                                    {
                                        nextFirePic = rand.Next(5);
                                    }
                                    dAniSprites[player].Add("fireburn" + ((p.X * GameController.NumCols) + p.Y).ToString() + nextFirePic.ToString(), new SimpleSprite(game));
                                    dAniSprites[player]["fireburn" + ((p.X * GameController.NumCols) + p.Y).ToString() + nextFirePic.ToString()].SourceTexture = game.textureManager.textureContent["firelayer" + nextFirePic.ToString()];
                                    dAniSprites[player]["fireburn" + ((p.X * GameController.NumCols) + p.Y).ToString() + nextFirePic.ToString()].Initialize();
                                    dAniSprites[player]["fireburn" + ((p.X * GameController.NumCols) + p.Y).ToString() + nextFirePic.ToString()].PosY = 0;
                                }
                            }
                            GameController.Fields[player][p.X][p.Y].PicIndex = 0;
                            GameController.Fields[player][p.X][p.Y].SetNewTexture(Element.Elements.None, GameController.Fields[player][p.X][p.Y].PicIndex);
                            GameController.Fields[player][p.X][p.Y].Element = Element.Elements.None;
                            GameController.Fields[player][p.X][p.Y].Initialize();
                        }
                    }
                    PlayQuickCue(1);
                    GameController.ClearGlowList(player);
                    break;
                case Element.Elements.Acid:
                    foreach (Point p in GameController.AreaLocs(player, index))
                    {
                        if (GameController.Fields[player][p.X][p.Y].Element == Element.Elements.Acid)
                        {
                            int targetRow = GameController.FindAcidTargetRow(player, p.X, p.Y);
                            if (GameController.NearbyLocs(player, index).Contains(new Point(targetRow, p.Y)))
                            {
                                dAniSprites[player].Add("aciddrop" + ((p.X * GameController.NumCols) + p.Y).ToString(), new SimpleSprite(game));
                                dAniSprites[player]["aciddrop" + ((p.X * GameController.NumCols) + p.Y).ToString()].SourceTexture = game.textureManager.textureContent["aciddrop"];
                                dAniSprites[player]["aciddrop" + ((p.X * GameController.NumCols) + p.Y).ToString()].Initialize();
                                // The drop is a 16x24 sprite that starts 8 pixels into the
                                // square's column and 30 pixels below the square's top, with
                                // VelocityY 0.4, and dAcidHit marks it as not yet landed.
                                dAniSprites[player]["aciddrop" + ((p.X * GameController.NumCols) + p.Y).ToString()].PosY = (p.X * 32) + 30;
                                dAniSprites[player]["aciddrop" + ((p.X * GameController.NumCols) + p.Y).ToString()].VelocityY = .4f;
                                dAniSprites[player]["aciddrop" + ((p.X * GameController.NumCols) + p.Y).ToString()].PosX = (p.Y * 32) + 8;
                                dAniSprites[player]["aciddrop" + ((p.X * GameController.NumCols) + p.Y).ToString()].Size = new Vector2(16, 24);

                                dAcidHit[player][(p.X * GameController.NumCols) + p.Y] = false;
                            }
                            GameController.Fields[player][p.X][p.Y].PicIndex = 0;
                            GameController.Fields[player][p.X][p.Y].SetNewTexture(Element.Elements.None, GameController.Fields[player][p.X][p.Y].PicIndex);
                            GameController.Fields[player][p.X][p.Y].Element = Element.Elements.None;
                            GameController.Fields[player][p.X][p.Y].Initialize();
                        }
                    }
                    PlayQuickCue(0);
                    GameController.ClearGlowList(player);
                    break;
                case Element.Elements.Water:
                    foreach (Point p in GameController.AreaLocs(player, index))
                    {
                        if (GameController.Fields[player][p.X][p.Y].Element == Element.Elements.Water)
                        {
                            // Only the lowest water square of each vertical run in the area gets a
                            // column sprite, because a square directly below in the same area
                            // skips it; every water square is still cleared. The column uses the
                            // 32x580 texture region starting at y 579 and begins at PosY -579.
                            if (!GameController.AreaLocs(player, index).Contains(new Point(p.X + 1, p.Y)))
                            {
                                dAniSprites[player].Add("watercolumn" + ((p.X * GameController.NumCols) + p.Y).ToString(), new SimpleSprite(game));
                                dAniSprites[player]["watercolumn" + ((p.X * GameController.NumCols) + p.Y).ToString()].SourceTexture = game.textureManager.textureContent["watercolumn"];
                                dAniSprites[player]["watercolumn" + ((p.X * GameController.NumCols) + p.Y).ToString()].Initialize();
                                dAniSprites[player]["watercolumn" + ((p.X * GameController.NumCols) + p.Y).ToString()].PosX = 0;
                                dAniSprites[player]["watercolumn" + ((p.X * GameController.NumCols) + p.Y).ToString()].PosY = -579;
                                dAniSprites[player]["watercolumn" + ((p.X * GameController.NumCols) + p.Y).ToString()].SourceRectangle = new Rectangle(0, 579, 32, 580);

                                dWaterHit[player][(p.X * GameController.NumCols) + p.Y] = 0;
                            }
                            GameController.Fields[player][p.X][p.Y].PicIndex = 0;
                            GameController.Fields[player][p.X][p.Y].SetNewTexture(Element.Elements.None, GameController.Fields[player][p.X][p.Y].PicIndex);
                            GameController.Fields[player][p.X][p.Y].Element = Element.Elements.None;
                            GameController.Fields[player][p.X][p.Y].Initialize();
                        }

                    }
                    PlayQuickCue(3);
                    GameController.ClearGlowList(player);
                    break;
                case Element.Elements.Bomb:
                    // Bomb creates no sprites here; Update builds the burst from the fragment ring
                    // once 500 ms have passed and bombTransparentCenter is set.
                    bombTransparentCenter[player] = false;
                    bombThreadStarted = false;
                    bombThreadDone = false;
                    GameController.ClearGlowList(player);
                    break;
                case Element.Elements.Quake:

                    // Quake loads cloud frames 1 to 9 as 400x72 sprites, starts the frame counter
                    // at -5 and the compression at the row of the highest square, and starts a
                    // rumble that Update's steps replace.
                    for (int picIndex = 1; picIndex < 10; picIndex++)
                    {
                        dAniSprites[player].Add("quakecloud" + picIndex.ToString(), new SimpleSprite(game));
                        dAniSprites[player]["quakecloud" + picIndex.ToString()].SourceTexture = game.textureManager.textureContent["quakecloud" + picIndex.ToString()];
                        dAniSprites[player]["quakecloud" + picIndex.ToString()].Initialize();
                        dAniSprites[player]["quakecloud" + picIndex.ToString()].PosX = 0;
                        dAniSprites[player]["quakecloud" + picIndex.ToString()].PosY = 0;
                        dAniSprites[player]["quakecloud" + picIndex.ToString()].Width = 400;
                        dAniSprites[player]["quakecloud" + picIndex.ToString()].Height = 72;
                    }
                    currentQuakeFrame[player] = -5;
                    rCurrentQuake[player] = GameController.FindRowOfHighestSquare(player);
                    GameController.XBoxMotors(player == 1 ? XBCInput.Player2 : XBCInput.Player1, .7F, .2F);
                    GameController.ClearGlowList(player);
                    break;
            }
        }
        /// <summary>
        /// Plays the cue named by ElementEffectList[sound] through game.ESBank unless
        /// game.Options[4] is 0. Any exception, such as an unknown index or cue name, is caught and
        /// leaves the effect silent.
        /// </summary>
        private void PlayQuickCue(int sound)
        {
            try
            {
                if (game.Options[4] == 0) { return; }
                game.ESBank.PlayCue(ElementEffectList[sound]);
            }
            catch { }
        }

        /// <summary>
        /// Returns where the splash of the water column at (row, col) is drawn. X is 128 plus 32
        /// per column, plus the second board's offset for player 1. Y starts at 648 (18 * 36) at
        /// landing and rises by speed pixels per 100 ms, and once it falls below 600 it is moved to
        /// -50, above the screen. With speed 20, Y is 648 - 30 = 618 at 150 ms after landing, and
        /// the splash is hidden beyond 240 ms.
        /// </summary>
        private Vector2 SplashParticleLocation(double gameTime, float speed, int row, int col, int player)
        {
            double time = ((gameTime - dWaterHit[player][(row * GameController.NumCols) + col]) / 100) * speed;
            float X = (player == 0 ? 128 : game.OffsetX_Player2 + 128) + (32 * col);
            float Y = 18 * 36 - (float)time;

            if (Y < 600)
            {
                Y = -50;
            }
            return new Vector2(X, Y);
        }
    }
}

/*
 * Runs the opening splash screen until the total game time passes nine seconds, then hands control
 * to the menu state. Update turns total game time into a timeline and sets a flag during fixed
 * short windows. While the flag is set, Draw shows the alternate speaker image and a burst of
 * randomly colored squares spreading out from one point. The burst state is shared: Update starts
 * a burst on the first flagged update, advances its offsets on every update, and DrawFireworks
 * reads them. Update also drives the shine effect's parameter, which Draw applies over a second
 * splash image. Initialize must run before Update or Draw because it loads every asset and builds
 * the star points.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using DorteNia.GameObjects;
namespace DorteNia.GameObjects.States
{
    public class Splash : DorteNia.IGameState
    {
        #region Declarations
        /// <summary>
        /// Lookup of the top-level states; Update indexes it with GameState.Menu to hand over
        /// control.
        /// </summary>
        private GameStates states;
        private GraphicsDevice graphics;

        private Texture2D splash, splashshine, wav,
            speaker_1, speaker_2, noiseBurst, onePixelTex;

        private Effect shine;
        /// <summary>
        /// Speaker images are drawn inside this region, so the drawn X of 150 lands at screen X
        /// 550.
        /// </summary>
        private Viewport speakerViewport;

        private Game1 game;
        /// <summary>
        /// True while the timeline is inside one of Update's windows. Draw uses it to choose the
        /// speaker image and whether to draw the burst. The next Update reads it as the previous
        /// update's value before overwriting it.
        /// </summary>
        private bool red;
        private byte frame;
        private int pos;
        private Random rand;

        /// <summary>
        /// Milliseconds since the current burst started; it drives how far the fragments spread and
        /// how much their color fades.
        /// </summary>
        private double aniElapsedTime;
        /// <summary>
        /// Index 1 holds the fixed 24-point star built in Initialize. Index 0 holds the current
        /// offsets that UpdateFireworks scales from it.
        /// </summary>
        private Point[][] lBombFragment2;
        

        #endregion

        public Splash(Game1 g)
        {
            game = g;
        }

        /// <summary>
        /// Loads every texture and the effect, then builds the star points and the speaker
        /// viewport; Update and Draw depend on all of these.
        /// </summary>
        public void Initialize(GameStates States, GraphicsDevice gd)
        {
            states = States;    
            graphics = gd;
            // Each asset path is the content root directory followed by a relative path.
            splash = game.Content.Load<Texture2D>(game.Content.RootDirectory + "\\Textures\\Misc\\splashga");
            splashshine = game.Content.Load<Texture2D>(game.Content.RootDirectory + "\\Textures\\Misc\\splashgashine");
            shine = game.Content.Load<Effect>(game.Content.RootDirectory + "\\Textures\\Effects\\shine");
            wav = game.Content.Load<Texture2D>(game.Content.RootDirectory + "\\Textures\\Misc\\evvidex_wav3");
            speaker_1 = game.Content.Load<Texture2D>(game.Content.RootDirectory + "\\Textures\\Misc\\speakerboxes_1");
            speaker_2 = game.Content.Load<Texture2D>(game.Content.RootDirectory + "\\Textures\\Misc\\speakerboxes_2");
            noiseBurst = game.Content.Load<Texture2D>(game.Content.RootDirectory + "\\Textures\\effects\\noiseburst1");

            // Viewport is a struct, so this is a copy. Changing its X and Width leaves the device
            // viewport untouched until Draw assigns it.
            this.speakerViewport = this.graphics.Viewport; 
            this.speakerViewport.X = 400;        
            this.speakerViewport.Width = 480;
            this.rand = new Random();

            // Both rows hold 24 points. Row 0 starts as (0, 0) points and is filled when the first
            // burst starts.
            this.lBombFragment2 = new Point[2][];

            for (int s = 0; s < 2; s++)
            {
                this.lBombFragment2[s] = new Point[24];
            }

            // The points step 15 degrees around a circle, with radius 80 on even indices and 70 on
            // odd ones, which gives a star outline. The casts truncate toward zero, so p = 1 gives
            // (67, 18) and p = 6 gives (0, 80).
            for (int p = 0; p < 24; p++)
            {
                if (p % 2 == 1)
                {
                    this.lBombFragment2[1][p] = new Point((int)(70.0 * Math.Cos((2 * Math.PI * p) / 24.0)), (int)(70.0 * Math.Sin((2 * Math.PI * p) / 24.0)));
                }
                else
                {
                    this.lBombFragment2[1][p] = new Point((int)(80.0 * Math.Cos((2 * Math.PI * p) / 24.0)), (int)(80.0 * Math.Sin((2 * Math.PI * p) / 24.0)));
                }
            }

            this.onePixelTex = game.Content.Load<Texture2D>(game.Content.RootDirectory + "\\Textures\\misc\\green");            
        }

        public IGameState Update(GameTime gametime, IGameState LastActiveState)
        {
            // The timeline counts from one second of total game time, not from when this state
            // became active. At nine seconds of total time the delay reaches 8 and the menu takes
            // over.
            double delay = gametime.TotalGameTime.TotalSeconds - 1.0;
            if (delay >= 8.0)
                return states[GameState.Menu];

            // Here red still holds the previous update's value. A non-red update after a burst
            // clears the elapsed time, so the next red window can start a new burst.
            if (this.red == false && this.aniElapsedTime > 0.0)
            {
                this.aniElapsedTime = 0.0;
            }

            this.red = false;

            // Each chain stops at its first matching window. The literals are floats widened to
            // double, so a bound like 0.2f sits slightly off the decimal value. Example: 1.25 s of
            // total time gives a delay of 0.25, which is inside the first window, so red is true;
            // a delay of 0.36 matches no window and red stays false. No window applies between
            // 3.33 and 3.8, or from 7.0 on.
            if (delay < 3.33f)
            {
                // number 1
                if (delay >= 0.2f && delay <= 0.34f)
                {
                    this.red = true;
                }
                else if (delay >= 0.4f && delay <= 0.54f)
                {
                    this.red = true;
                }
                else if (delay >= 0.59f && delay <= 0.62f)
                {
                    this.red = true;
                }
                else if (delay >= 0.78f && delay <= 0.82f)
                {
                    this.red = true;
                }
                else if (delay >= 0.88f && delay <= 1.02f)
                {
                    this.red = true;
                }
                // number 2
                else if (delay >= 1.17f && delay <= 1.21f)
                {
                    this.red = true;
                }
                else if (delay >= 1.26f && delay <= 1.4f)
                {
                    this.red = true;
                }
                else if (delay >= 1.45f && delay <= 1.49f)
                {
                    this.red = true;
                }
                else if (delay >= 1.64f && delay <= 1.78f)
                {
                    this.red = true;
                }
                else if (delay >= 1.83f && delay <= 1.88f)
                {
                    this.red = true;
                }
                // number 3 
                else if (delay >= 1.94f && delay <= 1.98f)
                {
                    this.red = true;
                }
                else if (delay >= 2.03f && delay <= 2.07f)
                {
                    this.red = true;
                }
                else if (delay >= 2.22f && delay <= 2.26f)
                {
                    this.red = true;
                }
                else if (delay >= 2.32f && delay <= 2.46f)
                {
                    this.red = true;
                }
                else if (delay >= 2.51f && delay <= 2.55f)
                {
                    this.red = true;
                }
                else if (delay >= 2.6f && delay <= 2.64f)
                {
                    this.red = true;
                }
                else if (delay >= 2.79f && delay <= 2.84f)
                {
                    this.red = true;
                }
                else if (delay >= 2.99f && delay <= 3.13f)
                {
                    this.red = true;
                }
                else if (delay >= 3.18f && delay <= 3.22f)
                {
                    this.red = true;
                }
                else if (delay >= 3.28f && delay <= 3.32f)
                {
                    this.red = true;
                }
            }
            else if (delay < 7.0)
            {
                // number 1
                if (delay >= 3.8f && delay <= 3.84f)
                {
                    this.red = true;
                }
                else if (delay >= 3.9f && delay <= 4.04f)
                {
                    this.red = true;
                }
                else if (delay >= 4.19f && delay <= 4.23f)
                {
                    this.red = true;
                }
                else if (delay >= 4.28f && delay <= 4.33f)
                {
                    this.red = true;
                }
                else if (delay >= 4.48f && delay <= 4.52f)
                {
                    this.red = true;
                }
                else if (delay >= 4.57f && delay <= 4.71f)
                {
                    this.red = true;
                }
                else if (delay >= 4.76f && delay <= 4.81f)
                {
                    this.red = true;
                }
                // number 2
                else if (delay >= 4.95f && delay <= 5.0)
                {
                    this.red = true;
                }
                else if (delay >= 5.05f && delay <= 5.19f)
                {
                    this.red = true;
                }
                else if (delay >= 5.25 && delay <= 5.38f)
                {
                    this.red = true;
                }
                else if (delay >= 5.53f && delay <= 5.57f)
                {
                    this.red = true;
                }
                else if (delay >= 5.63f && delay <= 5.77f)
                {
                    this.red = true;
                }
                else if (delay >= 5.92f && delay <= 5.96f)
                {
                    this.red = true;
                }
                else if (delay >= 6.01f && delay <= 6.06f)
                {
                    this.red = true;
                }
                else if (delay >= 6.11f && delay <= 6.15f)
                {
                    this.red = true;
                }
                else if (delay >= 6.2f && delay <= 6.34f)
                {
                    this.red = true;
                }
                else if (delay >= 6.49f && delay <= 6.53f)
                {
                    this.red = true;
                }
                else if (delay >= 6.68f && delay <= 6.73f)
                {
                    this.red = true;
                }
                else if (delay >= 6.78f && delay <= 6.82f)
                {
                    this.red = true;
                }
                else if (delay >= 6.87f && delay <= 6.92f)
                {
                    this.red = true;
                }
            }

            // A burst starts only on the first red update after a reset; that update and all
            // others advance the burst.
            if ((this.aniElapsedTime == 0.0 && this.red))
               StartFireworks();
            // Runs on every update, red or not, so the offsets keep growing with elapsed time.
            UpdateFireworks(gametime.ElapsedGameTime.TotalMilliseconds);

            this.pos = this.rand.Next(100);

            // The shine value cycles every 1.4 s of total time. At 2100 ms it is 1.5, and the
            // modulo makes it 0.5. At exactly 1400 ms it stays 1, because only values above 1 are
            // wrapped.
            float shineValue = (float)gametime.TotalGameTime.TotalMilliseconds / 1400f;
            if (shineValue > 1f)
                shineValue %= 1f;

            // Read by the shine pass that Draw applies to the second splash image.
            shine.Parameters["shinevar"].SetValue(shineValue);

            // Writes the shine value to the trace output on every update.
            System.Diagnostics.Trace.WriteLine(shineValue);

            // Returning this keeps the splash active; IGameState callers take the returned object
            // as the active state.
            return this;
        }

        /// <summary>
        /// Resets the elapsed time and seeds the current offsets from the star. Update calls it on
        /// the first red update of a window.
        /// </summary>
        public void StartFireworks()
        {
            aniElapsedTime = 0;

            CreateBombFrags();
        }

        private void CreateBombFrags()
        {
            for (int p = 0; p < lBombFragment2[0].Length; p++)
            {
                lBombFragment2[0][p].X = lBombFragment2[1][p].X;
                lBombFragment2[0][p].Y = lBombFragment2[1][p].Y;
            }
        }

        /// <summary>
        /// Offsets scale linearly with elapsed time, using integer division. At 250 ms the p = 0
        /// point (80, 0) becomes 80 * 250 / 500 = 40. The offsets reach the full star at 500 ms and
        /// go beyond it after that.
        /// </summary>
        public void UpdateFireworks(double ElapsedMilliseconds)
        {
            aniElapsedTime += ElapsedMilliseconds;

            for (int p = 0; p < lBombFragment2[0].Length; p++)
            {
                lBombFragment2[0][p].X = (lBombFragment2[1][p].X * (int)aniElapsedTime) / 500;
                lBombFragment2[0][p].Y = (lBombFragment2[1][p].Y * (int)aniElapsedTime) / 500;
            }
        }
        
        private void DrawFireworks()
        {
            // rand.Next(255) yields 0 to 254 for each channel, so the color changes on every
            // frame.
            Color col = new Color((byte)rand.Next(255), (byte)rand.Next(255), (byte)rand.Next(255), (byte)255);
            // The fade grows with elapsed time but slowly: at 120 ms the lerp amount is only
            // 0.001.
            Color colstart = Color.Lerp(col, Color.TransparentBlack, (float)aniElapsedTime / 120000);
            Color colnow = colstart;           
            
            // Burst center (610, 530) in full-screen coordinates. Draw restores the device
            // viewport before calling this method.
            int bombposx = 1020 - 410, bombposy = 770 - 240;
            try
            {
                game.spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None);
                // Makes passes at f of about 0.1, 0.2 and 0.3. Each pass draws every fragment a
                // step further from its current offset toward the current offset plus its star
                // point. Each pass also fades the color toward transparent by 2f (0.2, 0.4, 0.6),
                // so the outer copies are fainter.
                for (float f = 0.1f; f < 0.4f; f += 0.1f)
                {
                    colnow = Color.Lerp(colstart, Color.TransparentBlack, 2 * f);                
                    for (int p = 0; p < lBombFragment2[0].Length; p++)
                    {
                        // Each fragment is the one-pixel texture stretched to a 50 by 50 square
                        // and jittered by -25 to 24 pixels on each axis. Example: p = 0 at 250 ms
                        // with f = 0.1 gives an X offset of lerp(40, 120, 0.1) = 48, so the left
                        // edge is 610 + 48 plus the jitter.
                        game.spriteBatch.Draw(onePixelTex,
                            new Rectangle(bombposx + rand.Next(50) - 25 + (int)MathHelper.Lerp(lBombFragment2[0][p].X, lBombFragment2[0][p].X + lBombFragment2[1][p].X, f),
                                bombposy + rand.Next(50) - 25 + (int)MathHelper.Lerp(lBombFragment2[0][p].Y, lBombFragment2[0][p].Y + lBombFragment2[1][p].Y, f), 50, 50), colnow);
                    }
                }
                
                game.spriteBatch.End();
            }
            catch { }

        }


        /// <summary>
        /// Drawing order: gray clear, splash image, shine image through the effect, speaker inside
        /// its own viewport, then the burst on top while red.
        /// </summary>
        public void Draw()
        {
            this.graphics.Clear(new Color((byte)102, (byte)102, (byte)102));

            game.spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None);
            game.spriteBatch.Draw(splash, new Vector2(455, 0), Color.White);
            game.spriteBatch.End();

            // An immediate batch sets its own state at Begin, so the shine effect pass begun after
            // it is in force when the shine image is drawn.
            game.spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Immediate, SaveStateMode.None);
            this.shine.Begin();
            this.shine.CurrentTechnique.Passes[0].Begin();
           
            game.spriteBatch.Draw(splashshine, new Vector2(455, 0), Color.White);
            game.spriteBatch.End();

            this.shine.CurrentTechnique.Passes[0].End();
            this.shine.End();

            // The device viewport is saved and restored so that the burst and the next frame are
            // not confined to the speaker region.
            Viewport viewport = this.graphics.Viewport;
            this.graphics.Viewport = this.speakerViewport;

            // speaker_1 is drawn while red is true and speaker_2 otherwise, so the image switches
            // with each window.
            if (this.red)
            {
                game.spriteBatch.Begin();
                game.spriteBatch.Draw(speaker_1, new Vector2(150, 400), Color.White);
                game.spriteBatch.End();
            }
            else
            {
                game.spriteBatch.Begin();
                game.spriteBatch.Draw(speaker_2, new Vector2(150, 400), Color.White);
                game.spriteBatch.End();
            }

            this.graphics.Viewport = viewport;
            
            if (red)
            {
                DrawFireworks();
            }
        }

        /// <summary>
        /// Releases each asset loaded in Initialize; any exception is caught and ignored.
        /// </summary>
        public void Dispose()
        {
            try
            {
                splash.Dispose();
                splashshine.Dispose();
                wav.Dispose();
                speaker_1.Dispose();
                speaker_2.Dispose();
                noiseBurst.Dispose();
                onePixelTex.Dispose();
                shine.Dispose();
            }
            catch { };

        }


    }
}

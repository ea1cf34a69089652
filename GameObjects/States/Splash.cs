using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using DorteNia.GameObjects;
namespace DorteNia.GameObjects.States
{
    /// <summary>
    /// Splash state: flashes the speaker image and starts a fireworks burst in time with fixed
    /// intervals, then hands over to the menu.
    /// </summary>
    public class Splash : DorteNia.IGameState
    {
        #region Declarations
        private GameStates states;
        private GraphicsDevice graphics;

        private Texture2D splash, splashshine, wav,
            speaker_1, speaker_2, speaker_3, onePixelTex;

        private Effect shine;
        private Viewport waveform;

        private Game1 game;
        private bool red;
        private byte frame;
        private int pos;
        private Random rand;

        private double aniElapsedTime;
        private Point[][] lBombFragment2;
        

        #endregion

        public Splash(Game1 g)
        {
            game = g;
        }

        public void Initialize(GameStates States, GraphicsDevice gd)
        {
            states = States;    
            graphics = gd;
            splash = game.Content.Load<Texture2D>(game.Content.RootDirectory + "\\Textures\\Misc\\splashga");
            splashshine = game.Content.Load<Texture2D>(game.Content.RootDirectory + "\\Textures\\Misc\\splashgashine");
            shine = game.Content.Load<Effect>(game.Content.RootDirectory + "\\Textures\\Effects\\shine");
            wav = game.Content.Load<Texture2D>(game.Content.RootDirectory + "\\Textures\\Misc\\evvidex_wav3");
            speaker_1 = game.Content.Load<Texture2D>(game.Content.RootDirectory + "\\Textures\\Misc\\speakerboxes_1");
            speaker_2 = game.Content.Load<Texture2D>(game.Content.RootDirectory + "\\Textures\\Misc\\speakerboxes_2");
            speaker_3 = game.Content.Load<Texture2D>(game.Content.RootDirectory + "\\Textures\\effects\\noiseburst1");

            // Copies the current viewport, then narrows it to x 400 and width 480; Draw swaps it
            // in only for the speaker image.
            this.waveform = this.graphics.Viewport; 
            this.waveform.X = 400;        
            this.waveform.Width = 480;
            this.rand = new Random();

            // Row 1 holds the fixed burst directions, row 0 the current scaled offsets that
            // CreateBombFrags and UpdateFireworks rewrite.
            this.lBombFragment2 = new Point[2][];

            for (int s = 0; s < 2; s++)
            {
                this.lBombFragment2[s] = new Point[24];
            }

            for (int p = 0; p < 24; p++)
            {
                // Alternating radii of 80 and 70 give the 24 fragments a star outline; e.g. p = 6
                // is at 90 degrees with radius 80, giving (0, 80).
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
            TimeSpan timeSpan = gametime.TotalGameTime;

            // Timing is measured from one second of total game time, so the schedule below starts
            // one second after the game starts, not when this state becomes active.
            double delay = timeSpan.TotalSeconds - 1.0;
            // At 8 seconds past that offset the splash ends and the menu state is returned.
            if (delay >= 8.0)
                return states[GameState.Menu];

            // When the previous update was not red, the fireworks timer is reset to zero so the
            // next red interval restarts the burst.
            if (this.red == false && this.aniElapsedTime > 0.0)
            {
                this.aniElapsedTime = 0.0;
            }

            this.red = false;

            // The flash intervals are fixed windows in seconds; an update outside every window
            // leaves red false, and between 7 and 8 seconds nothing flashes.
            if (delay < 3.3299999237060547)
            {
                // number 1
                if (delay >= 0.20000000298023224 && delay <= 0.3400000035762787)
                {
                    this.red = true;
                }
                else if (delay >= 0.4000000059604645 && delay <= 0.5400000214576721)
                {
                    this.red = true;
                }
                else if (delay >= 0.5899999737739563 && delay <= 0.6200000047683716)
                {
                    this.red = true;
                }
                else if (delay >= 0.7799999713897705 && delay <= 0.8199999928474426)
                {
                    this.red = true;
                }
                else if (delay >= 0.8799999952316284 && delay <= 1.0199999809265137)
                {
                    this.red = true;
                }
                // number 2
                else if (delay >= 1.1699999570846558 && delay <= 1.2100000381469727)
                {
                    this.red = true;
                }
                else if (delay >= 1.2599999904632568 && delay <= 1.399999976158142)
                {
                    this.red = true;
                }
                else if (delay >= 1.4500000476837158 && delay <= 1.4900000095367432)
                {
                    this.red = true;
                }
                else if (delay >= 1.6399999856948853 && delay <= 1.7799999713897705)
                {
                    this.red = true;
                }
                else if (delay >= 1.8300000429153442 && delay <= 1.8799999952316284)
                {
                    this.red = true;
                }
                // number 3 
                else if (delay >= 1.940000057220459 && delay <= 1.9800000190734863)
                {
                    this.red = true;
                }
                else if (delay >= 2.0299999713897705 && delay <= 2.069999933242798)
                {
                    this.red = true;
                }
                else if (delay >= 2.2200000286102295 && delay <= 2.259999990463257)
                {
                    this.red = true;
                }
                else if (delay >= 2.319999933242798 && delay <= 2.4600000381469727)
                {
                    this.red = true;
                }
                else if (delay >= 2.509999990463257 && delay <= 2.549999952316284)
                {
                    this.red = true;
                }
                else if (delay >= 2.5999999046325684 && delay <= 2.640000104904175)
                {
                    this.red = true;
                }
                else if (delay >= 2.7899999618530273 && delay <= 2.8399999141693115)
                {
                    this.red = true;
                }
                else if (delay >= 2.990000009536743 && delay <= 3.130000114440918)
                {
                    this.red = true;
                }
                else if (delay >= 3.180000066757202 && delay <= 3.2200000286102295)
                {
                    this.red = true;
                }
                else if (delay >= 3.2799999713897705 && delay <= 3.319999933242798)
                {
                    this.red = true;
                }
            }
            else if (delay < 7.0)
            {
                // number 1
                if (delay >= 3.799999952316284 && delay <= 3.8399999141693115)
                {
                    this.red = true;
                }
                else if (delay >= 3.9000000953674316 && delay <= 4.039999961853027)
                {
                    this.red = true;
                }
                else if (delay >= 4.190000057220459 && delay <= 4.230000019073486)
                {
                    this.red = true;
                }
                else if (delay >= 4.28000020980835 && delay <= 4.329999923706055)
                {
                    this.red = true;
                }
                else if (delay >= 4.480000019073486 && delay <= 4.519999980926514)
                {
                    this.red = true;
                }
                else if (delay >= 4.570000171661377 && delay <= 4.710000038146973)
                {
                    this.red = true;
                }
                else if (delay >= 4.760000228881836 && delay <= 4.809999942779541)
                {
                    this.red = true;
                }
                // number 2
                else if (delay >= 4.949999809265137 && delay <= 5.0)
                {
                    this.red = true;
                }
                else if (delay >= 5.050000190734863 && delay <= 5.190000057220459)
                {
                    this.red = true;
                }
                else if (delay >= 5.25 && delay <= 5.380000114440918)
                {
                    this.red = true;
                }
                else if (delay >= 5.53000020980835 && delay <= 5.570000171661377)
                {
                    this.red = true;
                }
                else if (delay >= 5.630000114440918 && delay <= 5.769999980926514)
                {
                    this.red = true;
                }
                else if (delay >= 5.920000076293945 && delay <= 5.960000038146973)
                {
                    this.red = true;
                }
                else if (delay >= 6.010000228881836 && delay <= 6.059999942779541)
                {
                    this.red = true;
                }
                else if (delay >= 6.110000133514404 && delay <= 6.150000095367432)
                {
                    this.red = true;
                }
                else if (delay >= 6.199999809265137 && delay <= 6.340000152587891)
                {
                    this.red = true;
                }
                else if (delay >= 6.489999771118164 && delay <= 6.53000020980835)
                {
                    this.red = true;
                }
                else if (delay >= 6.679999828338623 && delay <= 6.730000019073486)
                {
                    this.red = true;
                }
                else if (delay >= 6.78000020980835 && delay <= 6.820000171661377)
                {
                    this.red = true;
                }
                else if (delay >= 6.869999885559082 && delay <= 6.920000076293945)
                {
                    this.red = true;
                }
            }

            // A burst starts only on the first red update after a reset; that update and all
            // others advance the burst.
            if ((this.aniElapsedTime == 0.0 && this.red))
               StartFireworks();
            UpdateFireworks(gametime.ElapsedGameTime.TotalMilliseconds);

            this.pos = this.rand.Next(100);

            // Shine parameter cycles from 0 to 1 every 1400 ms of total game time; e.g. 2100 ms
            // gives 1.5, which wraps to 0.5.
            float num = (float)gametime.TotalGameTime.TotalMilliseconds / 1400f;
            if (num > 1f)
                num %= 1f;

            shine.Parameters["shinevar"].SetValue(num);

            System.Diagnostics.Trace.WriteLine(num);

            return this;
        }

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

        public void UpdateFireworks(double ElapsedMilliseconds)
        {
            aniElapsedTime += ElapsedMilliseconds;

            for (int p = 0; p < lBombFragment2[0].Length; p++)
            {
                // Fragments move outward linearly: after 500 ms each reaches its full row 1
                // offset, e.g. 80 becomes 80 * 250 / 500 = 40 at 250 ms.
                lBombFragment2[0][p].X = (lBombFragment2[1][p].X * (int)aniElapsedTime) / 500;
                lBombFragment2[0][p].Y = (lBombFragment2[1][p].Y * (int)aniElapsedTime) / 500;
            }
        }
        
        private void DrawFireworks()
        {
            // A new random colour each draw makes the burst flicker; rand.Next(255) never yields
            // 255.
            Color col = new Color((byte)rand.Next(255), (byte)rand.Next(255), (byte)rand.Next(255), (byte)255);
            Color colstart = Color.Lerp(col, Color.TransparentBlack, (float)aniElapsedTime / 120000);
            Color colnow = colstart;           
            
            // Fixed screen centre of the burst.
            int bombposx = 1020 - 410, bombposy = 770 - 240;
            try
            {
                game.spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None);
                // Three trails at f of about 0.1, 0.2 and 0.3, each drawn further out along the
                // fragment direction and fading more towards transparent.
                for (float f = 0.1f; f < 0.4f; f += 0.1f)
                {
                    colnow = Color.Lerp(colstart, Color.TransparentBlack, 2 * f);                
                    for (int p = 0; p < lBombFragment2[0].Length; p++)
                    {
                        // Each square gets a random jitter of -25 to 24 pixels on both axes.
                        game.spriteBatch.Draw(onePixelTex,
                            new Rectangle(bombposx + rand.Next(50) - 25 + (int)MathHelper.Lerp(lBombFragment2[0][p].X, lBombFragment2[0][p].X + lBombFragment2[1][p].X, f),
                                bombposy + rand.Next(50) - 25 + (int)MathHelper.Lerp(lBombFragment2[0][p].Y, lBombFragment2[0][p].Y + lBombFragment2[1][p].Y, f), 50, 50), colnow);
                    }
                }
                
                game.spriteBatch.End();
            }
            catch { }

        }


        public void Draw()
        {
            // Background is cleared to a flat grey before the splash image.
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

            // The full viewport is saved and restored so only the speaker image is clipped to the
            // narrowed area.
            Viewport viewport = this.graphics.Viewport;
            this.graphics.Viewport = this.waveform;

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
            
            // Fireworks are drawn only during red intervals, after the viewport is restored, so
            // they are not clipped.
            if (red)
            {
                DrawFireworks();
            }
        }

        public void Dispose()
        {
            try
            {
                splash.Dispose();
                splashshine.Dispose();
                wav.Dispose();
                speaker_1.Dispose();
                speaker_2.Dispose();
                speaker_3.Dispose();
                onePixelTex.Dispose();
                shine.Dispose();
            }
            catch { };

        }


    }
}

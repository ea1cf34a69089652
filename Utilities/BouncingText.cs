using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

namespace DorteNia.Utilities
{
    /// <summary>
    /// Moves text and scale toward a target and back in repeating cycles until the total time runs
    /// out.
    /// </summary>
    public class BouncingText
    {
        Game1 game;
        SpriteFont font;

        public string Text;

        //starting position/scale
        //ending position/scale
        //ticks for half-cycle
        //ticks for cycle

        //middle-point
        private float scale;
        private float x; 
        private float y;

        private int finalx; 
        private int finaly; 
        private Color color;

        private float velscale;
        private float velx; 
        private float vely;
        //how long its been going
        private double totalMs;
        private double elapsedMs;
        //how long it will go
        private double cycleMs;
        //half motion to final velocity
        private double halfCycleMs;

        bool moveEnded;

        SpriteBatch batch;

        internal bool MoveEnded { get { return moveEnded; } }
        /// <summary>
        /// Initialize must be called before Draw, because the batch and font are set there.
        /// </summary>
        public BouncingText() { }

        /// <summary>
        /// Must be called in game initialization...only once per component
        /// </summary>
        /// <param name="g">Game1 object, handles Window</param>
        /// <param name="SourceFont">Any spriteFont</param>
        public void Initialize(Game1 g, SpriteFont SourceFont)
        {
            font = SourceFont;
            batch = new SpriteBatch(g.GraphicsDevice);
            game = g;
            moveEnded = true;
        }
        //update recalcs times
        //start stop keep track of total times
        public void Update(double ElapsedMilleseconds)
        {
            elapsedMs += ElapsedMilleseconds;
            // A negative total time never ends the move, so -1 keeps it bouncing forever.
            if ((elapsedMs > totalMs) && (totalMs >= 0))
            {
                moveEnded = true;
                return;//done

            }
            //cycle move over halfcycle ticks
            //go over velocity for halfcycleticks
            //then over opposite velocity for another
            //halfcycle time ticks
            if ((elapsedMs % cycleMs) < halfCycleMs)
            {
                x += (float)(velx * ElapsedMilleseconds);
                y += (float)(vely * ElapsedMilleseconds);
                scale += (float)(velscale * ElapsedMilleseconds);
            }else
            {
                x -= (float)(velx * ElapsedMilleseconds);
                y -= (float)(vely * ElapsedMilleseconds);
                scale -= (float)(velscale * ElapsedMilleseconds);
            }
        }
        //do initialization of values here!
        /// <summary>
        /// StartBouncingText
        /// </summary>
        /// <param name="text"></param>
        /// <param name="X">Start X position</param>
        /// <param name="Y">Start Y position</param>
        /// <param name="fX">End X position</param>
        /// <param name="fY">End Y Position</param>
        /// <param name="Scale">Starting Scale</param>
        /// <param name="fScale">Ending Scale</param>
        /// <param name="C">Color</param>
        /// <param name="halfCycleMilleseconds">ms for starting position to pass middle</param>
        /// <param name="cycleMilliseconds">ms for full bounce</param>
        /// <param name="totalMilliseconds">total time for bounces (-1 for infinite)</param>
        public void StartBouncingText(string text,int X, int Y, int fX, int fY, float Scale, float fScale, Color C, int halfCycleMilleseconds, int cycleMilliseconds, int totalMilliseconds)
        {
            elapsedMs = 0;
            Text = text;
            x = X;
            y = Y;
            finalx = fX;
            finaly = fY;
            scale = Scale;

            totalMs = (double)totalMilliseconds;
            halfCycleMs = (double)halfCycleMilleseconds;
            // A zero cycle is nudged to a tiny value so the modulo and the divisions below do not
            // divide by zero.
            cycleMs = (double)cycleMilliseconds + ((cycleMilliseconds == 0) ? 0.00001f : 0);
            
            // Rates are per millisecond over the whole cycle; e.g. 0 to 200 over a 1000 ms cycle
            // moves 0.2 px per ms, so a 500 ms half cycle reaches 100 before turning back.
            velscale = (float)((double)(fScale - scale) / cycleMs);
            velx = (float)((double)(fX - x) / cycleMs);
            vely = (float)((double)(fY - y) / cycleMs);
            color = C;
            moveEnded = false;
        }
        //draw it at current position
        public void Draw()
        {
            // Uses the game's global transform, so positions are in the game's virtual
            // coordinates.
            batch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None, game.globalTransformation);
            batch.DrawString(font, Text, new Vector2(x, y), color, 0f, new Vector2(0f, 0f), scale, SpriteEffects.None, 0.1f);
            batch.End();
        }
        public void Dispose()
        {
            if (batch != null) batch.Dispose();
        }
    }
}

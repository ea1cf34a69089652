/*
 * Moves a string in a straight line at constant speed from a start point to a final point over a
 * set time. Initialize supplies the font and creates its own SpriteBatch. StartScrollingText sets
 * the path and speed, then Update advances the text by elapsed milliseconds and Draw renders it
 * each frame until MoveEnded turns true.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DorteNia.Utilities
{
    /// <summary>
    /// A moving text. MoveEnded == true when it's done.
    /// </summary>
    class ScrollingText
    {
        Game1 game;
        SpriteFont font;
        string text;
        float x, y;
        int finalx, finaly;
        Color color;
        float velx, vely;
        double totalMs;
        double elapsedMS;
        bool moveEnded;
        SpriteBatch batch;
        internal bool MoveEnded
        {
            get
            {
                return moveEnded;
            }
        }

        public ScrollingText() { }

        public void Initialize(Game1 g, SpriteFont SourceFont)
        {
            font = SourceFont;
            batch = new SpriteBatch(g.GraphicsDevice);
            game = g;
        }

        public void Update(double ElapsedMilleseconds)
        {
            elapsedMS += ElapsedMilleseconds;
            // The update that passes totalMs only sets moveEnded and does not move, so the last
            // position can stop one step short of (fX, fY).
            if (elapsedMS > totalMs)
            {
                moveEnded = true;
                return;
            }

            x += (float)(velx * ElapsedMilleseconds);
            y += (float)(vely * ElapsedMilleseconds);
        }

        public void StartScrollingText(string Text, int X, int Y, int fX, int fY, Color C, int totalMilleseconds)
        {
            text = Text;
            x = X;
            y = Y;
            finalx = fX;
            finaly = fY;
            // E.g. moving from X 0 to fX 100 over 500 ms gives 0.2 px per ms.
            velx = (fX - x) / (float)totalMilleseconds; // px per ms - x units
            vely = (fY - y) / (float)totalMilleseconds;
            totalMs = totalMilleseconds;
            color = C;
        }

        public void Draw()
        {
            batch.Begin(SpriteBlendMode.AlphaBlend,SpriteSortMode.Deferred,SaveStateMode.None,game.globalTransformation);
            batch.DrawString(font, text, new Vector2(x, y), color);
            batch.End();
        }

        public void DrawText(string Text, int X, int Y, int Width, int Height, bool Centered)
        {

        }

        public void Dispose()
        {
            if (batch != null) batch.Dispose();
        }
    }
}

/*
 * Moves one string in a straight line from a start point to an end point over a set time, and
 * draws it with its own sprite batch. Initialize must run first to supply the font, the batch and
 * the game. StartScrollingText then sets the path, and each Update advances the position until the
 * time runs out, when MoveEnded turns true.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace EleMental_Orbs.Utilities
{
    internal class ScrollingText
    {
        #region GetSet
        internal bool MoveEnded { get { return moveEnded; } }
        #endregion

        #region Variables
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
        #endregion

        #region Methods
        public ScrollingText() { }

        public void Initialize(Game1 g, SpriteFont SourceFont)
        {
            font = SourceFont;
            batch = new SpriteBatch(g.GraphicsDevice);
            game = g;
        }

        public void Update(double ElapsedMilleseconds)
        {
            // Time adds up across calls; once it passes the total, the text stays where the last
            // step left it.
            elapsedMS += ElapsedMilleseconds;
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

            // Velocity is per millisecond: going from 100 to 300 over 1000 ms gives 0.2 pixels per
            // ms.
            velx = (fX - x) / totalMilleseconds;
            vely = (fY - y) / totalMilleseconds;
            totalMs = totalMilleseconds;

            color = C;
        }

        public void Draw()
        {
            // The game's global transformation is applied, so the text lines up with the rest of
            // the scaled scene.
            batch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None, game.globalTransformation);
            batch.DrawString(font, text, new Vector2(x, y), color);
            batch.End();
        }

        public void DrawText(String Text, int X, int Y, int Width, int Height, Boolean Centered)
        {

        }

        public void Dispose()
        {
            if (batch != null) batch.Dispose();
        }
        #endregion
    }
}

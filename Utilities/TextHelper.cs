using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


namespace DorteNia.Utilities
{
    //helps keep all of your text looking and behaving the same
    //I mean, say you decide you want to change ModeNine to Papyrus....
    //that'd be 38 lines of changes you don't have to make now. Just change the SpriteFont
    //and all of you raging text is changed on all screens where you create text. This has to 
    //exist for windows phone port
    public class TextHelper
    {
        /// <summary>
        /// Each instance owns its own SpriteBatch made at Initialize, which must run before any
        /// draw.
        /// </summary>
        Game1 game;
        SpriteBatch batch;
        SpriteFont font;

        public Color TextColor { get; set; }
        /// <summary>
        /// The cursor and counter are static, so they are shared by every TextHelper.
        /// </summary>
        public static Vector2 CursorLocation { get; set;}
        public static int TextCounter { get; set; }

        public TextHelper() { }

        /// <summary>
        /// Load the txtField
        /// </summary>
        /// <param name="g">Game Object</param>
        /// <param name="SourceFont">Any spriteFont</param>
        public void Initialize(Game1 g, SpriteFont SourceFont)
        {
            game = g;
            batch = new SpriteBatch(game.GraphicsDevice);
            font = SourceFont;
            TextColor = Color.White;
        }
        public void DrawText(string Text, int X, int Y)
        {
            batch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None, game.globalTransformation);
            batch.DrawString(font, Text, new Vector2(X, Y), TextColor);
            batch.End();
        }
        //draws the text upside down
        public void DrawTextUSD(string Text, int X, int Y)
        {
            batch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None, game.globalTransformation);
            batch.DrawString(font, Text, new Vector2(X, Y), TextColor, 0f, Vector2.Zero, 1f, SpriteEffects.FlipVertically, 0f);
            batch.End();
        }
        //rightJust aligns text on right side.  position gives how far to right
        //1/4 view is 100 pixels wide
        public void DrawText(string Text, int X, int Y, float Width, float Height, bool rightJust)
        {
            batch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None, game.globalTransformation);
            // Width and Height are scale factors, not pixels; right justification shifts X by the
            // gap left in a 100-pixel column.
            batch.DrawString(font, Text, new Vector2(X + ((rightJust == true)? JustifyWidth(Text) : 0), Y), TextColor, 0f, new Vector2(0f,0f), new Vector2 (Width,Height), SpriteEffects.None, 0f);
            batch.End();
        }
        public void Print(string Text)
        {
            DrawText(Text, (int)TextHelper.CursorLocation.X, (int)TextHelper.CursorLocation.Y);
        }
        public void Dispose()
        {
        }
        //right align
        public int JustifyWidth(string text)
        {
            // Measured with this helper's font at scale 1, whatever the scale drawn; e.g. text
            // 60 px wide gives an offset of 40, and text wider than 100 gives a negative one.
            return (100 - ((int)font.MeasureString(text).X));
        }
    }
}

/*
 * Represents one tile of the game grid: it stores an element, an animation frame index, a pixel
 * position and a size, and draws itself through a SimpleSprite cut from the shared "orbs" sheet.
 * Initialize creates the sprite, so it must run before SetNewTexture, which points the sprite at
 * the sheet cell for the element and frame and applies the stored size.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Media;

namespace DorteNia.GameObjects
{
    class Square : IGameObject
    {
        private Game1 game;
        private DorteNia.Utilities.SquareDraw squareDraw;

        private bool isEmpty;
        public bool IsEmpty { get { return this.isEmpty; } set { this.isEmpty = value; } }

        private bool isVisible;
        public bool IsVisible { get { return this.isVisible; } set { this.isVisible = value; } }

        private float whiteSat;
        public float WhiteSaturation { get { return this.whiteSat; } set { this.whiteSat = value; } }

        private Point upperLeft;
        public Point UpperLeft { get { return this.upperLeft; } set { this.upperLeft = value; } }

        private Vector2 size;
        public Vector2 Size { get { return this.size; } set { this.size = value; } }

        private SimpleSprite square;

        private int elementPicIndex;
        public int PicIndex { get { return this.elementPicIndex; } set { this.elementPicIndex = value; } }

        private Element.Elements element;
        public Element.Elements Element { get { return this.element; } set { this.element = value; } }

        public Square(Game1 g)
        {
            // Piece marks its squares non-empty after construction, and Piece.Draw skips any
            // square still marked empty.
            this.isEmpty = true;
            this.isVisible = true;
            this.whiteSat = 0;
            game = g;
        }

        #region GameObject
        public void Initialize()
        {
            // 32x32 unless a caller such as Piece set its own scaled Size before Initialize runs.
            if (size == Vector2.Zero)
                size = new Vector2(32, 32);
            square = new SimpleSprite(game);
            
        }
        public void SetNewTexture(string element, int picIndex)
        {

        }
        /// <summary>
        /// Sheet cells are 32 pixels with a one-pixel border, so the stride is 33: the element's
        /// value picks the row and picIndex the column. Example: Water (2) at frame 1 gives the
        /// source rectangle (34, 67, 32, 32).
        /// </summary>
        public void SetNewTexture(Element.Elements element, int picIndex)
        {
            square.SourceTexture = game.textureManager.textureContent["orbs"];
            square.Initialize();
            square.SourceRectangle = new Rectangle(1 + (picIndex * 33), 1 + ((int)element * 33), 32, 32);
            // The sprite is drawn at this square's Size, which is how a scaled size set by Piece
            // takes effect.
            square.Size = size;
            Update(0);
        }
        public void Update(double ElapsedMilliseconds)
        {

        }
        public void Draw()
        {
            if (isVisible && !disposing)
            {
                square.Draw();
            }
        }
        bool disposing;
        public void Dispose()
        {
            if (square != null && !disposing)
                square.Dispose();
        }
        ~Square()
        {
        }
        #endregion
    }
}

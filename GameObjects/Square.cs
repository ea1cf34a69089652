/*
 * One orb cell that draws itself through its own sprite, cut from the shared orb sheet. Initialize
 * must run before SetNewTexture, because it creates the sprite and sets a default size.
 * SetNewTexture then picks the sheet cell from the element and the pic index. Draw and DrawGray do
 * nothing while the square is hidden or disposing.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using DorteNia.GameObjects;

namespace DorteNia.GameObjects
{
    class Square : IGameObject
    {
        Game1 game;

        DorteNia.Utilities.SquareDraw squareDraw; // This holds our square-draw system


        // Our flags that tell us about this square
        bool isEmpty;
        public bool IsEmpty { get { return isEmpty; } set { isEmpty = value; } }
        bool isVisible;
        public bool IsVisible { get { return isVisible; } set { isVisible = value; } }
        public float WhiteSaturation { get { return whiteSat; } set { whiteSat = value; } }
        float whiteSat;

        // Info about this square
        Point upperLeft;
        /// <summary>
        /// Point and Vector2 are value types, so callers receive and store copies, not shared
        /// state.
        /// </summary>
        public Point UpperLeft { get { return new Point(upperLeft.X, upperLeft.Y); } set { upperLeft = new Point(value.X, value.Y); } }
        // Size of this square
        Vector2 size;
        public Vector2 Size { get { return new Vector2(size.X, size.Y); } set { size = new Vector2(value.X, value.Y); } }
        SimpleSprite square;
        int elementPicIndex = 0;
        public int PicIndex { get { return elementPicIndex; } set { elementPicIndex = value; } }
        /// <summary>
        /// Starts as None. Changing the stored element does not change the texture until
        /// SetNewTexture is called.
        /// </summary>
        DorteNia.GameObjects.Element.Elements element = DorteNia.GameObjects.Element.Elements.None;
        public DorteNia.GameObjects.Element.Elements Element { get { return element; } set { element = value; } }

        bool disposing = false;

        public Square(Game1 g)
        {
            isEmpty = true;
            isVisible = true;
            whiteSat = 0;
            game = g;
        }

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

        public void SetNewTexture(DorteNia.GameObjects.Element.Elements element, int picIndex)
        {
            square.SourceTexture = game.textureManager.textureContent["orbs"];
            square.Initialize();
            // Uses the same 33-pixel grid as the square draw queue: element 1 with pic index 2
            // reads (67, 34, 32, 32).
            square.SourceRectangle = new Rectangle(1 + picIndex * 33, 1 + (int)element * 33, 32, 32);
            // The sprite takes the square's size, so a scaled Size set before Initialize carries
            // through.
            square.Size = size;

            Update(0);
        }

        public void Update(double ElapsedMilliseconds)
        {
        }

        public void Draw()
        {
            if (isVisible && !disposing)
                square.Draw();
        }

        public void DrawGray()
        {
            if (isVisible && !disposing)
            {
                square.DrawGray();
            }
        }

        public void Dispose()
        {
            // Only a sprite that Initialize created is released.
            if (square != null)
                if(!disposing)
                    square.Dispose();
        }

        ~Square()
        {
        }
    }
}

/*
 * Names the element kinds carried by squares and pairs an element with a display color. Element
 * values are also used as integers elsewhere: as the sheet row in Square.SetNewTexture and as an
 * offset into Piece's feat counters. Its game-object methods do nothing.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Media;

namespace DorteNia.GameObjects
{
    public class Element : IGameObject
    {
        /// <summary>
        /// None through Death are numbered 0 to 6; the entries after Death take 7 onward in
        /// declaration order.
        /// </summary>
        public enum Elements
        {
	        None = 0,
	        Fire = 1,
	        Water = 2,
	        Acid = 3,
	        Quake = 4,
	        Bomb = 5,
            Death = 6,
            bs,
            bo,
            bl,
            btwo,
            bp,
            bdash,
            bx,
            bt,
            bn,
            bc,
            br,
            bd,
            be,
            bi,
            bf,
            ba,
        }

        private Color EColor;
        public Color Color { get { return this.EColor; } set { this.EColor = value; } }

        private Elements elementEnum;
        public Elements ElementEnum { get { return this.elementEnum; } set { this.elementEnum = value; } }

        /// <summary>
        /// Only None through Death get a color; any other value leaves Color at its default and
        /// ElementEnum at its default, which reads as None.
        /// </summary>
        public Element(Elements e)
        {
            switch (e)
            {
                case Elements.None: EColor = Color.White; elementEnum = Elements.None; break;
                case Elements.Fire: EColor = Color.Orange; elementEnum = Elements.Fire; break;
                case Elements.Acid: EColor = Color.GreenYellow; elementEnum = Elements.Acid; break;
                case Elements.Bomb: EColor = Color.Red; elementEnum = Elements.Bomb; break;
                case Elements.Quake: EColor = Color.BurlyWood; elementEnum = Elements.Quake; break;
                case Elements.Water: EColor = Color.Aquamarine; elementEnum = Elements.Water; break;
                case Elements.Death: EColor = Color.Black; elementEnum = Elements.Death; break;
            }
        }
        #region GameObject
        public void Initialize()
        {
        }
        public void Update(double ElapsedMilliseconds)
        {
        }
        public void Draw()
        {

        }
        public void Dispose()
        {
        }
        #endregion
    }
}

/*
 * Collects square draw requests during a frame, sorted by element and by a hit index from 0 to 3.
 * It then renders them all in one SpriteBatch in three passes: glows, then square sprites cut from
 * the "orbs" sheet, then white tint overlays, and clears every list. Initialize must run before
 * QueueSquare, since it creates the lists and the batch. Dispose only sets a flag; the next Draw
 * call releases the resources instead of drawing, and Initialize can rebuild them.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using DorteNia.GameObjects;

namespace DorteNia.Utilities
{
    /// <summary>
    /// Draws a bunch of squares in batches that share color.
    /// </summary>
    public class SquareDraw
    {
        /// <summary>
        /// One queued square: its screen position, whether a glow is drawn under it, and a white
        /// tint strength used as a lerp amount.
        /// </summary>
        private struct PosAndGlow
        {
            public Vector2 Pos;
            public bool Glow;
            public float WhiteSaturation;

            public PosAndGlow(Vector2 v, bool glow, float whiteSat)
            {
                Pos = v;
                WhiteSaturation = whiteSat;
                Glow = glow;
            }
        }

        private Game1 game;
        private Dictionary<Element.Elements,List<PosAndGlow>[]> DrawList;
        private Texture2D glow;
        private Texture2D white;
        private SpriteBatch batch;
        private bool disposing = false;

        public SquareDraw()
        {
            DrawList = new Dictionary<Element.Elements, List<PosAndGlow>[]>();
        }
        public void Initialize(Game1 g)
        {
            disposing = false;
            batch = new SpriteBatch(g.GraphicsDevice);
            game = g;

            // Load a list of draw commands for each batch
            for (Element.Elements element = Element.Elements.None; element <= Element.Elements.Death; ++element)
            {
                // Four lists per element, one per hit index 0 to 3, for each enum value from None
                // up to Death.
                DrawList[element] = new List<PosAndGlow>[4];
                for (int hp = 0; hp < DrawList[element].Length; hp++)
                {
                    DrawList[element][hp] = new List<PosAndGlow>();
                }
            }

            glow = game.textureManager.textureContent["bubbleglow"];
            white = game.textureManager.textureContent["bubblesolidwhite"];
        }

        /// <summary>
        /// Queues a QueueSquare for the next draw
        /// </summary>
        /// <param name="e">Element drawn</param>
        /// <param name="index">1,2,3,4 - how many hits</param>
        /// <param name="pos">Draw Position</param>
        /// <param name="glow">Draw a red glow</param>
        /// <param name="whiteSat">Draw a white tint</param>
        public void QueueSquare(Element.Elements e, int index, Vector2 pos, bool glow, float whiteSat)
        {
            try
            {
                // An index outside 0 to 3 throws here. The catch puts positive ones such as 4 into
                // list 0 and drops negative ones.
                DrawList[e][index].Add(new PosAndGlow(pos, glow, whiteSat));
            }
            catch
            {
                if (index > 0) DrawList[e][0].Add(new PosAndGlow(pos, glow, whiteSat));
            }
        }

        /// <summary>
        /// Call once to draw all batches in list at once.
        /// </summary>
        public void Draw()
        {
            if (disposing)
            {
                DisposeReal();
                return;
            }
            // Begin() uses deferred sorting, so sprites appear in call order: every glow lies
            // under every square, and every white overlay lies on top.
            batch.Begin();

            // Draw the glows
            foreach (KeyValuePair<Element.Elements, List<PosAndGlow>[]> set in DrawList)
            {
                int health = 0;

                foreach (List<PosAndGlow> hpList in set.Value)
                {
                    foreach (PosAndGlow pos in hpList)
                    {
                        if (pos.Glow)
                        {
                            batch.Draw(glow, new Vector2(pos.Pos.X - 2, pos.Pos.Y - 2), Color.White);
                        }
                    }
                    health++;
                }
            }

            // Draw the squares
            foreach (KeyValuePair<Element.Elements, List<PosAndGlow>[]> set in DrawList)
            {
                int health = 0;

                foreach (List<PosAndGlow> hpList in set.Value)
                {
                    // Source cells are 32 x 32 on a 33 px pitch starting at (1, 1), with the
                    // column set by hit index and the row by element value. Element value 2 with
                    // hit index 1 gives (34, 67, 32, 32).
                    Rectangle rect = new Rectangle(1 + health * 33, 1 + (int)set.Key * 33, 32, 32);
                    foreach (PosAndGlow pos in hpList)
                    {
                        batch.Draw(game.textureManager.textureContent["orbs"], pos.Pos, rect, Color.White);
                    }
                    health++;
                }
            }

            // Draw the whites

            foreach (KeyValuePair<Element.Elements, List<PosAndGlow>[]> set in DrawList)
            {
                int health = 0;

                foreach (List<PosAndGlow> hpList in set.Value)
                {
                    foreach (PosAndGlow pos in hpList)
                    {
                        if (pos.WhiteSaturation > 0)
                        {
                            // Alpha rises with WhiteSaturation between transparent and opaque
                            // white; 0.5 gives half-opaque white.
                            batch.Draw(white, pos.Pos, Color.Lerp(Color.TransparentWhite, Color.White, pos.WhiteSaturation));
                        }
                    }
                    health++;
                }
            }

            batch.End();

            // The lists are emptied after each Draw, so squares must be queued again every frame
            // to stay visible.
            foreach (KeyValuePair<Element.Elements, List<PosAndGlow>[]> set in DrawList)
            {
                foreach (List<PosAndGlow> hpList in set.Value)
                {
                    hpList.Clear();
                }
            }
        }

        public void Dispose()
        {
            disposing = true;
        }

        private void DisposeReal()
        {
            // After this the lists are gone, so Initialize must run again before QueueSquare.
            DrawList.Clear();
            // These textures come from the shared textureManager and stay loaded for its other
            // users; only the reference is dropped.
            glow = null;
            white = null;
            batch.Dispose();
        }
    }
}

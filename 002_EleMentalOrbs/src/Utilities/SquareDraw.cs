/*
 * Collects orb draw requests during a frame, grouped by element and by pic index, and renders them
 * all in one sprite batch each Draw. Initialize must run before any QueueSquare, because it
 * creates the per-element lists and fetches the glow and white textures from the game's texture
 * table. Draw draws every glow, then every orb picture, then every white overlay, and then empties
 * all lists, so squares must be queued again each frame. Dispose only sets a flag; the release
 * happens on the next Draw call.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using EleMental_Orbs.GameObjects;


namespace EleMental_Orbs.Utilities
{
    /// <summary>
    /// The hard version. Draw order: First all glows, then all pics, then all whites
    /// </summary>
    public class SquareDraw
    {
        public SquareDraw()
        {
            this.DrawList = new Dictionary<Element.Elements, List<PosAndGlow>[]>();
        }

        public void Initialize(Game1 g)
        {
            disposing = false;
            batch = new SpriteBatch(g.GraphicsDevice);
            game = g;

            // A set of four pic-index lists is built for each element value from None up to Death.
            // Queuing an element outside that range fails inside QueueSquare.
            for(Element.Elements e = Element.Elements.None; e <= Element.Elements.Death; e++)
            {
                // Each element gets four lists, one for each pic index from 0 to 3.
                DrawList[e] = new List<PosAndGlow>[4];
                for (int i = 0; i < DrawList[e].Length; i++)
                    DrawList[e][i] = new List<PosAndGlow>();
            }

            glow = game.textureManager.textureContent["bubbleglow"];
            white = game.textureManager.textureContent["bubblesolidwhite"];
        }

        public void QueueSquare(Element.Elements e, int index, Vector2 pos, bool glow, float whiteSat)
        {
            try
            {
                // An index of 4 or higher falls back to list 0; a negative index is dropped and
                // never drawn.
                DrawList[e][index].Add(new PosAndGlow(pos, glow, whiteSat));
            }
            catch
            {
                if(index > 0)
                     DrawList[e][0].Add(new PosAndGlow(pos, glow, whiteSat));
            }
             
        }

        public void Draw()
        {
            if (disposing)
            {
                this.DisposeReal();
                return;
            }

            // All three passes share one Begin/End. With the default deferred sorting, sprites
            // appear in the order they are submitted, so glows sit beneath orbs and whites sit on
            // top.
            batch.Begin(SpriteBlendMode.AlphaBlend);

            // Draw glows first
            foreach (var kvp in DrawList)
            {
                foreach (List<PosAndGlow> hpList in kvp.Value)
                {
                    foreach (PosAndGlow pos in hpList)
                    {
                        // The glow texture is placed 2 pixels up and to the left of the orb
                        // position.
                        if(pos.Glow)
                        batch.Draw(glow, new Vector2(pos.Pos.X - 2, pos.Pos.Y - 2), default(Rectangle?), Color.White, 0f, new Vector2(0f, 0f), 1f, SpriteEffects.None, 1f);
                    }
                }
            }

            // Then draw pics
            foreach (var kvp in DrawList)
            {
                int i = 0;
                foreach (List<PosAndGlow> hpList in kvp.Value)
                {
                    // Sheet cells are 32 pixels with a 1-pixel border on a 33-pixel grid. The
                    // column is the pic index and the row is the element value, so element 2 with
                    // index 3 reads (100, 67, 32, 32).
                    var s = new Rectangle(1 + i * 33, 1 + (int)kvp.Key * 33, 32, 32);
                    foreach (PosAndGlow pos in hpList)
                    {
                        batch.Draw(game.textureManager.textureContent["orbs"], pos.Pos, s, Color.White);
                     
                    }
                    i++;
                }
                
            }

            // Then draw whites
            foreach (var kvp in DrawList)
            {
                foreach (List<PosAndGlow> hpList in kvp.Value)
                {
                    foreach (PosAndGlow pos in hpList)
                    {
                        // Draw white transparency-style
                        if (pos.WhiteSaturation > 0)
                        {
                            // Saturation moves the colour from transparent to opaque white, so 0.5
                            // gives a half-strength overlay on the orb.
                            batch.Draw(white, pos.Pos, default(Rectangle?), Color.Lerp(Color.TransparentWhite, Color.White, pos.WhiteSaturation), 0, new Vector2(0, 0), 1, SpriteEffects.None, 1.0f);
                        }
                    }
                }
                
            }

            batch.End();

            foreach (var kvp in DrawList)
            {
                foreach (List<PosAndGlow> hpList in kvp.Value)
                {
                    // Clearing after End means each frame's queue starts empty.
                    hpList.Clear();
                }
            }

        } // End draw


        public void Dispose()
        {
            // Draw checks this flag first, then releases the batch and the lists and draws nothing
            // for that frame.
            disposing = true;
        }

        private void DisposeReal()
        {
            DrawList.Clear();
            // glow and white belong to the shared texture table, so only the references go.
            glow = null;
            white = null;
            batch.Dispose();
        }

        private Game1 game;
        private Dictionary<Element.Elements, List<PosAndGlow>[]> DrawList;
        private Texture2D glow;
        private Texture2D white;
        private SpriteBatch batch;

        private bool disposing;

        struct PosAndGlow
        {
            public Vector2 Pos;
            public bool Glow;
            public float WhiteSaturation;
            
            public PosAndGlow(Vector2 v, bool glow, float whiteSat)
            {
                WhiteSaturation = whiteSat;
                Pos = v;
                Glow = glow;
            }
        }
    }

}

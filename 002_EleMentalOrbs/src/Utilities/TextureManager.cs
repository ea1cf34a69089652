/*
 * Loads the game's textures and fonts from fixed subfolders of the content root into three public
 * tables keyed by name, which other classes read directly; the orb sheet and bubble textures used
 * for square drawing are among them. The constructor only captures the game's ContentManager.
 * Initialize creates empty tables and must run before LoadContent, which fills them, and
 * UnloadContent releases the loaded assets. Each folder's assets load only if that folder exists
 * on disk. A missing folder leaves its keys absent, so later lookups by those names throw
 * KeyNotFoundException.
 */
using System.Collections.Generic;
using System.IO;

using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace EleMental_Orbs.Utilities
{
    public class TextureManager
    {
        Game game;
        SpriteBatch spriteBatch;
        bool isInitialized;
        /// <summary>
        /// Holds single textures by key. Keys often differ from the asset file names, so callers
        /// must use the key.
        /// </summary>
        public Dictionary<string, Texture2D> textureContent;
        public Dictionary<string, SpriteFont> fontContent;
        /// <summary>
        /// Holds arrays of frames by key, for assets that have several images.
        /// </summary>
        public Dictionary<string, Texture2D[]> elementTextureContent;
        ContentManager content;

        public TextureManager(Game g)
        {
            this.content = g.Content;
        }

        public void Initialize()
        {
            isInitialized = true;
            // Each call makes fresh tables. Dictionary.Add throws on a repeated key, so
            // LoadContent can run only once per Initialize.
            textureContent = new Dictionary<string, Texture2D>();
            fontContent = new Dictionary<string, SpriteFont>();
            elementTextureContent = new Dictionary<string, Texture2D[]>();
        }

        public void LoadContent()
        {
            DirectoryInfo directory;

            // Each asset name is this directory's path string followed by the file name.
            directory = new DirectoryInfo(content.RootDirectory + "\\Textures\\Squares\\");
            if (directory.Exists)
            {
                elementTextureContent.Add("Death", new Texture2D[1]);
                // Only one death frame is loaded, and it is held in a one-element array.
                elementTextureContent["Death"][0] = content.Load<Texture2D>(directory + "bubbledeath0");
                
                textureContent.Add("bubbleglow", content.Load<Texture2D>(directory + "bubbleglow"));
                textureContent.Add("bubblesolidwhite", content.Load<Texture2D>(directory + "bubblesolidwhite"));
            }

            directory = new DirectoryInfo(content.RootDirectory + "\\Textures\\Orbs\\");

            if (directory.Exists)
            {
                // Stored as "orbs"; readers cut 32-pixel cells from it by pic index and element
                // value.
                textureContent.Add("orbs", content.Load<Texture2D>(directory + "orbs4"));
            }
            
            directory = new DirectoryInfo(content.RootDirectory + "\\Textures\\Animation\\");

            if (directory.Exists)
            {
                elementTextureContent.Add("titlebombsmoke", new Texture2D[4]);
                // Files numbered 1 to 4 fill array slots 0 to 3.
                for (int i = 1; i < 5; i++)
                    elementTextureContent["titlebombsmoke"][i - 1] = content.Load<Texture2D>(directory + "titlebombsmoke_" + i.ToString());
                    
                textureContent.Add("aciddrop", content.Load<Texture2D>(directory + "aciddrop"));
                // Several keys load files with different names, here and in the quake cloud frames
                // below.
                textureContent.Add("acidhit0", content.Load<Texture2D>(directory + "acidhitorb2"));
                textureContent.Add("firelayer0", content.Load<Texture2D>(directory + "firelayer0"));
                textureContent.Add("firelayer1", content.Load<Texture2D>(directory + "firelayer1"));
                textureContent.Add("firelayer2", content.Load<Texture2D>(directory + "firelayer2"));
                textureContent.Add("firelayer3", content.Load<Texture2D>(directory + "firelayer3"));
                textureContent.Add("firelayer4", content.Load<Texture2D>(directory + "firelayer4"));
                textureContent.Add("watercolumn", content.Load<Texture2D>(directory + "watercolumn3"));
                textureContent.Add("quakecloud1", content.Load<Texture2D>(directory + "quakecloudB_1"));
                textureContent.Add("quakecloud2", content.Load<Texture2D>(directory + "quakecloudB_2"));
                textureContent.Add("quakecloud3", content.Load<Texture2D>(directory + "quakecloudB_3"));
                textureContent.Add("quakecloud4", content.Load<Texture2D>(directory + "quakecloudB_4"));
                textureContent.Add("quakecloud5", content.Load<Texture2D>(directory + "quakecloudB_5"));
                textureContent.Add("quakecloud6", content.Load<Texture2D>(directory + "quakecloudB_6"));
                textureContent.Add("quakecloud7", content.Load<Texture2D>(directory + "quakecloudB_7"));
                textureContent.Add("quakecloud8", content.Load<Texture2D>(directory + "quakecloudB_8"));
                textureContent.Add("quakecloud9", content.Load<Texture2D>(directory + "quakecloudB_9"));
            }
            
            directory = new DirectoryInfo(content.RootDirectory + "\\Textures\\Misc\\");

            if (directory.Exists)
            {
                textureContent.Add("elementredout", content.Load<Texture2D>(directory + "elementredout"));
                textureContent.Add("goldbag", content.Load<Texture2D>(directory + "goldbag"));
                textureContent.Add("gameover", content.Load<Texture2D>(directory + "gameover2"));
                textureContent.Add("title", content.Load<Texture2D>(directory + "elementaltitlenukeminusrain"));
                textureContent.Add("titlehorizon", content.Load<Texture2D>(directory + "titlehorizon3"));
                textureContent.Add("titlerain", content.Load<Texture2D>(directory + "acidrain"));
                textureContent.Add("titlespherefront", content.Load<Texture2D>(directory + "titlespherefront"));

                // Backgrounds use short keys: bg2 holds the versus image and bg1 the solo image.
                textureContent.Add("bg2", content.Load<Texture2D>(directory + "versusbg"));
                textureContent.Add("bg1", content.Load<Texture2D>(directory + "solobg"));
                textureContent.Add("factory", content.Load<Texture2D>(directory + "factory"));

                textureContent.Add("lottaorbs", content.Load<Texture2D>(directory + "lottaorbs"));
                textureContent.Add("joinorb", content.Load<Texture2D>(directory + "joinorb"));
                textureContent.Add("popupTrans", content.Load<Texture2D>(directory + "popupTrans2"));
                textureContent.Add("X", content.Load<Texture2D>(directory + "X"));
                textureContent.Add("Check", content.Load<Texture2D>(directory + "Check"));
            }

            directory = new DirectoryInfo(content.RootDirectory + "\\Textures\\Fonts\\");

            if (directory.Exists)
            {
                // Font keys such as ModeNine14B are shorter than the file names they load.
                fontContent.Add("ModeNine14", content.Load<SpriteFont>(directory + "ModeNine14"));
                fontContent.Add("ModeNine14B", content.Load<SpriteFont>(directory + "ModeNine14Bold"));
                fontContent.Add("ModeNine18", content.Load<SpriteFont>(directory + "ModeNine18"));
                fontContent.Add("ModeNine36", content.Load<SpriteFont>(directory + "ModeNine36"));
                fontContent.Add("xboxbuttons", content.Load<SpriteFont>(directory + "xboxSpriteFontExtra4"));
            }
        }

        public void UnloadContent()
        {
            // The loop body runs at most once, and only when the texture table has entries, so an
            // empty table skips unloading.
            foreach (KeyValuePair<string, Texture2D> item in textureContent)
            {
                // Unload releases every asset loaded through the game's ContentManager, including
                // ones loaded elsewhere through it. Only the texture table is emptied; the font
                // and frame tables keep their entries.
                content.Unload();
                textureContent.Clear();
                break;
            }
        }
    }
}

/*
 * Loads the game's textures and sprite fonts through the game's ContentManager and keeps them in
 * three public dictionaries keyed by short names: single textures, fonts, and texture arrays for
 * multi-frame images. Initialize must run before LoadContent, since it creates the dictionaries
 * that LoadContent fills. LoadContent checks each asset folder on disk and skips the whole group
 * when that folder is missing, so lookups of those keys then throw KeyNotFoundException.
 * UnloadContent releases the assets and empties the dictionaries so LoadContent can run again.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using System.IO;

namespace DorteNia.Utilities
{
    //handles loading of all game textures.  
    //looks in button and menu folders
    public class TextureManager
    {
        Game game;
        SpriteBatch spriteBatch;
        bool isInitialized;
        //stores textures
        public Dictionary<string, Texture2D> textureContent;
        //stores fonts
        public Dictionary<string, SpriteFont> fontContent;
        //store animations
        public Dictionary<string, Texture2D[]> elementTextureContent;
        ContentManager content;

        public TextureManager(Game g)
        {
            // Only the shared ContentManager is kept; assets load through it, so they are cached
            // together with the rest of the game's content.
            content = g.Content;

        }
        //setup arrays
        public void Initialize()
        {
            isInitialized = true;

            // Without these dictionaries, LoadContent and UnloadContent throw
            // NullReferenceException.
            textureContent = new Dictionary<string, Texture2D>();
            fontContent = new Dictionary<string, SpriteFont>();
            elementTextureContent = new Dictionary<string, Texture2D[]>();
        }
        //load all the game textures
        public void LoadContent()
        {

            #region element images
            // Appending an asset name to the DirectoryInfo uses the path as it was given, so with
            // a root of Content the first load asks for Content/Textures/Squares/bubbledeath0.
            DirectoryInfo dir = new DirectoryInfo(content.RootDirectory + @"/Textures/Squares/");
            if (dir.Exists)
            {
                // Death goes into the array dictionary with a single frame at index 0, not into
                // textureContent.
                elementTextureContent.Add("Death", new Texture2D[1]);
                elementTextureContent["Death"][0] = content.Load<Texture2D>(dir + @"bubbledeath0");
                // Dictionary.Add throws ArgumentException on a repeated key, so a second
                // LoadContent call with no UnloadContent in between fails on the first add.
                textureContent.Add("bubbleglow", content.Load<Texture2D>(dir +@"bubbleglow"));
                textureContent.Add("bubblesolidwhite", content.Load<Texture2D>(dir + @"bubblesolidwhite"));
            }
            dir = new DirectoryInfo(content.RootDirectory + @"/Textures/Orbs/");
            if (dir.Exists)
            {
                textureContent.Add("orbs", content.Load<Texture2D>(dir + @"orbs4"));
            }
            dir = new DirectoryInfo(content.RootDirectory + @"/Textures/Animation/");
            if (dir.Exists)
            {
                // Frame files are numbered 1 to 4 but stored at indexes 0 to 3; for example,
                // titlebombsmoke_1 goes to index 0.
                elementTextureContent.Add("titlebombsmoke", new Texture2D[4]);
                for (int i = 1; i < 5; i++)
                {
                    elementTextureContent["titlebombsmoke"][i - 1] = content.Load<Texture2D>(dir + @"titlebombsmoke_" + i.ToString());
                } 
                textureContent.Add("aciddrop", content.Load<Texture2D>(dir +@"aciddrop"));
                // Keys need not match file names: acidhit0 holds acidhitorb2, and the quakecloud
                // keys below hold the quakecloudB files.
                textureContent.Add("acidhit0", content.Load<Texture2D>(dir + @"acidhitorb2"));
                textureContent.Add("firelayer0", content.Load<Texture2D>(dir + @"firelayer0"));
                textureContent.Add("firelayer1", content.Load<Texture2D>(dir + @"firelayer1"));
                textureContent.Add("firelayer2", content.Load<Texture2D>(dir + @"firelayer2"));
                textureContent.Add("firelayer3", content.Load<Texture2D>(dir + @"firelayer3"));
                textureContent.Add("firelayer4", content.Load<Texture2D>(dir + @"firelayer4"));
                textureContent.Add("watercolumn", content.Load<Texture2D>(dir + @"watercolumn3"));
                textureContent.Add("quakecloud1", content.Load<Texture2D>(dir + @"quakecloudB_1"));
                textureContent.Add("quakecloud2", content.Load<Texture2D>(dir + @"quakecloudB_2"));
                textureContent.Add("quakecloud3", content.Load<Texture2D>(dir + @"quakecloudB_3"));
                textureContent.Add("quakecloud4", content.Load<Texture2D>(dir + @"quakecloudB_4"));
                textureContent.Add("quakecloud5", content.Load<Texture2D>(dir + @"quakecloudB_5"));
                textureContent.Add("quakecloud6", content.Load<Texture2D>(dir + @"quakecloudB_6"));
                textureContent.Add("quakecloud7", content.Load<Texture2D>(dir + @"quakecloudB_7"));
                textureContent.Add("quakecloud8", content.Load<Texture2D>(dir + @"quakecloudB_8"));
                textureContent.Add("quakecloud9", content.Load<Texture2D>(dir + @"quakecloudB_9"));

            }
            dir = new DirectoryInfo(content.RootDirectory + @"/Textures/Misc/");
            if (dir.Exists)
            {
                textureContent.Add("elementredout", content.Load<Texture2D>(dir + @"elementredout"));
                textureContent.Add("goldbag", content.Load<Texture2D>(dir + @"goldbag"));
                textureContent.Add("gameover", content.Load<Texture2D>(dir + @"gameover2"));
                textureContent.Add("title", content.Load<Texture2D>(dir + @"elementaltitlenukeminusrain"));
                textureContent.Add("titlehorizon", content.Load<Texture2D>(dir + @"titlehorizon3"));
                textureContent.Add("titlerain", content.Load<Texture2D>(dir + @"acidrain"));
                textureContent.Add("titlespherefront", content.Load<Texture2D>(dir + @"titlespherefront"));
                textureContent.Add("ExitToMain", content.Load<Texture2D>(dir + @"ExitToMain"));
                textureContent.Add("quitToDashboard", content.Load<Texture2D>(dir + @"quitToDashboard2"));
                textureContent.Add("bg2", content.Load<Texture2D>(dir + @"versusbg"));
                textureContent.Add("bg1", content.Load<Texture2D>(dir + @"solobg"));
                textureContent.Add("borderfield", content.Load<Texture2D>(dir + @"borderfield"));
                textureContent.Add("borderqueue", content.Load<Texture2D>(dir + @"borderqueue"));
                textureContent.Add("borderelement", content.Load<Texture2D>(dir + @"borderelement"));
                textureContent.Add("factory", content.Load<Texture2D>(dir + @"factory"));
                textureContent.Add("lottaorbs", content.Load<Texture2D>(dir + @"lottaorbs"));
                textureContent.Add("joinorb", content.Load<Texture2D>(dir + @"joinorb"));
                textureContent.Add("popupTrans", content.Load<Texture2D>(dir + @"popupTrans2"));
                textureContent.Add("X", content.Load<Texture2D>(dir + @"X"));
            }
            #endregion
            #region Fonts
            dir = new DirectoryInfo(content.RootDirectory + @"/Textures/Fonts/");
            if (dir.Exists)
            {
                // Font keys are shortened as well: ModeNine14B maps to ModeNine14Bold, and
                // xboxbuttons maps to a differently named file.
                fontContent.Add("ModeNine14", content.Load<SpriteFont>(dir +@"ModeNine14"));
                fontContent.Add("ModeNine14B", content.Load<SpriteFont>(dir + @"ModeNine14Bold"));
                fontContent.Add("ModeNine18", content.Load<SpriteFont>(dir + @"ModeNine18"));
                fontContent.Add("ModeNine36", content.Load<SpriteFont>(dir + @"ModeNine36"));
                fontContent.Add("xboxbuttons", content.Load<SpriteFont>(dir + @"xboxSpriteFontExtra4"));
            }
            #endregion
        }
        //you shouldn't need to call this. content is auto-unloaded
        public void UnloadContent()
        {

            // Nothing is released when no texture was added, even if fonts were loaded, because
            // only textureContent's count is checked.
            if (textureContent.Count > 0)
            {
                // ContentManager.Unload disposes every asset loaded through this shared manager,
                // not only the ones listed here, so other code holding assets from it must load
                // them again.
                content.Unload();
                textureContent.Clear();
                fontContent.Clear();
                elementTextureContent.Clear();
            }
        }
    }
}

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace DorteNia
{
    /// <summary>
    /// Top level states of the game
    /// </summary>
    public enum GameState
    {
        /// <summary>
        /// Top level states; the splash state moves on to Menu.
        /// </summary>
        Splash,
        Menu,
        Gameplay,
        Shutdown
    }
}

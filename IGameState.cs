using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DorteNia
{
    /// <summary>
    /// used by: GameStates Menu, Gameplay, Splash
    /// </summary>
    public interface IGameState
    {
        /// <summary>
        /// Called after instantiation of object that uses this interface
        /// </summary>
        void Initialize(GameStates States, GraphicsDevice Graphics);

        /// <summary>
        /// Called before drawing
        /// </summary>
        /// <returns>The object that is now active</returns>
        IGameState Update(GameTime gametime, IGameState LastActiveState);

        /// <summary>
        /// Drawing
        /// </summary>
        void Draw();

        /// <summary>
        /// called when leaving state
        /// </summary>
        void Dispose();

    }
}

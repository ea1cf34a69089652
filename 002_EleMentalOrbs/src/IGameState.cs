using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace EleMental_Orbs
{
    /// <summary>
    /// An IGameState is a Singular “Mode” of the game, including a Splash screen, 
    /// Menu, Help screens, and the actual gameplay.
    /// </summary>
    public interface IGameState
    {
        /// <summary>
        /// Receives the GameStates instance and the GraphicsDevice the state draws with.
        /// </summary>
        void Initialize(GameStates States, GraphicsDevice Graphics);

        /// <summary>
        /// Updates the GameState, returning a reference to itself or a new IGameState.
        /// If the param LastActiveState is null, the update should return an instance 
        /// of itself.  
        /// 
        /// On return other than itself, 1) the method will continue executing past the 
        /// return line to allow for last-minute draw calls or other required user 
        /// interaction, 2) in the next loop, it will dispose of the current state and 
        /// set the CurrentState to the ReturnState with the param LastActiveState holding 
        /// a reference to itself, but only if the ReturnState != set to this object.  
        /// Return parameters are optional.
        /// 
        /// If the ReturnState is set to this object, the Update function will be called again,
        /// but with the param LastActiveState holding a reference to itself. 
        /// </summary>
        IGameState Update(GameTime gametime, IGameState LastActiveState);

        /// <summary>
        /// Draw takes no GameTime, so anything time-dependent it draws must come from values stored
        /// during Update.
        /// </summary>
        void Draw();

        /// <summary>
        /// Under the Update contract, the loop calls this when it switches to a different returned
        /// state.
        /// </summary>
        void Dispose();
    }
}

using Microsoft.Xna.Framework;

namespace EleMental_Orbs
{
    /// <summary>
    /// IGameObjects are the basis for update/draw loop.  
    /// An IGameObject represents any object that needs the ability to update/draw.  
    /// </summary>
    public interface IGameObject
    {
        void Initialize();

        /// <summary>
        /// Elapsed time arrives as a double in milliseconds, not as an XNA GameTime.
        /// </summary>
        void Update(double ElapsedMilliseconds);

        void Draw();

        void Dispose();
    }
}

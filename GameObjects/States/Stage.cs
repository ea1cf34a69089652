using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using DorteNia.GameObjects;

namespace DorteNia.GameObjects.States
{
    /// <summary>
    /// Used by Gameplay.cs to track stage of gameplay
    /// </summary>
    public enum Stage
    {
        /// <summary>
        /// Stages of a single round in Gameplay, from setup to game over.
        /// </summary>
        Initialize,
        Ready,
        Running,
        Fireworks,
        GameOver
    }
}

using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DorteNia
{
    /// <summary>
    /// used by: objs Element, Field, ... 
    /// </summary>
    public interface IGameObject
    {
        /// <summary>
        /// Called after instantiation of object that uses this interface
        /// </summary>
        void Initialize();

        /// <summary>
        /// Called before drawing
        /// </summary>
        /// <param name="ElapsedMilliseconds">Gametime in milliseconds since last update</param>
        void Update(Double ElapsedMilliseconds);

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

/*
 * Disposes each non-null state in the GameStates collection given to Initialize, then returns null
 * from Update instead of a next state; Initialize must run before Update.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DorteNia.GameObjects.States
{
	//disposes every game state on shutdown
	public class Shutdown : IGameState
	{
		GameStates states;
		GraphicsDevice graphics;
		public Shutdown(){ }

		public void Initialize(GameStates States, GraphicsDevice gd)
		{
			states = States;
			graphics = gd;
		}

		public IGameState Update(GameTime gametime, IGameState LastActiveState)
		{
			//get rid of every game state
			
			foreach (IGameState state in states)
			{
				// Empty slots are skipped so a missing state can't throw during disposal.
				if (state != null)
					state.Dispose();
			}
			return null;
		}
		public void Draw()
		{
		}
		public void Dispose()
		{
		}
	}
}

using System;
using System.Collections;
using System.Collections.Generic;

namespace EleMental_Orbs
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;
    using EleMental_Orbs.GameObjects.States;

    /// <summary>
    /// A custom IEnumerable class to traverse game states
    /// </summary>
    public class GameStates : IEnumerable
    {
        private IGameState[] states;
        private IGameState currentState;
        private IGameState nextGameState;
        private IGameState previousGameState;
        private Game1 game;

        public IGameState CurrentState { get { return currentState; } }

        /// <summary>
        /// The construcor of GameStates
        /// </summary>

        public GameStates(Game1 g)
        {
            game = g;

            // Get the number of game states   
            Array vals = GetEnumValues(typeof(GameState));
            // Allocate a pointer array large enough to hold all states
            states = new IGameState[vals.Length];

            // Declare and initialize each state
            // Declare
            IGameState splash = new Splash(game);
            // The array slots must match the integer values of the GameState enum, because the
            // indexer casts the enum to int to look a state up.
            states[(int)GameState.Splash] = splash;

            // Declare
            IGameState menu = new Menu(game);
            states[(int)GameState.Menu] = menu;

            // Declare
            IGameState shutdown = new Shutdown();
            // Slot 3 holds Shutdown and slot 2 holds Gameplay; the order of assignment does not
            // matter, only the index does.
            states[(int)GameState.Shutdown] = shutdown;

            // Declare
            IGameState play = new Gameplay(game);
            states[(int)GameState.Gameplay] = play;

            // Splash becomes the current state on the first Update.
            nextGameState = splash;
        }

        public void Initialize(GraphicsDevice gd)
        {
            foreach (IGameState gameState in this)
            {
                // Slots that were never filled enumerate as null and are skipped here.
                if (gameState != null)
                {
                    gameState.Initialize(this, gd);
                }
            }
        }

        /// <summary>
        /// Updates the game state and keeps track of the current state.
        /// </summary>
        public void Update(GameTime gametime)
        {
            // Update game state.
            if (nextGameState != currentState) // are we changing game state?
            {
                // Flag the change...
                currentState = nextGameState;
            }

            if (currentState != null) // run null-tests
            {
                // Start update...
                // Update returns the desired game state.
                nextGameState = currentState.Update(gametime, previousGameState);

                // Are we switching game state?
                if (currentState != previousGameState)
                {
                    // previousGameState is updated only after the Update call, so each state sees
                    // which state ran before it.
                    previousGameState = currentState;
                }
            }
            else
            {
                // The current state is null, so there is a shutdown request. 
                // This is done by bypassing the state system with the `game` variable and signaling a game exit.
                game.Exit();
            }
        }

        /// <summary>
        /// Returns a pointer to a state
        /// </summary>
        public IGameState this[GameState State]
        {
            get
            {
                IGameState returnState = null;
                // An enum value beyond the array bounds makes the indexer return null instead of
                // throwing.
                try
                {
                    returnState = states[(int)State];
                }
                catch (Exception)
                {
                    return null;
                }

                return returnState;
            }
        }

        /// <summary>
        /// Returns an enumerator over the game states
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return new StateEnumerator(this);
        }

        /// <summary>
        /// A custom enumeration used in the foreach() method
        /// </summary>
        private class StateEnumerator : IEnumerator
        {
            public StateEnumerator(GameStates States)
            {
                states = States;
                Array vals = GetEnumValues(typeof(GameState));
                iLength = vals.Length;
            }
            public bool MoveNext()
            {
                // Enumeration visits positions 0 to length-1 and converts each back to GameState.
                // This assumes the enum values are contiguous from 0.
                if (iPos < iLength - 1)
                {
                    ++iPos;
                    return true;
                }
                else
                    return false;
            }
            public void Reset() { iPos = -1; }
            public object Current { get { return states[(GameState)iPos]; } }

            private int iPos = -1;
            private int iLength;
            private GameStates states;

        }

        /// <summary>
        /// Gets the values of an enum type
        /// </summary>
        public static Enum[] GetEnumValues(Type enumType)
        {
            // Only a type whose direct base is System.Enum is accepted.
            if (enumType.BaseType != typeof(System.Enum))
                throw new Exception("Given type is not an Enum type");

            // Reflection over the public static fields returns exactly the enum's members.
            System.Reflection.FieldInfo[] fields = enumType.GetFields(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public);

            Enum[] enums = new Enum[fields.Length];
            for (int i = 0; i < enums.Length; i++)
                enums[i] = (Enum)fields[i].GetValue(null);
            return enums;
        }
    }
}

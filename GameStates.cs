using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using DorteNia;
using DorteNia.GameObjects;
using DorteNia.GameObjects.States;

namespace DorteNia
{
    /// <summary>
    /// Holds one state object per GameState value, indexed by the enum's integer value, and runs
    /// whichever state is current each frame.
    /// </summary>
    public class GameStates : IEnumerable
    {
        public IGameState CurrentState { get { return currentState; } }
        private IGameState[] states;
        IGameState currentState;
        IGameState nextGameState;
        IGameState previousGameState;

        Game1 game;
        //Constructor builds state machine
        public GameStates(Game1 g)
        {
            game = g;
            Array vals = GetEnumValues(typeof(GameState));
            // Sized from the enum's value count, so the enum values must run 0..n-1 with no gaps
            // or the casts below index out of range.
            states = new IGameState[vals.Length];//works for nex and old vstudio

            IGameState splash = new Splash(game); //Splash State
            states[(int)GameState.Splash] = splash;

            IGameState menu = new Menu(game); //Menu State
            states[(int)GameState.Menu] = menu;

            IGameState End = new Shutdown();  //This must go before Gameplay
            states[(int)GameState.Shutdown] = End; //It must use a reference state.

            IGameState play = new Gameplay(game); //Gameplay State
            states[(int)GameState.Gameplay] = play;



            // Only the next state is set here; the splash becomes current on the first Update, not
            // at construction.
            nextGameState = splash;//splash is main state
        }
        //initilize all out game states
        public void Initialize(GraphicsDevice gd)
        {
            // Walks every enum slot, so slots with no state object come back null and are skipped.
            IEnumerator enumerator = this.GetEnumerator();
            while(enumerator.MoveNext())
            {
                if (enumerator.Current != null)
                {
                    ((IGameState)enumerator.Current).Initialize(this, gd);
                }

            }
        }
        //update all game states
        public void Update(GameTime gametime)
        {
            //only change state from the finished
            //update of the state machine.

            if (nextGameState != currentState)
            {
                // The switch happens only at the top of Update, so a state returned mid-frame
                // takes effect on the following frame.
                currentState = nextGameState;
            }

            if (currentState != null)
            {
                // The returned state becomes next; a state that returns null ends the game on the
                // next Update.
                nextGameState = currentState.Update(gametime, previousGameState);
   
                // previousGameState is handed to Update before being moved, so a state sees the
                // one that ran on the prior frame.
                if (currentState != previousGameState)
                {

                    previousGameState = currentState;

                }
            }else
            {
                // No current state left means the machine is finished and the game quits.
                game.Exit();
            }
        }
        //return the requested state
        public IGameState this[GameState State]
        {
           get
            {
                IGameState state = null;
                // An out-of-range value is logged and gives null rather than throwing to the
                // caller.
                try
                {
                    state = states[(int)State];
                }catch(Exception e)
                {
                    System.Diagnostics.Debug.WriteLine(e.Message);
                    return null;
                }
                return state;
            }
        }
        //yield and enumerator to enumerate states
        public IEnumerator GetEnumerator()
        {
            return new StateEnumerator(this);
        }

        /// <summary>
        /// Yields one entry per enum value in numeric order, including null slots.
        /// </summary>
        private class StateEnumerator : IEnumerator
        {
            int iLength;
            int iPos = -1;
            private GameStates states;

            public StateEnumerator(GameStates States)
            {
                states = States;
                Array vals = GetEnumValues(typeof(GameState));
                iLength = vals.Length;
            }

            #region IEnumerator Members

            public bool MoveNext()
            {
                // Stops after the last index, so Current is only valid after MoveNext has returned
                // true.
                if (iPos < iLength - 1)
                {
                    iPos++;
                    return true;
                }
                else
                {
                    return false;
                }
            }
            public void Reset()
            {
                iPos = -1;
            }
            public object Current
            {
                get
                {
                    // Goes through the indexer, so a bad position gives null instead of an
                    // exception.
                    return states[(GameState)(iPos)];
                }
            }

            #endregion
        }
        //ugly way to get around using type of .
        //according to the documentation, it should be faster
        //to use this function.  Yeah right.
        //I was wrong
        static public System.Enum[] GetEnumValues(Type enumType)
        {
            // Only direct subclasses of System.Enum pass; any other type throws.
            if (enumType.BaseType != typeof(System.Enum))
                throw new Exception("Given type is not an Enum type");

            // Public static fields of an enum type are exactly its named values, so the array
            // length is the number of names.
            var fieldInfos = enumType.GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static);
            var enums = new System.Enum[fieldInfos.Length];
            for (var i = 0; i < enums.Length; i++)
            {
                // fieldInfos[i].GetValue(null) returns an integer of the enum value
                enums[i] = (System.Enum)fieldInfos[i].GetValue(null);
            }
            return enums;
        }

        //need to enumerate the game states
        //and get all states back when needed

    }
}

using System;
using System.IO;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using DorteNia.GameObjects.States;
using DorteNia.Utilities;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DorteNia.Tests
{
    /// <summary>
    /// The real Game1, started as Program starts it, then stepped one frame at a time with a chosen time
    /// step. Buttons are pressed through the pad stand-in; storage goes to a temporary folder.
    /// </summary>
    public class TestGame : Game1
    {
        public const double Frame = 1000.0 / 60.0;
        TimeSpan total;

        public TestGame()
        {
            // MonoGame starts its sound system once a process and shuts it down when a game is disposed; an
            // earlier game's sound objects, finalized later, would free buffers of the same numbers in this one.
            // So those are finalized first and the system is marked as not started, for this game to start it.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            FieldInfo started = typeof(SoundEffect).GetField("_systemState", BindingFlags.NonPublic | BindingFlags.Static);
            started.SetValue(null, Enum.ToObject(started.FieldType, 0));
            Environment.SetEnvironmentVariable("DORTENIA_STORAGE", Path.Combine(Path.GetTempPath(), "dortenia-tests-" + Guid.NewGuid()));
            XBCInput.RemovePlayer(-1);
            for (int i = 0; i < 4; i++) DorteNia.Utilities.GamePad.SetTestState((PlayerIndex)i, i < 2 ? Pad() : (GamePadState?)null);
            RunOneFrame();
        }

        public Menu Menu { get { return (Menu)gameStates[GameState.Menu]; } }

        public Gameplay Play { get { return (Gameplay)gameStates[GameState.Gameplay]; } }

        /// <summary>Runs Update and Draw for a number of frames of the given length.</summary>
        public void Step(int frames, double ms = Frame)
        {
            for (int i = 0; i < frames; i++)
            {
                TimeSpan elapsed = TimeSpan.FromMilliseconds(ms);
                total += elapsed;
                GameTime time = new GameTime(total, elapsed);
                Update(time);
                Draw(time);
            }
        }

        /// <summary>Steps until the splash has given way to the title menu.</summary>
        public void PastSplash()
        {
            Step(10, 1000);
            Step(2);
            Assert.Same(Menu, gameStates.CurrentState);
        }

        /// <summary>Holds the buttons on a pad for one frame, then lets them go for one frame.</summary>
        public void Press(Buttons buttons, PlayerIndex pad = PlayerIndex.One)
        {
            Hold(buttons, pad);
            Step(1);
            Hold(0, pad);
            Step(1);
        }

        public void Hold(Buttons buttons, PlayerIndex pad = PlayerIndex.One, float rightTrigger = 0f)
        {
            DorteNia.Utilities.GamePad.SetTestState(pad, Pad(buttons, rightTrigger));
        }

        public static GamePadState Pad(Buttons buttons = 0, float rightTrigger = 0f)
        {
            return new GamePadState(new GamePadThumbSticks(), new GamePadTriggers(0f, rightTrigger), new GamePadButtons(buttons), new GamePadDPad(
                (buttons & Buttons.DPadUp) != 0 ? ButtonState.Pressed : ButtonState.Released,
                (buttons & Buttons.DPadDown) != 0 ? ButtonState.Pressed : ButtonState.Released,
                (buttons & Buttons.DPadLeft) != 0 ? ButtonState.Pressed : ButtonState.Released,
                (buttons & Buttons.DPadRight) != 0 ? ButtonState.Pressed : ButtonState.Released));
        }

        /// <summary>Reads a field of one of the game's objects, private or not.</summary>
        public static T Get<T>(object owner, string field)
        {
            return (T)owner.GetType().GetField(field, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        /// <summary>Sets a field of one of the game's objects, private or not.</summary>
        public static void Set(object owner, string field, object value)
        {
            owner.GetType().GetField(field, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).SetValue(owner, value);
        }

        protected override void Dispose(bool disposing)
        {
            for (int i = 0; i < 4; i++) DorteNia.Utilities.GamePad.SetTestState((PlayerIndex)i, null);
            // The sounds are released while this game's sound system still runs; left to the finalizer,
            // they would free buffers of the same numbers in the next game.
            foreach (IDisposable audio in new IDisposable[] { MenuESBank, ESBank, MSBank, MenuEWBank, EWBank, MWBank, AEngine })
                audio.Dispose();
            base.Dispose(disposing);
        }
    }
}

/*
 * Plays a two-pad Versus match into the pause menu and checks several things. The clock freezes
 * while paused, and volume choices land in Options. Continue and a returning pad both resume
 * through a countdown. Exit clears the seats, and the next match starts with no gold. A second
 * test captures console output to check that buying from the title or the exit confirmation leaves
 * the game in trial mode. StartVersus is the shared route from the title to running play, and
 * Counting detects the resume countdown by its rising text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using DorteNia.GameObjects.States;
using DorteNia.Utilities;
using Xunit;

namespace DorteNia.Tests
{
    public class PauseTests
    {
        /// <summary>Title -> Versus, both pads seated, Start, A, and the countdown played out.</summary>
        static Gameplay StartVersus(TestGame game)
        {
            game.Press(Buttons.DPadDown);
            game.Press(Buttons.DPadDown);
            game.Press(Buttons.A);
            game.Step(3);
            // Pad Two's A takes the second seat that Versus needs before Start.
            game.Press(Buttons.A, PlayerIndex.Two);
            game.Step(3);
            game.Press(Buttons.Start);
            game.Step(2);
            game.Press(Buttons.A);
            // Twelve 500 ms frames play out the countdown; a gamePausedInfo of 6 is what this file
            // expects once play is running.
            game.Step(12, 500);
            Assert.Equal(Stage.Running, game.Play.stage);
            Assert.Equal(6, TestGame.Get<int>(game.Play, "gamePausedInfo"));
            return game.Play;
        }

        static bool Counting(Gameplay play)
        {
            // True while a rising text reads "Starting in 3", which means the resume countdown has
            // begun.
            return TestGame.Get<List<RisingText>>(play, "RisingTexts").Exists(t => t.Text == "Starting in 3");
        }

        [Fact]
        public void PauseMenuVolumeControlsContinueDropOutAndExit()
        {
            using (TestGame game = new TestGame())
            {
                game.PastSplash();
                Gameplay play = StartVersus(game);

                // Start opens the pause menu over the frozen board.
                game.Press(Buttons.Start);
                Assert.Same(game.Menu, game.gameStates.CurrentState);
                Assert.Equal(Menu.Screens.Pause, game.Menu.CurrentScreen);
                // Game time is read before five 500 ms frames; an unchanged value proves the board
                // is frozen.
                double clock = play.data.Gametime;
                game.Step(5, 500);
                Assert.Equal(clock, play.data.Gametime);

                // Volume: Music up to High, Effects down to Low, then its Exit back to the pause menu.
                game.Press(Buttons.DPadDown);
                game.Press(Buttons.A);
                Assert.Equal(Menu.Screens.Volume, game.Menu.CurrentScreen);
                // Music and Effects both start at 2. Right takes Music to 3 (High), and Left takes
                // Effects to 1 (Low).
                game.Press(Buttons.DPadRight);
                game.Press(Buttons.DPadDown);
                game.Press(Buttons.DPadLeft);
                Assert.Equal(3, game.Options[3]);
                Assert.Equal(1, game.Options[4]);
                game.Press(Buttons.DPadDown);
                game.Press(Buttons.A);
                Assert.Equal(Menu.Screens.Pause, game.Menu.CurrentScreen);

                // Controls until B.
                game.Press(Buttons.DPadDown);
                game.Press(Buttons.A);
                Assert.Equal(Menu.Screens.Controls, game.Menu.CurrentScreen);
                game.Press(Buttons.B);
                Assert.Equal(Menu.Screens.Pause, game.Menu.CurrentScreen);

                // Continue: back to the match after the countdown.
                game.Press(Buttons.DPadUp);
                game.Press(Buttons.DPadUp);
                game.Press(Buttons.A);
                Assert.Same(play, game.gameStates.CurrentState);
                Assert.True(Counting(play));
                game.Step(12, 500);
                Assert.Equal(6, TestGame.Get<int>(play, "gamePausedInfo"));
                Assert.True(play.data.Gametime > clock);

                // Pad Two drops out: the match pauses; when it is back, the countdown resumes it.
                DorteNia.Utilities.GamePad.SetTestState(PlayerIndex.Two, new GamePadState());
                game.Step(2);
                Assert.Equal(1, TestGame.Get<int>(play, "gamePausedInfo"));
                clock = play.data.Gametime;
                game.Step(5, 500);
                Assert.Equal(clock, play.data.Gametime);
                // Pad Two gets a state again with nothing held, which starts the countdown.
                game.Hold(0, PlayerIndex.Two);
                game.Step(2);
                Assert.True(Counting(play));
                game.Step(12, 500);
                Assert.Equal(6, TestGame.Get<int>(play, "gamePausedInfo"));

                // Exit returns to the title; the next match starts clean.
                play.data.Gold[0] = 50;
                game.Press(Buttons.Start);
                for (int i = 0; i < 3; i++) game.Press(Buttons.DPadDown);
                game.Press(Buttons.A);
                Assert.Equal(Menu.Screens.Title, game.Menu.CurrentScreen);
                Assert.Empty(XBCInput.PlayersList());
                play = StartVersus(game);
                Assert.Equal(0, play.data.Gold[0]);
                Assert.False(game.MenuVisible);
            }
        }

        [Fact]
        public void PurchaseFromTheTitleLeavesTheGameUnpaid()
        {
            // The purchase outcome is only visible as text written to the console, so output is
            // redirected and restored in finally.
            TextWriter output = Console.Out;
            StringWriter written = new StringWriter();
            try
            {
                using (TestGame game = new TestGame())
                {
                    game.PastSplash();
                    // Redirected after the splash, so only purchase text is captured.
                    Console.SetOut(written);

                    // Nobody is signed in: the guide says the purchase was unsuccessful.
                    game.Press(Buttons.A);
                    Assert.Contains("[Purchase Unsuccessful.]", written.ToString());

                    // A signed-in gamer allowed to buy is shown the marketplace, which buys nothing.
                    SignedInGamer.SignIn(PlayerIndex.One, "Buyer", null).Privileges.AllowPurchaseContent = true;
                    game.Press(Buttons.A);
                    Assert.Contains("Marketplace", written.ToString());
                    game.Step(2);

                    Assert.True(Guide.IsTrialMode);
                    Assert.Equal(Menu.Screens.Title, game.Menu.CurrentScreen);
                    // After a purchase that bought nothing, the game stays in trial and the
                    // highlight stays on Purchase.
                    Assert.Equal(Menu.TitleOptions.Purchase, TestGame.Get<Menu.TitleOptions>(game.Menu, "optionsGamecurrentOption"));

                    // The exit confirmation offers the purchase with Y as well.
                    SignedInGamer.SignOutAll();
                    game.Press(Buttons.DPadUp);
                    game.Press(Buttons.A);
                    Assert.Equal(Menu.Screens.ExitConfirmation, game.Menu.CurrentScreen);
                    // The buffer is emptied so the next assert can only match text written after
                    // Y.
                    written.GetStringBuilder().Clear();
                    game.Press(Buttons.Y);
                    game.Step(2);
                    Assert.Contains("[Purchase Unsuccessful.]", written.ToString());
                    Assert.True(Guide.IsTrialMode);
                    Assert.Equal(Menu.Screens.ExitConfirmation, game.Menu.CurrentScreen);
                }
            }
            finally
            {
                Console.SetOut(output);
                SignedInGamer.SignOutAll();
            }
        }
    }
}

/*
 * Drives the title menu through the real game with scripted pad presses, then checks the screen,
 * the highlight, the option values and the sound cues after each step. Reflection reads the
 * highlight from a private menu field and the list of playing cues from the audio engine. Every
 * test first steps past the splash so that the menu is the current state. Choose walks the
 * highlight down to an entry and presses A, and the later tests use it to open each screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using DorteNia.GameObjects;
using DorteNia.GameObjects.States;
using DorteNia.Utilities;
using Xunit;

namespace DorteNia.Tests
{
    public class TitleMenuTests
    {
        /// <summary>
        /// This is the title entry under the highlight, read from the menu's private field.
        /// </summary>
        static Menu.TitleOptions Highlight(TestGame game)
        {
            return TestGame.Get<Menu.TitleOptions>(game.Menu, "optionsGamecurrentOption");
        }

        /// <summary>Presses the buttons and counts the MenuChange cues that the press started.</summary>
        static int MenuChangeCues(TestGame game, Buttons buttons)
        {
            // The live list is copied because the press changes it. A cue counts only if it was
            // not already playing, so cues still sounding from earlier presses are left out.
            List<Cue> before = new List<Cue>(TestGame.Get<List<Cue>>(game.AEngine, "ActiveCues"));
            game.Press(buttons);
            return TestGame.Get<List<Cue>>(game.AEngine, "ActiveCues").Count(c => c.Name == "MenuChange" && !before.Contains(c));
        }

        /// <summary>From the title, moves down to the entry and chooses it with A.</summary>
        static void Choose(TestGame game, Menu.TitleOptions entry)
        {
            while (Highlight(game) != entry) game.Press(Buttons.DPadDown);
            // Down wraps from Exit back to Purchase, so the loop above reaches any entry from
            // wherever the highlight starts.
            game.Press(Buttons.A);
        }

        [Fact]
        public void TitleHighlightWrapsBothWaysWithTheMoveCueUnlessEffectsAreOffAndStartChooses()
        {
            using (TestGame game = new TestGame())
            {
                game.PastSplash();
                // From the starting highlight, Up wraps round to Exit and starts exactly one
                // MenuChange cue.
                Assert.Equal(1, MenuChangeCues(game, Buttons.DPadUp));
                Assert.Equal(Menu.TitleOptions.Exit, Highlight(game));
                // Setting Options[4] to zero silences the move cue, but Down still wraps from Exit
                // to Purchase.
                game.Options[4] = 0;
                Assert.Equal(0, MenuChangeCues(game, Buttons.DPadDown));
                Assert.Equal(Menu.TitleOptions.Purchase, Highlight(game));
                game.Press(Buttons.DPadUp);
                // Start on Exit opens the same confirmation screen that A opens in the exit test.
                game.Press(Buttons.Start);
                Assert.Equal(Menu.Screens.ExitConfirmation, game.Menu.CurrentScreen);
            }
        }

        [Fact]
        public void OptionsCycleTheValuesPlayReadsAndOnlyEffectsPlaysItsTestCue()
        {
            using (TestGame game = new TestGame())
            {
                game.PastSplash();
                Choose(game, Menu.TitleOptions.Options);
                Assert.Equal(Menu.Screens.Options, game.Menu.CurrentScreen);
                // Right on the first row sets Options[0] to 1 without a MenuChange cue.
                Assert.Equal(0, MenuChangeCues(game, Buttons.DPadRight));
                Assert.Equal(1, game.Options[0]);
                game.Press(Buttons.DPadDown);
                game.Press(Buttons.DPadLeft);
                Assert.Equal(1, game.Options[1]);
                game.Press(Buttons.DPadDown);
                game.Press(Buttons.DPadLeft);
                Assert.Equal(3, game.Options[2]);
                game.Press(Buttons.DPadDown);
                game.Press(Buttons.DPadLeft);
                // Options[3] is now 1, and the engine's music volume variable reads 28.
                Assert.Equal(28f, game.AEngine.GetGlobalVariable("Music Volume"));
                game.Press(Buttons.DPadDown);
                game.Press(Buttons.DPadDown);
                // Two presses of Down and then one of Up leave the highlight on the effects row,
                // Options[4]. Of the changes on this screen, only this row's change starts a cue.
                game.Press(Buttons.DPadUp);
                Assert.Equal(1, MenuChangeCues(game, Buttons.DPadRight));
                // With Options[4] at 3, the effects volume variable reads 45.
                Assert.Equal(45f, game.AEngine.GetGlobalVariable("Effects Volume"));
                Assert.Equal(new[] { 1, 1, 3, 1, 3 }, game.Options);
                game.Press(Buttons.B);
                Assert.Equal(Menu.Screens.Title, game.Menu.CurrentScreen);
            }
        }

        [Fact]
        public void HelpTypesOutThreePagesThatAWrapsAndBLeaves()
        {
            using (TestGame game = new TestGame())
            {
                game.PastSplash();
                Choose(game, Menu.TitleOptions.Help);
                Assert.Equal(Menu.Screens.Help, game.Menu.CurrentScreen);
                game.Press(Buttons.A);
                Assert.Equal(Menu.Screens.Help2, game.Menu.CurrentScreen);
                // Each new page starts its typed-out text at 200. Thirty frames take it to 2600,
                // which is 80 more per frame.
                Assert.Equal(200, TextHelper.TextCounter);
                game.Step(30);
                Assert.Equal(2600, TextHelper.TextCounter);
                game.Press(Buttons.A);
                Assert.Equal(Menu.Screens.Help3, game.Menu.CurrentScreen);
                game.Press(Buttons.A);
                // A on the third page wraps back to the first page.
                Assert.Equal(Menu.Screens.Help, game.Menu.CurrentScreen);
                game.Press(Buttons.B);
                Assert.Equal(Menu.Screens.Title, game.Menu.CurrentScreen);
            }
        }

        [Fact]
        public void CreditsLeaveWithAOrB()
        {
            using (TestGame game = new TestGame())
            {
                game.PastSplash();
                Choose(game, Menu.TitleOptions.Credits);
                Assert.Equal(Menu.Screens.Credits, game.Menu.CurrentScreen);
                // A leaves the credits. The highlight stays on Credits, so the next A reopens
                // them, and B leaves as well.
                game.Press(Buttons.A);
                Assert.Equal(Menu.Screens.Title, game.Menu.CurrentScreen);
                game.Press(Buttons.A);
                game.Press(Buttons.B);
                Assert.Equal(Menu.Screens.Title, game.Menu.CurrentScreen);
            }
        }

        [Fact]
        public void ExitConfirmationReturnsOnAAndOnBShutsEveryStateDownAndQuits()
        {
            using (TestGame game = new TestGame())
            {
                game.PastSplash();
                Choose(game, Menu.TitleOptions.Exit);
                Assert.Equal(Menu.Screens.ExitConfirmation, game.Menu.CurrentScreen);
                // A on the confirmation goes back to the title. A again reopens the confirmation
                // because the highlight is still on Exit, and then B quits.
                game.Press(Buttons.A);
                Assert.Equal(Menu.Screens.Title, game.Menu.CurrentScreen);
                game.Press(Buttons.A);
                game.Press(Buttons.B);
                game.Step(1);
                Assert.Null(game.gameStates.CurrentState);
                // Quitting leaves no current state, disposes the title background sprite and sets
                // the game's private exit flag; reflection reads each of these.
                Assert.True(TestGame.Get<bool>(TestGame.Get<SimpleSprite>(game.Menu, "titlebg"), "disposing"));
                Assert.True((bool)typeof(Game).GetField("_shouldExit", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(game));
            }
        }
    }
}

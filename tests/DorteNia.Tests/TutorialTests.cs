/*
 * Plays a first Single match in tutorial mode through the real game, stepping 100 ms frames. It
 * sets up the field directly so that every tutorial message can be reached. It then checks that
 * the next match starts without the tutorial. Play records each message number the gameplay state
 * raises and dismisses that message with A. Tap keeps each press to two 100 ms frames.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Input;
using DorteNia.GameObjects;
using DorteNia.GameObjects.States;
using Xunit;

namespace DorteNia.Tests
{
    public class TutorialTests
    {
        /// <summary>Steps 100 ms frames with the buttons held; notes each tutorial message shown and presses A past it.</summary>
        static void Play(TestGame game, List<int> shown, int frames, Buttons held = 0)
        {
            // The loop stops early once the match leaves the gameplay state, so a call can ask for
            // more frames than the match lasts.
            for (int i = 0; i < frames && game.gameStates.CurrentState == game.Play; i++)
            {
                game.Hold(held);
                game.Step(1, 100);
                // A value of -1 means no message is shown. Any other value is recorded, repeats
                // included, so the test can check that each message appears only once.
                int message = TestGame.Get<int>(game.Play, "tutorialEvent");
                if (message >= 0)
                {
                    shown.Add(message);
                    Tap(game, Buttons.A);
                }
            }
        }

        /// <summary>A press in 100 ms frames, which keep the game's 100 ms tick (the computer's turn) in step.</summary>
        static void Tap(TestGame game, Buttons buttons)
        {
            game.Hold(buttons);
            game.Step(1, 100);
            game.Hold(0);
            game.Step(1, 100);
        }

        [Fact]
        public void TheFirstSingleMatchTeachesEachMessageInTurnAndTheNextMatchPlaysWithout()
        {
            using (TestGame game = new TestGame())
            {
                game.PastSplash();
                // Down and A choose the second title entry. X on the next screen turns tutorial
                // mode on, and Start begins the match.
                game.Press(Buttons.DPadDown);
                game.Press(Buttons.A);
                game.Press(Buttons.X);
                Assert.True(game.tutorialMode);
                game.Press(Buttons.Start);

                List<int> shown = new List<int>();
                Play(game, shown, 40);
                // This is the bottom row of the first player's field.
                Square[] bottom = game.Play.Fields[0][game.Play.NumRows - 1];
                Element.Elements[] fire = { Element.Elements.Fire, Element.Elements.Fire, Element.Elements.Fire, Element.Elements.Fire };
                // Each round buys Fire twice and drops a Fire piece onto a row of Fire, which clears.
                for (int round = 0; round < 20 && !shown.Contains(6); round++)
                {
                    // A bottom row of Fire plus an all-Fire O piece lets each round's drop clear a
                    // row.
                    foreach (Square square in bottom) { square.IsEmpty = false; square.Element = Element.Elements.Fire; }
                    TestGame.Get<Piece[]>(game.Play, "p")[0].Reset(Piece.Shapes.O, fire);
                    for (int buy = 0; buy < 2; buy++)
                    {
                        // Holding the right trigger for a frame and then adding Y buys Fire, as in
                        // the versus test.
                        game.Hold(Buttons.RightTrigger);
                        game.Step(1, 100);
                        Tap(game, Buttons.RightTrigger | Buttons.Y);
                    }
                    // FeatCounts[0][20] grows when the first player's piece is placed. Down is
                    // held until that happens, for at most 40 frames.
                    int drops = game.FeatCounts[0][20];
                    for (int i = 0; i < 40 && game.FeatCounts[0][20] == drops; i++) Play(game, shown, 1, Buttons.DPadDown);
                    Play(game, shown, 30);
                }

                // All seven messages, 0 to 6, appeared with 6 last and none twice, and after that
                // the tutorial mode and FirstTime flags are off.
                Assert.Equal(new[] { 0, 1, 2, 3, 4, 5, 6 }, shown.Distinct().OrderBy(m => m));
                Assert.Equal(6, shown.Last());
                Assert.Equal(shown.Count, shown.Distinct().Count());
                Assert.False(game.tutorialMode);
                Assert.False(game.FirstTime);

                // The next Single match plays without the tutorial, and X turns it on and off.
                foreach (Square[] row in game.Play.Fields[0]) foreach (Square square in row) { square.IsEmpty = false; square.Element = Element.Elements.Death; }
                // The field, filled with Death, leaves no room for a new piece, so the match ends.
                // The frames after that run the game-over screens before B.
                Play(game, shown, 50);
                game.Step(25, 100);
                game.Press(Buttons.B);
                // Single is found by moving down, with at most eight presses, and then A opens the
                // join screen.
                for (int i = 0; i < 8 && TestGame.Get<Menu.TitleOptions>(game.Menu, "optionsGamecurrentOption") != Menu.TitleOptions.Single; i++)
                    game.Press(Buttons.DPadDown);
                game.Press(Buttons.A);
                game.Step(3);
                Assert.Equal(Menu.Screens.Join, game.Menu.CurrentScreen);
                Assert.False(game.tutorialMode);
                // Each press of X toggles tutorial mode.
                game.Press(Buttons.X);
                Assert.True(game.tutorialMode);
                game.Press(Buttons.X);
                Assert.False(game.tutorialMode);
                game.Press(Buttons.Start);
                game.Step(2);
                // The new match waits at Ready with no tutorial message.
                Assert.Equal(Stage.Ready, game.Play.stage);
                Assert.Equal(-1, TestGame.Get<int>(game.Play, "tutorialEvent"));
            }
        }
    }
}

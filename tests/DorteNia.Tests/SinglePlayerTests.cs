using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using DorteNia.GameObjects;
using DorteNia.GameObjects.States;
using DorteNia.Utilities;
using Xunit;

namespace DorteNia.Tests
{
    public class SinglePlayerTests
    {
        /// <summary>Steps 100 ms frames of play with the buttons held, pressing A past any tutorial message.</summary>
        static void Play(TestGame game, int frames, Buttons held = 0)
        {
            for (int i = 0; i < frames && game.gameStates.CurrentState == game.Play; i++)
            {
                game.Hold(held);
                game.Step(1, 100);
                if (TestGame.Get<int>(game.Play, "tutorialEvent") >= 0) game.Press(Buttons.A);
            }
        }

        static void FillField(TestGame game, Element.Elements element, int fromRow)
        {
            for (int r = fromRow; r < game.Play.NumRows; r++)
                for (int c = 0; c < game.Play.NumCols; c++)
                {
                    game.Play.Fields[0][r][c].IsEmpty = false;
                    game.Play.Fields[0][r][c].Element = element;
                }
        }

        [Fact]
        public void AGuestPlaysASingleMatchToAClearAndAGameOverThenRematchesAndLeaves()
        {
            using (TestGame game = new TestGame())
            {
                game.PastSplash();
                game.Press(Buttons.DPadDown);
                game.Press(Buttons.A);
                game.Step(3);
                Assert.Equal(Menu.Screens.Join, game.Menu.CurrentScreen);
                Assert.Equal("Guest ", XBCInput.Player1Name);
                // Another pad's A does not take a second seat in Single.
                game.Press(Buttons.A, PlayerIndex.Two);
                game.Step(3);
                Assert.Single(XBCInput.PlayersList());
                game.Press(Buttons.Y);
                Assert.Equal(1, game.singlePlayerMode);

                game.Press(Buttons.Start);
                Assert.Equal(Stage.Ready, game.Play.stage);
                game.Press(Buttons.A);
                Play(game, 40);
                Assert.Equal(Stage.Running, game.Play.stage);

                // A Fire piece dropped onto a row of Fire clears it, and scores and pays gold.
                FillField(game, Element.Elements.Fire, game.Play.NumRows - 1);
                Element.Elements[] fire = { Element.Elements.Fire, Element.Elements.Fire, Element.Elements.Fire, Element.Elements.Fire };
                TestGame.Get<Piece[]>(game.Play, "p")[0].Reset(Piece.Shapes.O, fire);
                for (int i = 0; i < 100 && game.Play.data.Clears == 0; i++) Play(game, 1, Buttons.DPadDown);
                Assert.True(game.Play.data.Clears > 0 && game.Play.data.Score[0] > 0);
                Play(game, 30);
                Assert.True(game.Play.Fields[0][game.Play.NumRows - 1][9].IsEmpty);

                // RT held and Y buy Fire into the queue.
                int gold = game.Play.data.Gold[0];
                game.Hold(Buttons.RightTrigger);
                game.Step(1, 100);
                game.Press(Buttons.RightTrigger | Buttons.Y);
                Assert.Equal(gold - 5, game.Play.data.Gold[0]);
                Assert.Equal(fire, game.Play.PieceQueue[0][0].ElementEnums);

                // A new piece that cannot enter ends the match; A rematches, clean.
                FillField(game, Element.Elements.Death, 0);
                Play(game, 50);
                Assert.Equal(Menu.Screens.GameOver, game.Menu.CurrentScreen);
                game.Step(25, 100);
                game.Press(Buttons.A);
                game.Step(2);
                game.Press(Buttons.A);
                Play(game, 40);
                Assert.Equal(Stage.Running, game.Play.stage);
                Assert.Equal(0, game.Play.data.Clears);
                Assert.True(game.Play.Fields[0][game.Play.NumRows - 1][0].IsEmpty);

                // B at the next game over goes back to the title, with the seat cleared.
                FillField(game, Element.Elements.Death, 0);
                Play(game, 50);
                game.Step(25, 100);
                game.Press(Buttons.B);
                Assert.Equal(Menu.Screens.Title, game.Menu.CurrentScreen);
                Assert.Empty(XBCInput.PlayersList());
            }
        }

        [Fact]
        public void VersusComputerTurnsAtTheTopStayOnTheFieldAndDeathsKeepComingAtHighLevels()
        {
            using (TestGame game = new TestGame())
            {
                // A player who has played before, so no tutorial message stops the play.
                game.PastSplash();
                game.FirstTime = false;
                game.Press(Buttons.DPadDown);
                game.Press(Buttons.A);
                game.Press(Buttons.Start);
                game.Press(Buttons.A);
                Play(game, 100);
                Assert.False(game.tutorialMode);
                Assert.Equal(Stage.Running, game.Play.stage);
                Assert.Equal(0, game.singlePlayerMode);

                // A flat I on the top row has no room to turn left in place: it moves down and turns.
                Piece piece = TestGame.Get<Piece[]>(game.Play, "p")[0];
                Element.Elements[] fire = { Element.Elements.Fire, Element.Elements.Fire, Element.Elements.Fire, Element.Elements.Fire };
                piece.Reset(Piece.Shapes.I, fire);
                game.Hold(Buttons.LeftShoulder);
                game.Step(1, 50);
                game.Hold(0);
                game.Step(1, 50);
                Assert.Equal(new[] { 0, 0, 0 }, piece.cLocs.Skip(1));
                Assert.All(piece.rLocs.Skip(1), r => Assert.True(piece.rLocs[0] + r >= 0));

                // Past its start delay, at level 30 the computer's odds reach one in one, and with the next
                // slot free a Death comes (the computer plays in the first 16 ms of each 100 ms of play).
                game.Play.PieceQueue[0][0].Reset(Piece.Shapes.O, fire);
                game.Play.PieceQueue[0][1].Reset(Piece.Shapes.O, fire);
                game.Play.PieceQueue[0][1].IsInQueueAndActive = false;
                game.Play.data.Level = 30;
                game.Step(1, 100);
                Assert.Contains(game.Play.PieceQueue[0].Take(2), q => q.ElementEnums[0] == Element.Elements.Death);
            }
        }
    }
}

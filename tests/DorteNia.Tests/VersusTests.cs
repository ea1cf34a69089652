using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using DorteNia.GameObjects;
using DorteNia.GameObjects.States;
using DorteNia.Utilities;
using Xunit;

namespace DorteNia.Tests
{
    public class VersusTests
    {
        [Fact]
        public void TwoPadsPlayVersusToAWinner()
        {
            using (TestGame game = new TestGame())
            {
                game.PastSplash();

                // Pad One chooses Versus and is seated; pad Two takes the other seat and moves the
                // handicap one marker right, in player 2's favour.
                game.Press(Buttons.DPadDown);
                game.Press(Buttons.DPadDown);
                game.Press(Buttons.A);
                game.Step(3);
                game.Press(Buttons.A, PlayerIndex.Two);
                game.Step(3);
                Assert.Equal("Guest ", XBCInput.Player1Name);
                Assert.Equal("Guest ", XBCInput.Player2Name);
                game.Press(Buttons.DPadRight, PlayerIndex.Two);
                Assert.Equal(1, game.Handicap);

                // Tutorial mode and a tutorial message left on, as a single-player match quit from
                // the pause menu leaves them.
                game.tutorialMode = true;
                TestGame.Set(game.Play, "tutorialEvent", 0);
                game.Press(Buttons.Start);
                game.Step(2);
                game.Press(Buttons.A, PlayerIndex.Two);
                game.Step(12, 500);
                Gameplay play = game.Play;
                Assert.Equal(Stage.Running, play.stage);
                Assert.Equal(-1, TestGame.Get<int>(play, "tutorialEvent"));

                // Player 1 buys two Deaths with RT + LT: each goes to player 2's queue and locks player
                // 2's store, and the second costs twice the first. Three Fires (RT + Y) after them make
                // five buys (seven for the side the handicap favours): greed doubles player 1's prices
                // and opens no tutorial message.
                GameData data = play.data;
                data.Gold[0] = 100;
                Buttons[] buys = { Buttons.LeftTrigger, Buttons.LeftTrigger, Buttons.Y, Buttons.Y, Buttons.Y };
                int[] paid = new int[buys.Length];
                for (int i = 0; i < buys.Length; i++)
                {
                    int gold = data.Gold[0];
                    game.Hold(Buttons.RightTrigger);
                    game.Step(1);
                    game.Press(Buttons.RightTrigger | buys[i]);
                    paid[i] = gold - data.Gold[0];
                }
                Assert.Equal(new int[] { 10, 20, 5, 5, 5 }, paid);
                Assert.Equal(Element.Elements.Death, play.PieceQueue[1][1].ElementEnums[0]);
                Assert.True(TestGame.Get<bool[]>(play, "elementLock")[1]);
                Assert.Equal(10, TestGame.Get<int[][]>(play, "ElementalPieceCost")[0][1]);
                game.Step(3, 500);
                Assert.Equal(-1, TestGame.Get<int>(play, "tutorialEvent"));

                // Player 2 drops each piece straight down until a new one cannot enter: player 1 wins.
                for (int i = 0; i < 300 && play.stage == Stage.Running; i++)
                {
                    int placed = game.FeatCounts[1][20];
                    game.Hold(Buttons.DPadDown, PlayerIndex.Two);
                    game.Step(1, 100);
                    if (game.FeatCounts[1][20] != placed)
                    {
                        game.Hold(0, PlayerIndex.Two);
                        game.Step(1, 100);
                    }
                }
                game.Hold(0, PlayerIndex.Two);
                Assert.Equal(Stage.Fireworks, play.stage);
                Assert.Equal(1, game.FeatCounts[0][29]);
                game.Step(7, 500);
                Assert.Equal(Menu.Screens.GameOver, game.Menu.CurrentScreen);

                // The game-over pages: LB shows the feats; A starts a rematch.
                game.Step(3, 1000);
                game.Press(Buttons.LeftShoulder);
                Assert.Equal(Menu.Screens.GameOver3, game.Menu.CurrentScreen);
                game.Step(2);
                game.Press(Buttons.A);
                Assert.Same(play, game.gameStates.CurrentState);
                Assert.Equal(Stage.Ready, play.stage);
            }
        }
    }
}

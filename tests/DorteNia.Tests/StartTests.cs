using DorteNia.GameObjects.States;
using Xunit;

namespace DorteNia.Tests
{
    public class StartTests
    {
        [Fact]
        public void SplashGivesWayToTheTitleMenu()
        {
            using (TestGame game = new TestGame())
            {
                // In the first red flash (1.2 s to 1.34 s) the burst moves on from frame to frame.
                game.Step(76);
                Assert.True(TestGame.Get<double>(game.gameStates.CurrentState, "aniElapsedTime") > 0);
                game.Step(60 * 8 - 76);
                Assert.IsType<Splash>(game.gameStates.CurrentState);
                game.Step(80);
                Assert.Same(game.Menu, game.gameStates.CurrentState);
                Assert.Equal(Menu.Screens.Title, game.Menu.CurrentScreen);
            }
        }
    }
}

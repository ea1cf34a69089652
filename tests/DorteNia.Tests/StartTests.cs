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
                game.Step(60 * 8);
                Assert.IsType<Splash>(game.gameStates.CurrentState);
                game.Step(80);
                Assert.Same(game.Menu, game.gameStates.CurrentState);
                Assert.Equal(Menu.Screens.Title, game.Menu.CurrentScreen);
            }
        }
    }
}

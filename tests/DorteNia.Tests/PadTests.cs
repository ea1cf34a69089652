/*
 * Checks that, after the splash, one DPadDown on pad one moves the title highlight from Purchase
 * to Single.
 */
using Microsoft.Xna.Framework.Input;
using DorteNia.GameObjects.States;
using Xunit;

namespace DorteNia.Tests
{
    public class PadTests
    {
        [Fact]
        public void APressOnPadOneMovesTheTitleHighlight()
        {
            using (TestGame game = new TestGame())
            {
                game.PastSplash();
                Assert.Equal(Menu.TitleOptions.Purchase, TestGame.Get<Menu.TitleOptions>(game.Menu, "optionsGamecurrentOption"));
                game.Press(Buttons.DPadDown);
                Assert.Equal(Menu.TitleOptions.Single, TestGame.Get<Menu.TitleOptions>(game.Menu, "optionsGamecurrentOption"));
            }
        }
    }
}

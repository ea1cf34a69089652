using Microsoft.Xna.Framework.Input;
using Xunit;

namespace DorteNia.Tests
{
    public class MusicTests
    {
        /// <summary>
        /// Starts play from Ready through the countdown, then holds RT and presses A (buy Acid) a
        /// number of times, checking the music after each frame.
        /// </summary>
        static void BuyAcid(TestGame game, int times, System.Action check)
        {
            game.Press(Buttons.A);
            for (int i = 0; i < 20 && TestGame.Get<int>(game.Play, "gamePausedInfo") != 6; i++)
                game.Step(1, 500);
            game.Play.data.Gold[0] = 100000;
            for (int i = 0; i < times; i++)
            {
                game.Hold(Buttons.RightTrigger | Buttons.A, rightTrigger: 1f);
                game.Step(1);
                check();
                game.Hold(Buttons.RightTrigger, rightTrigger: 1f);
                game.Step(1);
                check();
            }
            game.Hold(0);
        }

        [Fact]
        public void SplashTitleAndMatchPlayTheirMusic()
        {
            using (TestGame game = new TestGame())
            {
                // The splash track, and the music fading in one step a frame to Medium's level.
                Assert.Equal("morsegarbledairwaves_plusnoise", game.PlayingMusic[0].Name);
                float volume = game.AEngine.GetGlobalVariable("Music Volume");
                game.Step(1);
                Assert.Equal(volume + 1, game.AEngine.GetGlobalVariable("Music Volume"));
                game.Step(40);
                Assert.Equal(38f, game.AEngine.GetGlobalVariable("Music Volume"));

                // The menu track on the title.
                game.PastSplash();
                Assert.Equal("LAY0R3D_NEW", game.PlayingMusic[0].Name);
                Assert.True(game.PlayingMusic[0].IsPlaying);

                // Single player as a guest, tutorial off: in the match a gameplay layer comes into
                // slot 0 by chance, and the menu track does not come back.
                game.Press(Buttons.DPadDown);
                game.Press(Buttons.A);
                game.Press(Buttons.X);
                game.Press(Buttons.Start);
                Assert.Same(game.Play, game.gameStates.CurrentState);
                for (int i = 0; i < 600 && !(game.PlayingMusic[0].Name.StartsWith("BaseLine") && game.PlayingMusic[0].IsPlaying); i++)
                {
                    game.Step(1);
                    Assert.False(game.PlayingMusic[0].Name == "LAY0R3D_NEW" && game.PlayingMusic[0].IsPlaying);
                }
                Assert.StartsWith("BaseLine", game.PlayingMusic[0].Name);
                Assert.True(game.PlayingMusic[0].IsPlaying);

                // Buying Acid adds the wet layer now and then.
                BuyAcid(game, 20, () => { });
                Assert.Equal("wet", game.PlayingMusic[4]?.Name);

                // The pause menu keeps the gameplay layers.
                game.Press(Buttons.Start);
                Assert.Equal(GameObjects.States.Menu.Screens.Pause, game.Menu.CurrentScreen);
                game.Step(60);
                Assert.StartsWith("BaseLine", game.PlayingMusic[0].Name);
            }
        }

        [Fact]
        public void MusicOffLeavesNoMusicPlaying()
        {
            using (TestGame game = new TestGame())
            {
                game.PastSplash();
                System.Action noMusic = () => Assert.DoesNotContain(game.PlayingMusic, cue => cue != null && cue.IsPlaying);

                // Options, then Music (the fourth setting) from Medium down to Off.
                for (int i = 0; i < 4; i++) game.Press(Buttons.DPadDown);
                game.Press(Buttons.A);
                for (int i = 0; i < 3; i++) game.Press(Buttons.DPadDown);
                game.Press(Buttons.DPadLeft);
                game.Press(Buttons.DPadLeft);
                Assert.Equal(0, game.Options[3]);
                noMusic();
                game.Press(Buttons.B);
                game.Step(30);
                noMusic();

                // A single-player match with Acid bought again and again: still no music.
                for (int i = 0; i < 3; i++) game.Press(Buttons.DPadUp);
                game.Press(Buttons.A);
                game.Press(Buttons.X);
                game.Press(Buttons.Start);
                Assert.Same(game.Play, game.gameStates.CurrentState);
                noMusic();
                BuyAcid(game, 20, noMusic);
                Assert.True(game.FeatCounts[0][23] >= 20);
            }
        }
    }
}

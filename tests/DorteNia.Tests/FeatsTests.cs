/*
 * Drives the game with simulated pad presses and checks two things: a paid match's score and feat
 * counts are written to the signed-in player's save file at game over, and the Feats screen reads
 * that file back. It also checks that an unpaid game's Feats screen neither binds a device nor
 * reads the file. SaveFile gives the path the tests read and write directly, beside the game. Paid
 * mode and signed-in gamers are set through static calls, so each test undoes them in finally.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using DorteNia.GameObjects.States;
using DorteNia.Utilities;
using Xunit;

namespace DorteNia.Tests
{
    public class FeatsTests
    {
        /// <summary>
        /// Builds the file path inside the "DorteNia" container of a device opened for the given
        /// pad. The tests use it to plant a bad or hand-written save, and to deserialize the file
        /// the game wrote.
        /// </summary>
        static string SaveFile(PlayerIndex player)
        {
            return Path.Combine(new StorageDevice(player).OpenContainer("DorteNia").Path, "SavedPlayers.sav");
        }

        [Fact]
        public void PaidMatchIsSavedAtGameOverAndTheFeatsScreenReadsItBack()
        {
            using (TestGame game = new TestGame())
            {
                // Paid mode is set before any menu runs so the paid paths are taken; finally
                // clears it so it cannot leak into other tests.
                Guide.SimulatePaid(true);
                try
                {
                    game.PastSplash();

                    // Feats with nobody signed in, so no device is bound: LB must not search for ever.
                    game.Press(Buttons.DPadDown);
                    game.Press(Buttons.DPadDown);
                    game.Press(Buttons.A);
                    // In paid mode two downs reach Feats, while the unpaid test below needs three
                    // from the same start. LB leaving to the title shows the screen returned
                    // instead of waiting on a device.
                    game.Press(Buttons.LeftShoulder);
                    Assert.Equal(Menu.Screens.Title, game.Menu.CurrentScreen);

                    // Single player: the seated gamer's device is chosen and the stats are read on Join.
                    SignedInGamer.SignIn(PlayerIndex.One, "Tester", new Texture2D(game.GraphicsDevice, 64, 64));
                    game.Press(Buttons.DPadUp);
                    game.Press(Buttons.DPadUp);
                    game.Press(Buttons.A);
                    // Three frames give the Join screen time to bind the device and load the stats
                    // before the asserts.
                    game.Step(3);
                    Assert.Equal(Menu.Screens.Join, game.Menu.CurrentScreen);
                    Assert.True(game.Storage.IsPlayerDeviceReady("Tester"));
                    // Get reads the named member of the object; player1StatsLoaded shows the Join
                    // screen read this gamer's stats.
                    Assert.True(TestGame.Get<bool>(game.Menu, "player1StatsLoaded"));

                    // Tutorial off, start, and let the pieces drop until the field is full. A save
                    // file that cannot be read is written anew.
                    File.WriteAllText(SaveFile(PlayerIndex.One), "not a save");
                    game.Press(Buttons.X);
                    game.Press(Buttons.Start);
                    game.Press(Buttons.A);
                    // Down is held so pieces drop fast. The loop is capped at 1000 frames of 400
                    // ms in case play never ends.
                    game.Hold(Buttons.DPadDown);
                    for (int i = 0; i < 1000 && game.gameStates.CurrentState == game.Play; i++)
                        game.Step(1, 400);
                    game.Hold(0);
                    // One more frame after release lets the game-over screen come up.
                    game.Step(1);
                    Assert.Equal(Menu.Screens.GameOver, game.Menu.CurrentScreen);

                    NewStorageManager.SavePlayerData saved;
                    using (FileStream file = File.OpenRead(SaveFile(PlayerIndex.One)))
                        saved = (NewStorageManager.SavePlayerData)new XmlSerializer(typeof(NewStorageManager.SavePlayerData)).Deserialize(file);
                    // The best score is expected at index Handicap + 2 of HighestAIVM. For
                    // example, a handicap of 0 checks index 2.
                    int slot = game.Handicap + 2;
                    Assert.Equal("Tester", saved.PlayerName);
                    // The score must be above zero, or the next equality could pass with both
                    // sides at zero.
                    Assert.True(game.Play.data.Score[0] > 0);
                    Assert.Equal(game.Play.data.Score[0], saved.HighestAIVM[slot]);
                    Assert.Equal(game.FeatCounts[0][20], saved.Feats[20]);
                    // A non-zero count shows the match really recorded feat 20, so the equality
                    // above is not between zeros.
                    Assert.True(saved.Feats[20] > 0);

                    // Back to the title, then Feats: the saved file is read back.
                    game.Step(3, 1000);
                    game.Press(Buttons.B);
                    Assert.Equal(Menu.Screens.Title, game.Menu.CurrentScreen);
                    game.Press(Buttons.DPadDown);
                    game.Press(Buttons.DPadDown);
                    game.Press(Buttons.A);
                    game.Step(1);
                    Assert.Equal(Menu.Screens.Feats, game.Menu.CurrentScreen);
                    Assert.True(TestGame.Get<bool>(game.Menu, "featsLoaded"));
                    // The screen's counts match the file, so Feats read what was saved.
                    Assert.Equal(saved.Feats, TestGame.Get<int[]>(game.Menu, "featCounts"));

                    // Right switches to the Versus Computer table, Down picks the next feat.
                    game.Press(Buttons.DPadRight);
                    game.Step(1);
                    Assert.Equal(1, TestGame.Get<int>(game.Menu, "vsSingleModeOpt"));
                    // vsSingleModeOpt 1 is the Versus Computer table, whose bests must be the
                    // saved HighestAIVM.
                    Assert.Equal(saved.HighestAIVM, TestGame.Get<int[]>(game.Menu, "highest"));
                    game.Press(Buttons.DPadDown);
                    Assert.Equal(1, TestGame.Get<int>(game.Menu, "featOpt"));

                    // Y unbinds the device; it is chosen again and the feats read again.
                    StorageDevice device = TestGame.Get<Dictionary<string, StorageDevice>>(game.Storage, "device")["Tester"];
                    game.Press(Buttons.Y);
                    game.Step(1);
                    Assert.NotSame(device, TestGame.Get<Dictionary<string, StorageDevice>>(game.Storage, "device")["Tester"]);
                    Assert.True(TestGame.Get<bool>(game.Menu, "featsLoaded"));
                }
                finally
                {
                    Guide.SimulatePaid(false);
                    SignedInGamer.SignOutAll();
                }
            }
        }

        [Fact]
        public void UnpaidFeatsScreenReadsNoStorage()
        {
            using (TestGame game = new TestGame())
            {
                SignedInGamer.SignIn(PlayerIndex.One, "Tester", new Texture2D(game.GraphicsDevice, 64, 64));
                try
                {
                    // The save holds non-zero values, so any read of it would show on the screen;
                    // the asserts expect everything to stay zero.
                    NewStorageManager.SavePlayerData data = new NewStorageManager.SavePlayerData
                    {
                        PlayerName = "Tester", Feats = new int[40], HighestVM = new int[20], HighestAIVM = new int[20], HighestDD = new int[20], HighestGR = new int[20]
                    };
                    data.Feats[20] = 5;
                    data.HighestVM[2] = 100;
                    using (FileStream file = File.Create(SaveFile(PlayerIndex.One)))
                        new XmlSerializer(typeof(NewStorageManager.SavePlayerData)).Serialize(file, data);

                    game.PastSplash();
                    game.Press(Buttons.DPadDown);
                    game.Press(Buttons.DPadDown);
                    game.Press(Buttons.DPadDown);
                    game.Press(Buttons.A);
                    game.Step(3);
                    Assert.Equal(Menu.Screens.Feats, game.Menu.CurrentScreen);
                    // Unpaid, no device exists for the gamer at all, not merely an unread one.
                    Assert.False(game.Storage.DoesPlayerDeviceExist("Tester"));
                    Assert.False(TestGame.Get<bool>(game.Menu, "featsLoaded"));
                    // All-zero arrays of the same lengths show the planted 5 and 100 were never
                    // loaded.
                    Assert.Equal(new int[40], TestGame.Get<int[]>(game.Menu, "featCounts"));
                    Assert.Equal(new int[20], TestGame.Get<int[]>(game.Menu, "highest"));
                }
                finally
                {
                    SignedInGamer.SignOutAll();
                }
            }
        }
    }
}

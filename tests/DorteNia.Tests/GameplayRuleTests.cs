using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using DorteNia.GameObjects;
using DorteNia.GameObjects.States;
using Xunit;

namespace DorteNia.Tests
{
    /// <summary>
    /// The clear rule and the elements' effect areas, on a field set up through the game's own Squares
    /// and checked by Gameplay's own cascade check (CheckForNewArea), in a Single match at Ready.
    /// </summary>
    public class GameplayRuleTests : IClassFixture<GameplayRuleTests.SingleMatch>
    {
        public class SingleMatch : IDisposable
        {
            public readonly TestGame Game;

            public SingleMatch()
            {
                Game = new TestGame();
                Game.PastSplash();
                Game.Press(Buttons.DPadDown);
                Game.Press(Buttons.A);
                Game.Press(Buttons.Start);
                Game.Step(2);
                Assert.Equal(Stage.Ready, Game.Play.stage);
            }

            public void Dispose() { Game.Dispose(); }
        }

        const Element.Elements F = Element.Elements.Fire, W = Element.Elements.Water, A = Element.Elements.Acid,
            Q = Element.Elements.Quake, B = Element.Elements.Bomb, D = Element.Elements.Death, N = Element.Elements.None;

        readonly Gameplay play;

        public GameplayRuleTests(SingleMatch match) { play = match.Game.Play; }

        /// <summary>
        /// Lays the rows (bottom row last, '.' empty, F W A Q B D N an orb) at the foot of an empty field and
        /// runs the cascade check over every column. Returns its score size.
        /// </summary>
        int Check(params string[] rows)
        {
            Dictionary<char, Element.Elements> orbs = new Dictionary<char, Element.Elements> { { 'F', F }, { 'W', W }, { 'A', A }, { 'Q', Q }, { 'B', B }, { 'D', D }, { 'N', N } };
            for (int r = 0; r < play.NumRows; r++)
                for (int c = 0; c < play.NumCols; c++)
                {
                    int row = r - (play.NumRows - rows.Length);
                    char orb = row >= 0 ? rows[row][c] : '.';
                    play.Fields[0][r][c].IsEmpty = orb == '.';
                    if (orb != '.') play.Fields[0][r][c].Element = orbs[orb];
                }
            TestGame.Get<ElementalAnimations>(play, "eAnimations").CollectResources(0);
            play.ElementsClearListGroup[0].Clear();
            TestGame.Get<int[]>(play, "chaining")[0] = 0;
            return (int)typeof(Gameplay).GetMethod("CheckForNewArea", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(play, new object[] { 0, Enumerable.Range(0, play.NumCols).ToList() });
        }

        static Point[] Cells(params int[] rowCol)
        {
            return Enumerable.Range(0, rowCol.Length / 2).Select(i => new Point(rowCol[2 * i], rowCol[2 * i + 1])).ToArray();
        }

        [Fact]
        public void NineOrMoreLinkedOrbsOfOneElementClearOnceAndDeathAndNoneNever()
        {
            Assert.Equal(0, Check("FFFFFFFF.."));
            Assert.Equal(0, Check("FFFFWFFFF."));
            Assert.Equal(0, Check("DDDDDDDDDD"));
            Assert.Equal(0, Check("NNNNNNNNNN"));

            // Two groups, each scored once: their sizes plus 5 per chain step.
            Assert.Equal(9 + 9 + 5 * 2, Check(".FFFFFFFFF", "WW........", "WW........", "WWWWW....."));
            Assert.Equal(2, play.ElementsClearListGroup[0].Count);
            Assert.Equal(9, play.AreaLocs(0, 1).Count);

            Assert.Equal(10 + 5, Check("....A.....", "AAAAAAAAA."));
        }

        [Fact]
        public void EachElementCatchesItsOwnEffectArea()
        {
            // Fire: the orb directly above each orb of the group.
            Check("W...W.....",
                  "FFFFFFFFF.");
            Assert.Equal(Cells(16, 0, 16, 4), play.NearbyLocs(0, 0).OrderBy(p => p.Y));

            // Water: every empty cell below the group.
            Check("WWWWWWWWW.",
                  "A.........",
                  "AA........");
            Assert.Equal(1 + 7 * 2, play.NearbyLocs(0, 0).Count);
            Assert.All(play.NearbyLocs(0, 0), p => Assert.True(play.Fields[0][p.X][p.Y].IsEmpty && p.X > 15));

            // Acid: the first orb below each group orb, or row 19 when the column has none.
            Check("AAAAAAAAA.",
                  "..........",
                  "..W.......",
                  ".....F....");
            Assert.Contains(new Point(16, 2), play.NearbyLocs(0, 0));
            Assert.Contains(new Point(17, 5), play.NearbyLocs(0, 0));
            Assert.Equal(7, play.NearbyLocs(0, 0).Count(p => p.X == 19));

            // Bomb: the eight neighbours of each bomb, and a bomb caught that way blasts its own.
            Check("W.........",
                  "..........",
                  "........FF",
                  "AWAWAWAWAB",
                  "BBBBBBBBBW");
            Point[] blast = Cells(16, 0, 16, 1, 16, 2, 16, 3, 16, 4, 16, 5, 16, 6, 16, 7, 16, 8, 16, 9, 17, 9, 15, 8, 15, 9);
            Assert.Equal(blast.OrderBy(p => p.X * 10 + p.Y), play.NearbyLocs(0, 0).OrderBy(p => p.X * 10 + p.Y));

            // Quake: the bottom orb of every other column.
            Check("Q.........",
                  "Q.........",
                  "Q....W....",
                  "Q.........",
                  "Q.........",
                  "Q.........",
                  "Q..F......",
                  "Q..W......",
                  "Q..A......");
            Assert.Equal(Cells(17, 3, 11, 5), play.NearbyLocs(0, 0).OrderBy(p => p.Y));
        }
    }
}

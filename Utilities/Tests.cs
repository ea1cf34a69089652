/*
 * Debug helpers that act directly on a Game1 and a Gameplay instance. One helper raises a player's
 * feat counts. The other builds a fixed grid of bombs and water in field 0, runs it through the
 * water area handler, and prints it. It then loads the clear list with the same squares plus the
 * handler's output, calls RemoveSquares, and prints the grid again. Results go to the trace output
 * rather than through return values, so the output must be checked by hand.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;
using DorteNia.GameObjects;
using DorteNia.GameObjects.States;
using DorteNia.Utilities;
using System.Diagnostics;

namespace DorteNia.Utilities
{
    class Tests
    {
        private Game1 game;
        /// <summary>
        /// Gameplay instance whose Fields, AreaHandlerWater, ElementsClearListGroup and
        /// RemoveSquares the water test drives directly.
        /// </summary>
        private DorteNia.GameObjects.States.Gameplay GameController;

        public Tests(Game1 g, DorteNia.GameObjects.States.Gameplay gp)
        {
            game = g;
            GameController = gp;
        }

        /// <summary>
        /// bloats player stats
        /// </summary>
        /// <param name="player">player number</param>
        /// <returns>success</returns>
        internal bool BloatStats990(int player)
        {
            // Sets feats 0 through 39 of the given player to 990. FeatCounts[player] needs at
            // least 40 entries, and the method returns true whenever it does not throw.
            for (int feat = 0; feat < 40; feat++)
            {
                game.FeatCounts[player][feat] = 990;
            }
            
            return true;
        }

        /// <summary>
        /// tests RemoveSquares water method
        /// </summary>
        /// <returns>datatrace in debug</returns>
        internal bool TestWaterRemoveSquares()
        {
            // Here x indexes rows and y indexes columns. In the Points below, X is the row and Y
            // is the column.
            int x, y;
            
            // set same state for each run
            for (x = 0; x < GameController.NumRows; x++)
                for (y = 0; y < GameController.NumCols; y++)
                {
                    // The reset covers NumRows by NumCols. The test data below uses rows 9 to 17
                    // and columns 0 to 4, so the field must be at least 18 by 5.
                    GameController.Fields[0][x][y].IsEmpty = true;
                    GameController.Fields[0][x][y].Element = Element.Elements.None;
                }

            // set test data
            GameController.Fields[0][9][0].IsEmpty = false;
            GameController.Fields[0][10][0].IsEmpty = false;
            GameController.Fields[0][11][0].IsEmpty = false;
            GameController.Fields[0][12][0].IsEmpty = false;
            GameController.Fields[0][14][0].IsEmpty = false;
            GameController.Fields[0][15][0].IsEmpty = false;
            GameController.Fields[0][17][0].IsEmpty = false;
            // As set here, row 9 reads "xxx~~" across columns 0 to 4 and row 10 reads "~~~x~", so
            // water lies next to bombs in several directions.
            GameController.Fields[0][9][0].Element = Element.Elements.Bomb;
            GameController.Fields[0][10][0].Element = Element.Elements.Water;
            GameController.Fields[0][11][0].Element = Element.Elements.Water;
            GameController.Fields[0][12][0].Element = Element.Elements.Water;
            GameController.Fields[0][14][0].Element = Element.Elements.Water;
            GameController.Fields[0][15][0].Element = Element.Elements.Water;
            GameController.Fields[0][17][0].Element = Element.Elements.Water;

            GameController.Fields[0][9][1].IsEmpty = false;
            GameController.Fields[0][10][1].IsEmpty = false;
            GameController.Fields[0][11][1].IsEmpty = false;
            GameController.Fields[0][12][1].IsEmpty = false;
            GameController.Fields[0][14][1].IsEmpty = false;
            GameController.Fields[0][16][1].IsEmpty = false;
            GameController.Fields[0][9][1].Element = Element.Elements.Bomb;
            GameController.Fields[0][10][1].Element = Element.Elements.Water;
            GameController.Fields[0][11][1].Element = Element.Elements.Water;
            GameController.Fields[0][12][1].Element = Element.Elements.Water;
            GameController.Fields[0][14][1].Element = Element.Elements.Water;
            GameController.Fields[0][16][1].Element = Element.Elements.Water;

            GameController.Fields[0][9][2].IsEmpty = false;
            GameController.Fields[0][10][2].IsEmpty = false;
            GameController.Fields[0][11][2].IsEmpty = false;
            GameController.Fields[0][13][2].IsEmpty = false;
            GameController.Fields[0][14][2].IsEmpty = false;
            GameController.Fields[0][16][2].IsEmpty = false;
            GameController.Fields[0][9][2].Element = Element.Elements.Bomb;
            GameController.Fields[0][10][2].Element = Element.Elements.Water;
            GameController.Fields[0][11][2].Element = Element.Elements.Water;
            GameController.Fields[0][13][2].Element = Element.Elements.Water;
            GameController.Fields[0][14][2].Element = Element.Elements.Water;
            GameController.Fields[0][16][2].Element = Element.Elements.Water;

            GameController.Fields[0][9][3].IsEmpty = false;
            GameController.Fields[0][10][3].IsEmpty = false;
            GameController.Fields[0][11][3].IsEmpty = false;
            GameController.Fields[0][13][3].IsEmpty = false;
            GameController.Fields[0][14][3].IsEmpty = false;
            GameController.Fields[0][16][3].IsEmpty = false;
            GameController.Fields[0][9][3].Element = Element.Elements.Water;
            GameController.Fields[0][10][3].Element = Element.Elements.Bomb;
            GameController.Fields[0][11][3].Element = Element.Elements.Water;
            GameController.Fields[0][12][3].Element = Element.Elements.Water;
            GameController.Fields[0][15][3].Element = Element.Elements.Water;
            GameController.Fields[0][16][3].Element = Element.Elements.Water;

            GameController.Fields[0][9][4].IsEmpty = false;
            GameController.Fields[0][10][4].IsEmpty = false;
            GameController.Fields[0][11][4].IsEmpty = false;
            GameController.Fields[0][12][4].IsEmpty = false;
            GameController.Fields[0][15][4].IsEmpty = false;
            GameController.Fields[0][17][4].IsEmpty = false;
            GameController.Fields[0][9][4].Element = Element.Elements.Water;
            GameController.Fields[0][10][4].Element = Element.Elements.Water;
            GameController.Fields[0][11][4].Element = Element.Elements.Bomb;
            GameController.Fields[0][12][4].Element = Element.Elements.Water;
            GameController.Fields[0][15][4].Element = Element.Elements.Bomb;
            GameController.Fields[0][17][4].Element = Element.Elements.Water;

            // squares lists twelve water cells next to bombs that are handed to the handler. t
            // starts empty and receives any points AreaHandlerWater adds through its ref
            // parameter.
            List<Point> squares = new List<Point>();
            List<Point> t = new List<Point>();

            squares.Add(new Point(10,0));
            squares.Add(new Point(11,0));
            squares.Add(new Point(12,0));
            squares.Add(new Point(10,1));
            squares.Add(new Point(11,1));
            squares.Add(new Point(12,1));
            squares.Add(new Point(10,2));
            squares.Add(new Point(11,2));
            squares.Add(new Point(9,3));
            squares.Add(new Point(11,3));
            squares.Add(new Point(9,4));
            squares.Add(new Point(10,4));

            // The first argument 0 selects field 0, matching the grid built above.
            GameController.AreaHandlerWater(0, ref squares, ref t);

            // Prints one line for each row from 9 to 17, with five characters for columns 0 to 4:
            // "." for empty, "~" for water, "x" for any other element. Emptiness is checked first,
            // so an empty cell prints "." whatever its element.
            for (x = 9; x < 18; x++){
                for (y = 0; y < 5; y++){
                    Trace.Write(GameController.Fields[0][x][y].IsEmpty ? "." : GameController.Fields[0][x][y].Element == Element.Elements.Water ? "~" : "x");
                }
                Trace.WriteLine(" ");
            }

            // Separates the grid printed after the handler runs from the grid printed after
            // removal.
            Trace.WriteLine("______");

            // Replaces any existing dictionary at index 0 with one entry under key 0 that holds
            // two lists. RemoveSquares(0) then works through these lists.
            GameController.ElementsClearListGroup[0] = new Dictionary<int, List<Point>[]>();
            GameController.ElementsClearListGroup[0].Add(0, new List<Point>[2]);
            GameController.ElementsClearListGroup[0][0][0] = new List<Point>();
            GameController.ElementsClearListGroup[0][0][1] = new List<Point>();

            // List 0 repeats the same twelve squares that were given to AreaHandlerWater.
            GameController.ElementsClearListGroup[0][0][0].Add(new Point(10,0));
            GameController.ElementsClearListGroup[0][0][0].Add(new Point(11,0));
            GameController.ElementsClearListGroup[0][0][0].Add(new Point(12,0));
            GameController.ElementsClearListGroup[0][0][0].Add(new Point(10,1));
            GameController.ElementsClearListGroup[0][0][0].Add(new Point(11,1));
            GameController.ElementsClearListGroup[0][0][0].Add(new Point(12,1));
            GameController.ElementsClearListGroup[0][0][0].Add(new Point(10,2));
            GameController.ElementsClearListGroup[0][0][0].Add(new Point(11,2));
            GameController.ElementsClearListGroup[0][0][0].Add(new Point(9,3));
            GameController.ElementsClearListGroup[0][0][0].Add(new Point(11,3));
            GameController.ElementsClearListGroup[0][0][0].Add(new Point(9,4));
            GameController.ElementsClearListGroup[0][0][0].Add(new Point(10,4));

            // List 1 receives every point the handler added to t, in the order it added them.
            foreach (Point point in t)
            {
                GameController.ElementsClearListGroup[0][0][1].Add(point);
            }

            // Removal acts on field 0, which already carries whatever changes the handler made.
            GameController.RemoveSquares(0);

            // Uses the same layout as the first print, so the two blocks can be compared cell by
            // cell.
            for (x = 9; x < 18; x++){
                for (y = 0; y < 5; y++){
                    Trace.Write(GameController.Fields[0][x][y].IsEmpty ? "." : GameController.Fields[0][x][y].Element == Element.Elements.Water ? "~" : "x");
                }
                Trace.WriteLine(" ");
            }

            // Returns false whenever it does not throw; the trace output, not the return value, is
            // the result.
            return false;
        }
    }
}

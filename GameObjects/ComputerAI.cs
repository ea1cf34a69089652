/*
 * Plays the computer side in the solo modes by buying death pieces into queue 0 at random, and
 * draws a status panel for each mode. In mode 0, once a start delay counts down, Update may queue
 * a death piece on each call and calls SoloWin when the bought count reaches a target. It also
 * raises that target whenever the level changes. AttemptAddDeath counts purchases and allows at
 * most two within a window that Update reopens. Initialize resets the counters, the target and the
 * delay for a new game.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using DorteNia.GameObjects.States;
using DorteNia.GameObjects;
using DorteNia.Utilities;

namespace DorteNia.GameObjects
{
    class ComputerAI
    {
        Game1 game;
        Gameplay GameController;
        public int NumBought { get; private set; }
        /// <summary>
        /// Counts purchases since the rate window last reopened; AttemptAddDeath refuses once this
        /// passes 1.
        /// </summary>
        public int NumBoughtLast7;
        int totalNeeded = 30;
        double starttime = 3000;
        int prevLevel = 1;
        public ComputerAI(Game1 g, Gameplay gp)
        {
            game = g;
            GameController = gp;
        }

        public void Initialize()
        {
            NumBought = 0;
            NumBoughtLast7 = 0;
            totalNeeded = 30;
            lastDeathBought = 0;
            // The start delay becomes 6000 ms here, replacing the field's initial 3000.
            starttime = 6000;
            prevLevel = 1;
        }
        double lastDeathBought = 0;

        public void Update(double msElapsed)
        {

            if (game.singlePlayerMode == 0)
            {
                if (NumBought >= totalNeeded)
                    GameController.SoloWin();

                if (starttime <= 0)
                {
                    Random r = new Random();
                    // When piece slot 1 of queue 0 is active and is not already death, the chance
                    // is 1 in (9 - 4*Handicap), which is 1 in 9 at handicap 0.
                    if (GameController.PieceQueue[0][1].IsInQueueAndActive)
                    {
                        if (GameController.PieceQueue[0][1].ElementEnumNum(0) != Element.Elements.Death)
                        {
                            if (r.Next(9 - ((game.Handicap * 4))) == 0)
                            {
                                GameController.AddDeathToQueue(0, Element.Elements.Death);
                            }
                        }
                    }
                    else
                    {
                        // The per-update chance is 1 in (120 - 3*Level) when Options[0] is 1.
                        // Otherwise it is 1 in (160 - 8*Level) below level 10 and (160 - 6*Level)
                        // from then on, minus 3*Handicap in each case, and never below 1 in 1 at
                        // high levels. For example, level 5 with no handicap gives 1 in 120.
                        if (r.Next(Math.Max(1, -3 * ((game.Handicap)) + ((game.Options[0] == 1) ? 120 - (GameController.data.Level * 3) : 160 - GameController.data.Level * ((GameController.data.Level < 10) ? 8 : 6)))) == 0)
                        {
                            GameController.AddDeathToQueue(0, Element.Elements.Death);
                            // Unlike the active-piece path above, this path also calls ElementLock
                            // and PerformBuyEffects for queue 0.
                            GameController.ElementLock(0, 1);
                            GameController.PerformBuyEffects(0);
                        }
                    }

                    if (GameController.data.Level != prevLevel)
                    {
                        // This uses integer division. With no handicap and Options[0] at 0,
                        // reaching level 3 adds 2 + 10/3 = 5. With handicap -2 and Options[0] at
                        // 1, level 2 adds 2 + 12/2 = 8. A jump of several levels adds only once,
                        // using the new level.
                        totalNeeded += 2 + (((game.Handicap) == -2 ? -2 : 0) + ((game.Options[0] == 1) ? 14 : 10)) / GameController.data.Level;
                        prevLevel = GameController.data.Level;
                    }
                }
                else
                {
                    // Nothing is bought until this countdown of update time reaches zero.
                    starttime -= msElapsed;
                }
            }

            // This timer runs in every mode, not only in mode 0.
            lastDeathBought += msElapsed;
            // The window is 1000 - 30*Level ms below level 25 and 250 ms from then on. At level 10
            // it is 700 ms, after which the recent count returns to 0.
            if (lastDeathBought > 1000 - (GameController.data.Level < 25 ? GameController.data.Level * 30 : 750))
            {
                if (NumBoughtLast7 > 0)
                    NumBoughtLast7 = 0;
            }
        }

        internal bool AttemptAddDeath()
        {
            // Counts of 0 and 1 pass, so two purchases succeed per window, and each success
            // restarts the window timer.
            if (NumBoughtLast7 <= 1)
            {
                NumBoughtLast7++;
                lastDeathBought = 0;
                NumBought++;
                return true;
            }
            else
            {
                return false;
            }
        }

        public void Draw()
        {
            TextHelper t = new TextHelper();

            t.Initialize(game, game.ModeNineFont);
            t.TextColor = Color.White;
            if (game.singlePlayerMode == 0)
            {
                t.DrawText("Death pieces:", game.OffsetX_Player2 - 60, game.OffsetY_TitleSafeAreaTop + game.OffsetY_ElementRow2 + 50);
                // Mode 0 shows the bought count over the number needed; mode 1 shows only the
                // bought count.
                t.DrawText(("    " + NumBought.ToString() + " / " + totalNeeded.ToString()), game.OffsetX_Player2 - 65, game.OffsetY_TitleSafeAreaTop + game.OffsetY_ElementRow2 + 80);
            }
            else if (game.singlePlayerMode == 1)
            {
                t.DrawText("Death pieces:", game.OffsetX_Player2 - 60, game.OffsetY_TitleSafeAreaTop + game.OffsetY_ElementRow2 + 50);
                t.DrawText(("      " + NumBought.ToString()), game.OffsetX_Player2 - 65, game.OffsetY_TitleSafeAreaTop + game.OffsetY_ElementRow2 + 80);
            }
            else if (game.singlePlayerMode == 2) // gold rush
            {
                t.DrawText("  Gold Rush", game.OffsetX_Player2 - 62, game.OffsetY_TitleSafeAreaTop + game.OffsetY_ElementRow2 + 50);
                t.TextColor = Color.Gold;
                t.DrawText((game.GoldRushGold[0]).ToString(), game.OffsetX_Player2 - 40, game.OffsetY_TitleSafeAreaTop + game.OffsetY_ElementRow2 + 80);

                // Compares gold entry 0 with entry 10. The marker is green when entry 0 is higher,
                // orange-red when it is lower, and absent when they are equal.
                int diff = game.GoldRushGold[0] - game.GoldRushGold[10];
                if (diff > 0)
                {
                    t.TextColor = Color.Green;
                    t.DrawText("^", game.OffsetX_Player2 - 60, game.OffsetY_TitleSafeAreaTop + game.OffsetY_ElementRow2 + 80);
                }
                else if (diff < 0)
                {
                    t.TextColor = Color.OrangeRed;
                    t.DrawTextUSD("^", game.OffsetX_Player2 - 60, game.OffsetY_TitleSafeAreaTop + game.OffsetY_ElementRow2 + 80);
                    
                }
            }
        }

        public void Dispose()
        {
        }
    }
}

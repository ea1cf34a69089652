/*
 * Drives random Death pieces into player 0's queue in single-player mode 0 and counts accepted
 * Death purchases. Update takes elapsed milliseconds. In mode 0 it waits out a start delay, then
 * rolls once per call to add a Death through the Gameplay controller. It also raises the target on
 * each level change and calls SoloWin once NumBought reaches it. AttemptAddDeath counts purchases
 * and refuses a third until Update reopens a short time window, and Initialize restores the
 * starting values for a new game.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using DorteNia.Utilities;
using DorteNia.GameObjects.States;

namespace DorteNia.GameObjects
{
    class ComputerAI
    {
        Game1 game;
        private Gameplay GameController;
        public int NumBought { get; private set; }
        public int NumBoughtLast7 = 0;
        private int totalNeeded = 30;
        private double starttime = 3000; // 3 seconds
        private int prevLevel = 1;
        private double lastDeathBought = 0;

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
            starttime = 6000;
            prevLevel = 1;
        }

        public void Update(double msElapsed)
        {
            if (game.singlePlayerMode == 0)
            {
                if (NumBought >= totalNeeded)
                {
                    GameController.SoloWin();
                }
            
                if (starttime <= 0)
                {
                    // The roll depends on slot [0][1] of player 0's queue. If it is active and not
                    // Death, the Handicap odds apply; if it is inactive, the level bound below
                    // applies; if it is an active Death, nothing is rolled.
                    Random r = new Random();
                    // Notice this formula rapidly increases the possiblity
                    if (GameController.PieceQueue[0][1].IsInQueueAndActive &&
                        GameController.PieceQueue[0][1].ElementEnumNum(0) != Element.Elements.Death)
                    {
                        // Next(n) == 0 has a chance of 1 in n: 1 in 9 at Handicap 0, 1 in 5 at
                        // Handicap 1, and every update at Handicap 2, where n is 1.
                        if (r.Next(9 - game.Handicap * 4) == 0)
                        {
                            GameController.AddDeathToQueue(0, Element.Elements.Death);
                        }
                    }
                    else
                    {
                        if (!GameController.PieceQueue[0][1].IsInQueueAndActive)
                        {
                            // The bound shrinks as Level rises. With the selector equal to 1 at
                            // level 5 it is 120 - 15 = 105. Otherwise it is 160 - 5*8 = 120 at
                            // level 5 and 160 - 12*6 = 88 at level 12. It never falls below 1,
                            // a Death every update.
                            if (r.Next(Math.Max(1, (-3 * game.Handicap + game.Options[0]) == 1 ? (120 - GameController.data.Level * 3) : (160 - GameController.data.Level * (GameController.data.Level < 10 ? 8 : 6)))) == 0)
                            {
                                // Only this branch also locks the slot and runs the buy effects.
                                GameController.AddDeathToQueue(0, Element.Elements.Death);
                                GameController.ElementLock(0, 1);
                                GameController.PerformBuyEffects(0);
                            }
                        }
                    }

                    if (GameController.data.Level != prevLevel)
                    {
                        // Integer division shrinks the step as Level rises. With Options[0] 0 and
                        // Handicap 0, reaching level 2 adds 2 + 10/2 = 7 and reaching level 11
                        // adds 2 + 0 = 2. A jump over several levels adds once, computed for the
                        // new level.
                        totalNeeded += 2 + (((game.Handicap == -2 ? -2 : 0) + (game.Options[0] == 1 ? 14 : 10)) / GameController.data.Level);
                        prevLevel = GameController.data.Level;
                    }

                }
                else
                {
                    starttime -= msElapsed;
                }
            }

            // Runs in every mode. The window is 1000 - 30 * Level ms below level 25 and 250 ms
            // after that, e.g. 700 ms at level 10. Once that much time passes since the last
            // accepted purchase, purchases reopen.
            lastDeathBought += msElapsed;
            if (lastDeathBought > 1000 - (GameController.data.Level < 25 ? GameController.data.Level * 30 : 750))
            {
                if (NumBoughtLast7 > 0)
                {
                    NumBoughtLast7 = 0;
                }
            }
        }

        /// <summary>
        /// Accepts at most two purchases per window: the counter goes 0, 1, 2 and the third call
        /// returns false. Each accepted call restarts the window timer.
        /// </summary>
        internal bool AttemptAddDeath()
        {
            if (NumBoughtLast7 > 1)
            {
                return false;
            }
            NumBoughtLast7++;
            lastDeathBought = 0;
            NumBought++;
            return true;
        }

        public void Draw()
        {
            if (game.singlePlayerMode == 2)
            {
                return;
            }

            TextHelper txt = new TextHelper();
            txt.Initialize(game, game.ModeNineFont);
            txt.TextColor = Color.White;
            
            // "[Buy Death Pieces to Win]
            //  Death: N/M"
            //   you       comp
            //  Death: N

            if (game.singlePlayerMode == 0)
            {
                txt.DrawText("Buy Death", game.OffsetX_Player2 - 10, 
                    game.OffsetY_TitleSafeAreaTop + game.OffsetY_ElementRow2 + 90);
                txt.DrawText("pieces to win:", game.OffsetX_Player2 - 10,
                    game.OffsetY_TitleSafeAreaTop + game.OffsetY_ElementRow2 + 110);
                txt.DrawText(NumBought.ToString() + " / " + totalNeeded.ToString(),
                    game.OffsetX_Player2 - 10,
                    game.OffsetY_TitleSafeAreaTop + game.OffsetY_ElementRow2 + 140);
            }
            else
            {                
                txt.DrawText("Death pieces:", game.OffsetX_Player2,
                    game.OffsetY_TitleSafeAreaTop + game.OffsetY_ElementRow2 + 90);
                txt.DrawText(NumBought.ToString(),
                    game.OffsetX_Player2,
                    game.OffsetY_TitleSafeAreaTop + game.OffsetY_ElementRow2 + 120);
            }
        }

        public void Dispose()
        {
        }
    }
}

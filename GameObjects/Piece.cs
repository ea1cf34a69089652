/*
 * Models one four-square piece, either the player's falling piece or a hold or queue display, on
 * an integer row and column grid. Square 0 holds an absolute grid position in rLocations[0] and
 * cLocations[0], while squares 1 to 3 hold offsets from it, so moving changes only square 0 and
 * rotating changes only the offsets. Each frame a falling piece runs gravity, soft drop, rotation
 * with wall and ceiling kicks, and sideways repeat, testing target cells with
 * GameController.IsSquareEmpty and calling PieceHitBottom when it cannot fall.
 * UpdatePieceScreenPosition turns grid cells into pixels, which Draw shifts per player and job.
 * After construction, Initialize must run before the piece is drawn.
 */
using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Media;
using System.Diagnostics;
using DorteNia.Utilities;

namespace DorteNia.GameObjects
{
    class Piece : IGameObject
    {
        internal enum Shapes
        {
            O = 0, L, J, I, S, Z, T
        };

        internal enum Jobs
        {
            /// <summary>
            /// Falls through the Game Arena.
            /// </summary>
            Fall = 0,
            /// <summary>
            /// One cycling hold position.
            /// </summary>
            Hold,
            /// <summary>
            /// Queue slots, which Draw places one, two and three OffsetY_QueueP steps below the
            /// top.
            /// </summary>
            Q1,
            Q2,
            Q3
        };

        private const float spinVelocity = 4;  

        private const int rowc = 0;
        private const int colc = 1;

        /// <summary>
        /// Expects e to hold at least four elements, one per square. Square sizes are scaled by
        /// globalScale, while grid-to-pixel positions use an unscaled 32.
        /// </summary>
        public Piece(Game1 g, Shapes s, Element.Elements[] e, 
            States.Gameplay gp, Jobs j,SquareDraw sd)
        {
            for (int i = 0; i < 4; i++)
            {
                ra4Squares[i] = new Square(g);
                ra4Squares[i].Element = e[i];
                ra4Squares[i].IsEmpty = false;
                ra4Squares[i].Size = new Vector2(32 * g.globalScale, 32 * g.globalScale);
            }
            shape = s;
            // job still holds its default Fall here, so this uses the falling start column; Reset
            // in Initialize recomputes the start once job is assigned.
            SetPieceStartPositions(s);
            game = g;
            GameController = gp;
            job = j;
            squareDraw = sd;
        }
        /// <summary>
        /// Sideways auto-repeat interval is 1000 / moveVelocity ms, so the default 10 repeats every
        /// 100 ms.
        /// </summary>
        private float moveVelocity = 10.0F;
        public float MoveVelocity
        {
            set { this.moveVelocity = value; }
        }

        private Shapes shape;
        public Shapes Shape { get { return this.shape; } }

        private Jobs job;

        private Square[] ra4Squares = new Square[4];
        /// <summary>
        /// Builds a new array on each read, so changing the result does not change the squares.
        /// </summary>
        public Element.Elements[] ElementEnums 
        {
            get 
            {
                Element.Elements[] elements = new Element.Elements[4];
                elements[0] = ra4Squares[0].Element;
                elements[1] = ra4Squares[1].Element;
                elements[2] = ra4Squares[2].Element;
                elements[3] = ra4Squares[3].Element;
                return elements; 
            }
        }
        /// <summary>
        /// Quarter turns in the range 0 to 3, kept only for non-O shapes and packed into replay
        /// data.
        /// </summary>
        private int orientation;
        public int Orientation { get { return this.orientation; } set { this.orientation = value; } }

        /// <summary>
        /// Index 0 is the absolute row of square 0; indexes 1 to 3 are row offsets from it.
        /// cLocations follows the same rule for columns.
        /// </summary>
        private int[] rLocations = new int[4];
        /// <summary>
        /// Returns the live array, so a caller's writes move the piece.
        /// </summary>
        public int[] rLocs { get { return this.rLocations; } }

        public int rLoc0 { get { return this.rLocations[0]; } set { this.rLocations[0] = value; } }

        private int[] cLocations = new int[4];
        public int[] cLocs { get { return this.cLocations; } }

        public int cLoc0 { get { return this.cLocations[0]; } set { this.cLocations[0] = value; } }
  
        private SquareDraw squareDraw;

        private bool easySpin;
        
        /// <summary>
        /// Shared by the sideways repeat timer and the grace window after a step, move or spin.
        /// </summary>
        private double msElapsedLastFallUpdate;
        private double msElapsedLastEasySpinUpdate;
        private double msDownDelay;

        /// <summary>
        /// Gravity steps every 1000 / fallVelocity ms; it must be non-zero for the timers to be
        /// meaningful.
        /// </summary>
        private float fallVelocity;
        public float Velocity
        {
            get { return this.fallVelocity; }
            set { this.fallVelocity = value; }
        }

        private bool isPlayer2;
        public bool IsPlayer2 { get { return this.isPlayer2; } set { this.isPlayer2 = value; } }

        private bool isInQueueAndActive;
        public bool IsInQueueAndActive { get { return this.isInQueueAndActive; } set { this.isInQueueAndActive = value; } }

        /// <summary>
        /// Suspends gravity only; soft drop, spins and sideways moves still respond.
        /// </summary>
        public bool Paused;
        /// <summary>
        /// This class sets it to true after each successful sideways move or rotation and clears it
        /// only in Initialize.
        /// </summary>
        public bool ChangedColumn;

        private States.Gameplay GameController;
        private Game1 game;

        /// <summary>
        /// Set when a soft drop lands the piece, so a held Down does not drop the next piece at
        /// once; cleared when Down is released.
        /// </summary>
        private bool stillPressingDown;

        public Element.Elements ElementEnumNum(int i)
        {
            return ra4Squares[i].Element;
        }
        /// <summary>
        /// Squares must be initialized before Reset, because Reset's SetNewTexture uses each
        /// square's sprite.
        /// </summary>
        public void Initialize()
        {
            easySpin = false;
            msElapsedLastFallUpdate = 0;
            msElapsedLastEasySpinUpdate = 0;

            Paused = false;

            ChangedColumn = false;

            isInQueueAndActive = false;

            stillPressingDown = false;

            foreach (Square s in ra4Squares)
            {
                s.Initialize();
            }
            Reset(shape, ElementEnums);
        }

        /// <summary>
        /// Falling pieces start square 0 at column 4, every other job at column 1, always at row 0.
        /// Example: T gives squares 1 to 3 offsets (1,0), (0,-1) and (0,1) around square 0.
        /// </summary>
        private void SetPieceStartPositions(Shapes s)
        {
            int jobStartOffset;
            if (job == Jobs.Fall)
                jobStartOffset = 4;
            else
                jobStartOffset = 1;
            switch (s)
            {
                case Shapes.O:
                    rLocations = new int[] { 0, 1, 0, 1 };
                    cLocations = new int[] { jobStartOffset, 0, 1, 1 };
                    break;
                case Shapes.L:
                    rLocations = new int[] { 0, 0, 1, 0 };
                    cLocations = new int[] { jobStartOffset, -1, -1, 1 };
                    break;
                case Shapes.J:
                    rLocations = new int[] { 0, 0, 0, 1 };
                    cLocations = new int[] { jobStartOffset, -1, 1, 1 };
                    break;
                case Shapes.S:
                    rLocations = new int[] { 0, 1, 1, 0 };
                    cLocations = new int[] { jobStartOffset, 0, -1, 1 };
                    break;
                case Shapes.Z:
                    rLocations = new int[] { 0, 1, 1, 0 };
                    cLocations = new int[] { jobStartOffset, 0, 1, -1 };
                    break;
                case Shapes.I:
                    rLocations = new int[] { 0, 0, 0, 0 };
                    cLocations = new int[] { jobStartOffset, -1, 1, 2 };
                    break;
                case Shapes.T:
                    rLocations = new int[] { 0, 1, 0, 0 };
                    cLocations = new int[] { jobStartOffset, 0, -1, 1 };
                    break;
            }
        }

        /// <summary>
        /// Replaces all four elements, gives each square a random start frame of 0 or 1, and moves
        /// the piece back to its start cells.
        /// </summary>
        public void Reset(Shapes s, Element.Elements[] e)
        {
            for (int i = 0; i < 4; i++)
            {
                ra4Squares[i].Element = e[i];
                ra4Squares[i].PicIndex = (new Random()).Next(2);
                ra4Squares[i].SetNewTexture(e[i], ra4Squares[i].PicIndex);
            }
            shape = s;
            SetPieceStartPositions(s);
            UpdatePieceScreenPosition();
        }

        /// <summary>
        /// Advances each square's frame and wraps it by the element's frame count: 4 for None,
        /// Fire, Water and Acid, 3 for Death, 2 for Quake and 4 for the rest. Example: Quake at
        /// frame 1 becomes (1 + 1) % 2 = 0.
        /// </summary>
        public void UpdateGfx()
        {
            for (int a = 0; a < 4; a++)
            {
                Element.Elements el = ra4Squares[a].Element;
                ra4Squares[a].PicIndex += 1;
                ra4Squares[a].PicIndex %= el < Element.Elements.Quake ? 4 : el == Element.Elements.Death ? 3 : el == Element.Elements.Quake ? 2 : 4;
            }
        }

        /// <summary>
        /// Only a falling piece reacts to time and input; hold and queue pieces stay put.
        /// </summary>
        public void Update(double ElapsedMilliseconds)
        {
            if (job == Jobs.Fall)
                UpdatePiece(ElapsedMilliseconds);
        }

        /// <summary>
        /// Phases run in a fixed order, gravity, soft drop, spin, left, right, because each may
        /// move the piece or reset the shared timers used by the next.
        /// </summary>
        private void UpdatePiece(double msElapsed)
        {
            int playerNum;
            if (isPlayer2)
            {
                playerNum = (int) XBCInput.Player2;
            }
            else
            {
                playerNum = (int) XBCInput.Player1;
            }
            // playerNum addresses the controller; player is the index passed to GameController and
            // used for feat counters.
            int player = XBCInput.PlayerNumber(playerNum);

            if (easySpin)
            {
                // The grace window closes once the shared timer passes 300 / fallVelocity + 100
                // ms. Example: fallVelocity 2 gives 250 ms.
                if (msElapsedLastEasySpinUpdate + msElapsed > (300 / fallVelocity) + 100)
                {
                    easySpin = false;
                }
                else
                    msElapsedLastEasySpinUpdate += msElapsed;
            }
            // A grace window still open has counted this frame on the shared timer.
            bool graceCounted = easySpin;

            if ((!Paused) && (!easySpin))
            {
                // Example: fallVelocity 2 steps down every 500 ms; a step that cannot move reports
                // the landing instead.
                if (msElapsedLastFallUpdate + msElapsed > (1000 / fallVelocity))
                {
                    if (IsMoveSpaceAvailable(player, true, false))
                    {
                        // Each gravity step opens a grace window, so the next gravity step waits
                        // for that window to close.
                        easySpin = true; 
                        MovePiece(true, false);
                    }
                    else
                    {
                        GameController.PieceHitBottom(player);
                    }
                    msElapsedLastFallUpdate = 0;
                }
                else
                    msElapsedLastFallUpdate += msElapsed;
            }

            if (stillPressingDown)
            {
                if (XBCInput.IsDownPressed(playerNum, false) == false)
                {
                    stillPressingDown = false;
                }
            }

            bool leftHeld = XBCInput.IsLeftPressed(playerNum, false);
            bool rightHeld = XBCInput.IsRightPressed(playerNum, false);
            // Soft drop runs only while neither Left nor Right is held, and steps five times
            // faster than gravity: fallVelocity 2 gives 100 ms.
            if ((XBCInput.IsDownPressed(playerNum, false)) && (!stillPressingDown) && (!leftHeld) && (!rightHeld))
            {
                if (msElapsedLastFallUpdate + msElapsed > (200 / fallVelocity))
                {
                    if (IsMoveSpaceAvailable(player, true, false))
                    {
                        MovePiece(true, false);
                        msElapsedLastFallUpdate = 0;
                    }
                    else
                    {
                        GameController.PieceHitBottom(player);
                        // Blocks further soft drops until Down is released.
                        stillPressingDown = true;
                        
                    }
                }
                else if (Paused || graceCounted) // else gravity above has timed this frame
                    msElapsedLastFallUpdate += msElapsed;
            }

            // Right spin wins when both spin actions fire in the same frame. Any spin attempt
            // opens a grace window even if the rotation fails.
            bool rightSpin = XBCInput.IsActionTriggered(playerNum, "SpinRight");
            if ((rightSpin) ||
                (XBCInput.IsActionTriggered(playerNum, "SpinLeft")))
            {
                easySpin = true;
                if (shape != Shapes.O)
                {
                    // When the plain rotation is blocked, both kick amounts are computed from the
                    // unmoved position before either is applied, and the column kick is preferred.
                    if (IsNormalRotateSpaceAvailable(player, rightSpin))
                    {
                        RotatePiece(rightSpin);
                        msElapsedLastEasySpinUpdate = 0;
                        ChangedColumn = true;
                        orientation += rightSpin ? 1 : -1;
                        // Adding 4 before the modulo keeps the value in 0 to 3: 0 turned left
                        // gives (-1 + 4) % 4 = 3.
                        orientation = (orientation + 4) % 4;
                    }
                    else
                    {
                        int colShift = ExtendedRowRotateSpaceCorrection(player, rightSpin);
                        int rowShift = ExtendedColRotateSpaceCorrection(player, rightSpin);

                        if (colShift != 0)
                        {
                            // A positive shift moves right, a negative one left; at most two
                            // one-column moves are made.
                            MovePiece(false, colShift > 0);
                            if (Math.Abs(colShift) > 1)
                            {
                                MovePiece(false, colShift > 0);
                            }
                            RotatePiece(rightSpin);
                            msElapsedLastEasySpinUpdate = 0;
                            ChangedColumn = true;
                            orientation += rightSpin ? 1 : -1;
                            orientation = (orientation + 4) % 4;
                        }
                        else if (rowShift > 0)
                        {
                            // The row kick only moves the piece down, by one or two rows.
                            MovePiece(true, false);
                            if (rowShift > 1)
                            {
                                MovePiece(true, false);
                            }
                            RotatePiece(rightSpin);
                            msElapsedLastEasySpinUpdate = 0;
                            ChangedColumn = true;
                            orientation += rightSpin ? 1 : -1;
                            orientation = (orientation + 4) % 4;
                        }
                    }
                }
                else
                {
                    // O turns by cycling its squares through the same 2x2 cells, so it needs no
                    // space check and keeps its orientation value.
                    msElapsedLastEasySpinUpdate = 0;
                    RotateOPiece(rightSpin);
                    ChangedColumn = true;
                }
                msElapsedLastEasySpinUpdate += msElapsed;
            }



            bool leftTriggered = XBCInput.IsLeftPressed(playerNum, true);
            bool rightTriggered = XBCInput.IsRightPressed(playerNum, true);
            // A fresh press moves at once; a held key repeats on the shared timer. When the grace
            // check already added this frame's time, the timer is not advanced again.
            if ((leftTriggered) || (leftHeld))
            {
                // Setting easySpin keeps gravity back on later frames until the shared timer
                // passes the grace limit; each successful move resets that timer to 0.
                easySpin = true;
                if ((leftTriggered) ||
                    (msElapsedLastEasySpinUpdate + msElapsed > (1000 / moveVelocity)))
                {
                    if (IsMoveSpaceAvailable(player, false, false))
                    {
                        MovePiece(false, false);
                        msElapsedLastEasySpinUpdate = 0;
                        ChangedColumn = true;
                    }
                }
                else if (!graceCounted)
                    msElapsedLastEasySpinUpdate += msElapsed;
            }

            if ((rightTriggered) || (rightHeld))
            {
                easySpin = true;
                if ((rightTriggered) ||
                    (msElapsedLastEasySpinUpdate + msElapsed > (1000 / moveVelocity)))
                {
                    if (IsMoveSpaceAvailable(player, false, true))
                    {
                        MovePiece(false, true);
                        msElapsedLastEasySpinUpdate = 0;
                        ChangedColumn = true;
                    }
                }
                else if (!graceCounted)
                    msElapsedLastEasySpinUpdate += msElapsed;
            }
        }

        /// <summary>
        /// Square 0 moves to the corner held by square 1 (left) or square 2 (right), and the
        /// offsets are rebuilt so the four cells stay the same. Example: offsets (1,0), (0,1),
        /// (1,1) turned left put square 0 one row lower with offsets (0,1), (-1,0), (-1,1).
        /// </summary>
        private void RotateOPiece(bool right)
        {
            if (!right)
            {
                int oldR1 = rLocations[1];
                int oldC1 = cLocations[1];
                rLocations[0] += rLocations[1];
                cLocations[0] += cLocations[1];
                rLocations[1] = rLocations[2];
                cLocations[1] = cLocations[2];
                rLocations[2] = -1 * oldR1;
                cLocations[2] = -1 * oldC1;
                rLocations[3] = rLocations[1] + rLocations[2];
                cLocations[3] = cLocations[1] + cLocations[2];
            }
            else
            {
                int oldR2 = rLocations[2];
                int oldC2 = cLocations[2];
                rLocations[0] += rLocations[2];
                cLocations[0] += cLocations[2];
                rLocations[2] = rLocations[1];
                cLocations[2] = cLocations[1];
                rLocations[1] = -1 * oldR2;
                cLocations[1] = -1 * oldC2;
                rLocations[3] = rLocations[1] + rLocations[2];
                cLocations[3] = cLocations[1] + cLocations[2];
            }
            UpdatePieceScreenPosition();
        }

        /// <summary>
        /// Private and never called. UpdateQueue0 is the version that also handles Death
        /// and the element lock.
        /// </summary>
        private void UpdateNextPiece()
        {
            int playerNum;
            if (isPlayer2)
            {
                playerNum = (int) XBCInput.Player2;
            }
            else
            {
                playerNum = (int) XBCInput.Player1;
            }
            int player = XBCInput.PlayerNumber(playerNum);

            // If several buy actions fire in one frame, the last one checked wins.
            Element.Elements elementToBuy = Element.Elements.None;
            if (XBCInput.IsActionTriggered(playerNum, "BuyFire"))
            {
                elementToBuy = Element.Elements.Fire;
            }
            if (XBCInput.IsActionTriggered(playerNum, "BuyAcid"))
            {
                elementToBuy = Element.Elements.Acid;
            }
            if (XBCInput.IsActionTriggered(playerNum, "BuyWater"))
            {
                elementToBuy = Element.Elements.Water;
            }
            if (XBCInput.IsActionTriggered(playerNum, "BuyBomb"))
            {
                elementToBuy = Element.Elements.Bomb;
            }
            if (XBCInput.IsActionTriggered(playerNum, "BuyQuake"))
            {
                elementToBuy = Element.Elements.Quake;
            }

            // The player's side has to match the player number, so the right gold pool pays.
            if ((!isPlayer2) && (player == 0) && (elementToBuy != Element.Elements.None) &&
                (GameController.CurrentGold1 >= GameController.CostForElement(player, elementToBuy)))
            {

                Element.Elements[] boughtElements = new Element.Elements[] {elementToBuy, elementToBuy,
        elementToBuy, elementToBuy};
                Reset(shape, boughtElements);

                GameController.CurrentGold1 -= GameController.CostForElement(player, elementToBuy);
                GameController.UpdateRedout();
            }
            if ((isPlayer2) && (player == 1) && (elementToBuy != Element.Elements.None) &&
                (GameController.CurrentGold2 >= GameController.CostForElement(player, elementToBuy)))
            {
                Element.Elements[] boughtElements = new Element.Elements[] {elementToBuy, elementToBuy,
        elementToBuy, elementToBuy};
                Reset(shape, boughtElements);

                GameController.CurrentGold2 -= GameController.CostForElement(player, elementToBuy);
                GameController.UpdateRedout();
            }
        }

        /// <summary>
        /// Squares are placed at pixel positions built from the title-safe origin plus per-player,
        /// per-job and single-player offsets.
        /// </summary>
        public void Draw()
        {
            Viewport defaultViewport = game.GraphicsDevice.Viewport;
            Viewport newViewport = new Viewport();
            newViewport.Width = 32;
            newViewport.Height = 32;
            for (int i = 0; i < 4; i++)
            {
                if (ra4Squares[i].IsEmpty == false)
                {
                    // Player 2 uses its field offset when falling and its queue offset otherwise;
                    // player 1 gets an extra offset only for non-falling jobs.
                    int offsetx = game.OffsetX_TitleSafeAreaLeft;
                    if (isPlayer2)
                    {
                        if (job == Jobs.Fall)
                            offsetx += game.OffsetX_Player2;
                        else
                            offsetx += game.OffsetX_Player2QueueP;
                    }
                    else
                    {
                        if (job != Jobs.Fall)
                            offsetx += game.OffsetX_QueueP;
                    }
                    offsetx += game.singlePlayerLayout ? game.OffsetX_SinglePlayer : 0;
                    // UpperLeft.X holds the row pixel and UpperLeft.Y the column pixel, so they
                    // swap here to form screen X and Y.
                    newViewport.X = offsetx + ra4Squares[i].UpperLeft.Y;
                    int offy = (job == Jobs.Fall || job == Jobs.Hold) ? 0 : game.OffsetY_QueueP;
                    // Fall and Hold get no vertical shift; Q1, Q2 and Q3 get one, two and three
                    // OffsetY_QueueP steps.
                    offy += job == Jobs.Q2 ? game.OffsetY_QueueP : job == Jobs.Q3 ? game.OffsetY_QueueP * 2 : 0;
                    newViewport.Y = game.OffsetY_TitleSafeAreaTop + offy + ra4Squares[i].UpperLeft.X;
                    game.GraphicsDevice.Viewport = newViewport;
                    if (squareDraw != null)
                    {
                        squareDraw.QueueSquare(ra4Squares[i].Element,
                            ra4Squares[i].PicIndex, new Vector2(newViewport.X, newViewport.Y), false, 0f);
                    }
                    else
                        ra4Squares[i].Draw();
                }
            }
            // Puts back the viewport saved on entry so later drawing is unaffected.
            game.GraphicsDevice.Viewport = defaultViewport;
        }

        public void Dispose()
        {
            for (int i = 0; i < 4; i++)
            {
                ra4Squares[i].Dispose();
            }
        }

        public void UpdatePieceScreenPosition()
        {
            for (int i = 0; i < 4; i++)
            {
                // Example: square 0 at row 0, column 4 with offset (1,0) puts square 1 at row 1,
                // column 4, so UpperLeft is (32, 128).
                ra4Squares[i].UpperLeft = new Point((rLocations[0] + (i > 0 ? rLocations[i] : 0)) * 32,
                    (cLocations[0] + (i > 0 ? cLocations[i] : 0)) * 32);
            }
        }

        /// <summary>
        /// Moves only square 0, since the other squares are offsets from it; callers check space
        /// first with IsMoveSpaceAvailable.
        /// </summary>
        internal void MovePiece(bool down, bool right)
        {
            if (down)
                rLocations[0] += 1;
            else if (right)
                cLocations[0] += 1;
            else //left
                cLocations[0] -= 1;
            UpdatePieceScreenPosition();
        }

        /// <summary>
        /// Tests square 0's target cell first, then each other square's target, and returns false
        /// at the first occupied cell. A false down means false right is treated as left.
        /// </summary>
        internal bool IsMoveSpaceAvailable(int player, bool down, bool right)
        {
            #region normal if
            if (down)
            {
                if (GameController.IsSquareEmpty(player, rLocs[0] + 1, cLocs[0]))
                {
                    for (int x = 1; x < 4; x++)
                    {
                        if (GameController.IsSquareEmpty(player, rLocs[0] + 1 + rLocs[x], cLocs[0] + cLocs[x]) == false)
                        {
                            return false;
                        }
                    }
                    return true;
                }
                else
                    return false;
            }
            #endregion
            if (right)
            {
                #region normal if
                if (GameController.IsSquareEmpty(player, rLocs[0], cLocs[0] + 1))
                {
                    for (int x = 1; x < 4; x++)
                    {
                        if (GameController.IsSquareEmpty(player, rLocs[0] + rLocs[x], cLocs[0] + 1 + cLocs[x]) == false)
                        {
                            return false;
                        }
                    }
                    return true;
                }
                else
                    return false;
                #endregion
            }
            #region normal if
            else if (GameController.IsSquareEmpty(player, rLocs[0], cLocs[0] - 1))
            {
                for (int x = 1; x < 4; x++)
                {
                    if (GameController.IsSquareEmpty(player, rLocs[0] + rLocs[x], cLocs[0] - 1 + cLocs[x]) == false)
                    {
                        return false;
                    }
                }
                return true;
            }
            else
                return false;
            #endregion
        }

        /// <summary>
        /// A right turn maps offset (r, c) to (c, -r) and a left turn to (-c, r), around square 0.
        /// Example: offset (1,0) turned right becomes (0,-1).
        /// </summary>
        internal void RotatePiece(bool right)
        {
            for (int i = 1; i < 4; i++)
            {
                if (right)
                {
                    int t = rLocations[i];
                    rLocations[i] = cLocations[i];
                    cLocations[i] = -1 * t;
                }
                else
                {
                    int t = rLocations[i];
                    rLocations[i] = -1 * cLocations[i];
                    cLocations[i] = t;
                }
            }
            UpdatePieceScreenPosition(); 
        }

        /// <summary>
        /// Checks the same target cells RotatePiece would produce for squares 1 to 3; square 0 is
        /// the pivot and does not move, so it is not checked.
        /// </summary>
        internal bool IsNormalRotateSpaceAvailable(int player, bool right)
        {
            for (int i = 1; i < 4; i++)
            {
                if (right)
                {
                    int t = rLocations[i];
                    int r = rLocations[0] + cLocations[i];
                    int c = cLocations[0] - t;
                    if (!GameController.IsSquareEmpty(player, r, c))
                    {
                        return false;
                    }
                }
                else
                {
                    int t = rLocations[i];
                    int r = rLocations[0] - cLocations[i];
                    int c = cLocations[0] + t;
                    if (!GameController.IsSquareEmpty(player, r, c))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        private int ExtendedRowRotateSpaceCorrection(int player, bool right)
        {
            int[] rowTemps = new int[3];
            int[] screenrTemps = new int[3];
            int[] screencTemps = new int[3];
            int desiredColShift = 0;
            for (int x = 1; x < 4; x++)
            {
                if (right)
                {
                    rowTemps[x - 1] = rLocs[x];
                    screenrTemps[x - 1] = rLocs[0] + cLocs[x];
                    screencTemps[x - 1] = cLocs[0] - rowTemps[x-1];
                }
                else
                {
                    rowTemps[x - 1] = rLocs[x];
                    screenrTemps[x - 1] = rLocs[0] - cLocs[x];
                    screencTemps[x - 1] = cLocs[0] + rowTemps[x-1];
                }
                if (screencTemps[x - 1] < 0)
                {
                    desiredColShift = Math.Max(-1 * screencTemps[x - 1], desiredColShift);
                }
                else if (screencTemps[x - 1] > GameController.NumCols - 1)
                {
                    desiredColShift = Math.Min((GameController.NumCols - 1) - screencTemps[x - 1], desiredColShift);
                }
            }
            // Returns 0 when any shifted cell is occupied, which the caller treats the same as no
            // kick; with no out-of-range cell the shift is 0 anyway.
            for (int x = 1; x < 4; x++)
            {
                //                               rows cols
                if (!GameController.IsSquareEmpty(player, screenrTemps[x - 1],
                    screencTemps[x - 1] + desiredColShift))
                {
                    return 0;
                }
            }
            // Square 0 moves with the shift too, so its new cell must also be free.
            if (!GameController.IsSquareEmpty(player, rLocs[0], cLocs[0] + desiredColShift))
            {
                return 0;
            }
            return desiredColShift;
        }

        private int ExtendedColRotateSpaceCorrection(int player, bool right)
        {
            int rowTemp;
            int screenr = 0;
            int screenc = 0;
            int desiredRowShift = 0;
            for (int x = 1; x < 4; x++)
            {
                rowTemp = rLocs[x];
                screenr = rLocs[0] + (right ? cLocs[x] : -cLocs[x]);
                screenc = cLocs[0] + (right ? -rowTemp : rowTemp);
                if (screenr < 0)
                {
                    desiredRowShift = Math.Max(-1 * (screenr), desiredRowShift);
                }
            }

            // A second pass over the same rotated cells, now with the row shift applied, rejects
            // the kick if any is occupied.
            for (int x = 1; x < 4; x++)
            {
                rowTemp = rLocs[x];
                screenr = rLocs[0] + (right ? cLocs[x] : -cLocs[x]);
                screenc = cLocs[0] + (right ? -rowTemp : rowTemp);
                //                               rows cols
                if (!GameController.IsSquareEmpty(player,
                    screenr + desiredRowShift, screenc))
                {
                    return 0;
                }
            }
            if (!GameController.IsSquareEmpty(player, rLocs[0] + desiredRowShift, cLocs[0]))
            {
                return 0;
            }
            return desiredRowShift;
        }

        /// <summary>
        /// Reads this frame's buy actions for the piece's player; the caller receives Death, or any
        /// element while ElementLock(player, 2) returns true, without a purchase. Otherwise an
        /// affordable element fills all four squares, keeps the shape, and is charged to that
        /// player's gold. Returns None after a purchase or when nothing was bought.
        /// </summary>
        internal Element.Elements UpdateQueue0()
        {
            int playerNum;
            if (isPlayer2)
            {
                playerNum = (int) XBCInput.Player2;
            }
            else
            {
                playerNum = (int) XBCInput.Player1;
            }
            int player = XBCInput.PlayerNumber(playerNum);

            Element.Elements elementToBuy = Element.Elements.None;
            if (XBCInput.IsActionTriggered(playerNum, "BuyFire"))
            {
                elementToBuy = Element.Elements.Fire;
            }
            if (XBCInput.IsActionTriggered(playerNum, "BuyAcid"))
            {
                elementToBuy = Element.Elements.Acid;
            }
            if (XBCInput.IsActionTriggered(playerNum, "BuyWater"))
            {
                elementToBuy = Element.Elements.Water;
            }
            if (XBCInput.IsActionTriggered(playerNum, "BuyBomb"))
            {
                elementToBuy = Element.Elements.Bomb;
            }
            if (XBCInput.IsActionTriggered(playerNum, "BuyQuake"))
            {
                elementToBuy = Element.Elements.Quake;
            }
            if (XBCInput.IsActionTriggered(playerNum, "BuyDeath"))
            {
                elementToBuy = Element.Elements.Death;
            }

            // Death returns before any gold check, so paying for it is left to the caller.
            if ((elementToBuy == Element.Elements.Death) || 
                (GameController.ElementLock(player, 2)))
            {
                return elementToBuy;
            }
            else if ((!isPlayer2) &&
                (elementToBuy != Element.Elements.None) &&
                (GameController.CurrentGold1 >= GameController.CostForElement(player, elementToBuy)))
            {
                Element.Elements[] boughtElements = new Element.Elements[] {elementToBuy, elementToBuy,
        elementToBuy, elementToBuy};
                // Reset keeps the current shape and only replaces the elements and restarts the
                // position.
                Reset(shape, boughtElements);

                GameController.CurrentGold1 -= GameController.CostForElement(player, elementToBuy);
                GameController.ElementLock(player, 1);
                GameController.numPiecesBoughtSinceRegularDrop[player]++;
                // Per-element purchase counters start at index 20: buying Water (2) increments
                // index 22.
                game.FeatCounts[player][20 + (int)elementToBuy]++;
            }
            else if ((isPlayer2) &&
                (elementToBuy != Element.Elements.None) &&
                (GameController.CurrentGold2 >= GameController.CostForElement(player, elementToBuy)))
            {
                Element.Elements[] boughtElements = new Element.Elements[] {elementToBuy, elementToBuy,
        elementToBuy, elementToBuy};
                Reset(shape, boughtElements);

                GameController.CurrentGold2 -= GameController.CostForElement(player, elementToBuy);
                GameController.ElementLock(player, 1);
                GameController.numPiecesBoughtSinceRegularDrop[player]++;
                game.FeatCounts[player][20 + (int)elementToBuy]++;
            }

            // Feat 5 is awarded once, in versus play, when the Fire cost divided by five reaches
            // 16, for example a cost of 80.
            if ((!game.singlePlayer) && 
                (GameController.CostForElement(player, Element.Elements.Fire) / 5 >= 16) &&
                game.FeatCounts[player][5] == 0)
            {
                game.FeatCounts[player][5] = 1;
                // Text X is (player - 0.5) * 640 - 90, so player 1 gets 230.
                GameController.StartNewRisingText("New Feat",
                    (int)((player - 0.5f) * 640) - 90, 50, Color.Green, 700);
            }

            return Element.Elements.None;
        }

        /// <summary>
        /// Takes a roll from 0 to 49. Groups of five map to elements, giving Fire 30%, Acid
        /// 20%, Water 30%, Bomb 10% and Quake 10%. Values outside that range become Fire.
        /// </summary>
        public static Element.Elements RandElement(int roll)
        {
            Element.Elements element;
            // Example: roll 37 falls in group 7, which is Water.
            switch ((int)Math.Floor(roll / 5d))
            {
                case 0:
                case 1:
                case 2:
                    element = Element.Elements.Fire;
                    break;
                case 3:
                case 4:
                    element = Element.Elements.Acid;
                    break;
                case 5:
                case 6:
                case 7:
                    element = Element.Elements.Water;
                    break;
                case 8:
                    element = Element.Elements.Bomb;
                    break;
                case 9:
                    element = Element.Elements.Quake;
                    break;
                default:
                    element = Element.Elements.Fire;
                    break;
            }
            return element;
        }

        private void AddSavePieceMove(int move, int player)
        {
            SaveReplayPieceMoveData mov = new SaveReplayPieceMoveData();
            mov.Move = (byte)move;
            mov.TimeStamp = (int)game.TotalGameTimeMs;
            mov.Visible = true;
            // Packs job, shape and orientation into one byte as job * 32 + shape * 4 +
            // orientation. Example: Q1 (2), T (6), orientation 3 gives 64 + 24 + 3 = 91; the
            // largest values give 155, which still fits.
            mov.JobShapeOrientation = (byte)(((int)job * 32) + ((int)shape * 4) + orientation);
            mov.Elements = new byte[4];
            mov.Elements[0] = (byte)ElementEnums[0];
            mov.Elements[1] = (byte)ElementEnums[1];
            mov.Elements[2] = (byte)ElementEnums[2];
            mov.Elements[3] = (byte)ElementEnums[3];
            Trace.WriteLine("move: " + move.ToString() + " time: " + mov.TimeStamp);
        }
    }
}

/*
 * Plays back a recorded two-player game by moving a millisecond clock forward and applying, for
 * each player, the timestamped field snapshots and piece records whose time has passed. Initialize
 * saves the game's single-player flag and sets it to false, and LoadGame builds every drawing
 * object, resets the clock and has storage fill the two replay arrays. Each frame, Update advances
 * the clock and the per-player cursors FieldLast and PieceLast, then Draw renders borders, board
 * squares, pieces and status text. Rewind and FastForward move only the clock and cursors. Dispose
 * restores the flag and sets a flag that makes the next Draw release resources instead of drawing.
 */
namespace DorteNia.Utilities
{
    using System;
    using DorteNia.GameObjects;

    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    internal class ReplayViewer
    {
        /// <summary>
        /// Board size per player. A snapshot's Field array is flat, indexed row * NUM_COLS +
        /// column, so row 2, column 3 is entry 23.
        /// </summary>
        private const int NUM_ROWS = 18;
        private const int NUM_COLS = 10;

        private Game1 game = null;

        private SquareDraw squareDraw = null;

        private GraphicsDevice graphics;

        private TextHelper gameFont;

        private SimpleSprite background;
        private SimpleSprite borderfield1;
        private SimpleSprite borderfield2;
        private SimpleSprite[] borderqueues1;
        private SimpleSprite[] borderqueues2;
        private SimpleSprite[] borderelements;

        /// <summary>
        /// Replay clock in milliseconds. Only records whose TimeStamp is strictly below it are
        /// applied.
        /// </summary>
        private double TotalMs = 0;
        /// <summary>
        /// Index 0 is player one and index 1 is player two. The *Start arrays hold each cursor's
        /// value at the start of an Update pass, and the *Last arrays point at the next record not
        /// yet consumed.
        /// </summary>
        private int[] FieldStart = new int[2];
        private int[] PieceStart = new int[2];
        private int[] FieldLast = new int[2];
        private int[] PieceLast = new int[2];

        /// <summary>
        /// Indexed [player][row][column].
        /// </summary>
        private Square[][][] Fields = null;
        /// <summary>
        /// Per player: p is the falling piece, holdp the hold piece, and PieceQueue the three
        /// preview pieces.
        /// </summary>
        private ReplayPiece[] p = null;
        private ReplayPiece[] holdp = null;
        private ReplayPiece[][] PieceQueue = null;

        /// <summary>
        /// Per-player record arrays, filled by game.Storage in LoadGame and read by index through
        /// the cursors above.
        /// </summary>
        private SaveReplayFieldData[][] ReplayField = null;
        private SaveReplayPieceMoveData[][] ReplayPieces = null;

        private Random rand = new Random();
        /// <summary>
        /// Counts Draw calls while errorMsg is shown; DrawGameData clears the message once this
        /// passes 600.
        /// </summary>
        private int errorMsgTime = 0;
        private string errorMsg = "";

        private BasicPrimitives progressBar = null;
        private BasicPrimitives rect = null;

        private bool savedSinglePlayer = false;

        private int numPlayers = 1;

        public ReplayViewer(Game1 g, SquareDraw sd)
        {
            this.game = g;
            this.squareDraw = sd;
            this.numPlayers = 1;
        }

        /// <summary>
        /// Only the outer two-element arrays are allocated here; the per-player inner arrays come
        /// from GetReplayData. The saved flag is put back by Dispose.
        /// </summary>
        public void Initialize(GraphicsDevice gd)
        {
            this.graphics = gd;

            savedSinglePlayer = game.singlePlayer;
            game.singlePlayer = false;

            ReplayField = new SaveReplayFieldData[2][];
            ReplayPieces = new SaveReplayPieceMoveData[2][];
        }

        /// <summary>
        /// Called by LoadGame, so each load rebuilds all squares, pieces, sprites and primitives
        /// for both players.
        /// </summary>
        private void InitializeObjects()
        {
            progressBar = new BasicPrimitives(graphics, 1);
            progressBar.Colour = Color.Gray;
            progressBar.Thickness = 20;

            rect = new BasicPrimitives(graphics, 1);
            // The outline is 20 wide and 0.6 * OffsetX_QueueWidth long, the same length the
            // progress line in DrawGameData reaches once PieceLast[0] equals the record count.
            rect.CreateSquare(new Vector2(0, 0), new Vector2(20, game.OffsetX_QueueWidth * 0.6f));
            rect.Colour = Color.DarkCyan;
            rect.Thickness = 2;

            endOfReplay = false;

            gameFont = new TextHelper();
            gameFont.Initialize(game, game.KootenayFont);
            gameFont.TextColor = Color.Yellow;

            Fields = new Square[2][][];

            // Four None elements used as a placeholder for every piece until replay records reset
            // them.
            Element.Elements[] temp = new Element.Elements[4];
            for (int j = 0; j < 4; j++)
                temp[j] = Element.Elements.None;

            p = new ReplayPiece[2];
            holdp = new ReplayPiece[2];
            PieceQueue = new ReplayPiece[2][];

            for (int k = 0; k < 2; k++)
            {
                Fields[k] = new Square[NUM_ROWS][];
                for (int i = 0; i < NUM_ROWS; i++)
                {
                    Fields[k][i] = new Square[NUM_COLS];
                    for (int j = 0; j < NUM_COLS; j++)
                    {
                        Fields[k][i][j] = new Square(game);
                        Fields[k][i][j].Initialize();
                        // X comes from the row and Y from the column; DrawSquares swaps them back.
                        // With globalScale 1, row 2, column 3 gets UpperLeft (64, 96) and is drawn
                        // 96 across and 64 down.
                        Fields[k][i][j].UpperLeft = new Point(i * (int)(32 * game.globalScale), j * (int)(32 * game.globalScale));
                        Fields[k][i][j].Size = new Vector2(32 * game.globalScale, 32 * game.globalScale);
                    }
                }

                p[k] = new ReplayPiece(game, Piece.Shapes.I, temp, Piece.Jobs.Fall, this.squareDraw);
                p[k].Initialize();
                p[k].IsPlayer2 = k > 0;

                holdp[k] = new ReplayPiece(game, Piece.Shapes.I, temp, Piece.Jobs.Hold, this.squareDraw);
                holdp[k].Initialize();
                holdp[k].IsPlayer2 = k > 0;

                PieceQueue[k] = new ReplayPiece[3];
                for (int i = 0; i < 3; i++)
                {
                    // Update finds a queue slot with (int)job - 2, so the job given to each slot
                    // here has to map back to indexes 0 to 2.
                    PieceQueue[k][i] = new ReplayPiece(game, Piece.Shapes.I, temp, Piece.Jobs.Q1 + i, this.squareDraw);
                    PieceQueue[k][i].Initialize();
                    PieceQueue[k][i].IsPlayer2 = k > 0;
                }
            }
            background = new SimpleSprite(game);
            borderfield1 = new SimpleSprite(game);
            borderfield2 = new SimpleSprite(game);
            borderqueues1 = new SimpleSprite[4];
            borderqueues2 = new SimpleSprite[4];
            borderelements = new SimpleSprite[12];

            background.SourceTexture = game.textureManager.textureContent["painted"];
            background.Initialize();
            // The background covers the full display mode, not just the title-safe area.
            background.Size = new Vector2(graphics.DisplayMode.Width, graphics.DisplayMode.Height);

            borderfield1.SourceTexture = game.textureManager.textureContent["borderfield"];
            borderfield1.Initialize();
            borderfield1.PosX = 0;
            borderfield1.PosY = 0;
            // Field border size at scale 1, multiplied by globalScale like every other layout
            // size.
            borderfield1.Size = new Vector2(332f * game.globalScale, 588f * game.globalScale);
            borderfield1.ColorToUse = Color.Cyan;

            borderfield2.SourceTexture = game.textureManager.textureContent["borderfield"];
            borderfield2.Initialize();
            borderfield2.PosX = game.OffsetX_Player2;
            borderfield2.PosY = 0;
            borderfield2.Size = new Vector2(332f * game.globalScale, 588f * game.globalScale);
            borderfield2.Visible = true;
            borderfield2.ColorToUse = Color.Yellow;

            for (int i = 0; i < 4; i++)
            {
                borderqueues1[i] = new SimpleSprite(game);
                borderqueues1[i].TextureName = "Textures\\Misc\\borderqueue";
                borderqueues1[i].Initialize();
                borderqueues1[i].PosY = i * game.OffsetY_QueueP;
                borderqueues1[i].PosX = game.OffsetX_QueueP;
                borderqueues1[i].Height = 76f * game.globalScale;
                borderqueues1[i].Width = 140 * game.globalScale;
                // The lerp amount is i / 4 - 0.25: -0.25, 0, 0.25 and 0.5 for i = 0 to 3. So slot
                // 1 is pure cyan and slot 3 is halfway to transparent white. Slot 0 is overwritten
                // below.
                borderqueues1[i].ColorToUse = Color.Lerp(Color.Cyan, Color.TransparentWhite, i / 4f - 0.25f);

                borderqueues2[i] = new SimpleSprite(game);
                borderqueues2[i].TextureName = "Textures\\Misc\\borderqueue";
                borderqueues2[i].Initialize();
                borderqueues2[i].PosY = i * game.OffsetY_QueueP;
                borderqueues2[i].PosX = game.OffsetX_Player2QueueP;
                borderqueues2[i].Height = 76f * game.globalScale;
                borderqueues2[i].Width = 140 * game.globalScale;
                borderqueues2[i].Visible = true;
                borderqueues2[i].ColorToUse = Color.Lerp(Color.Yellow, Color.TransparentWhite, i / 4f - 0.25f);
            }

            // The first queue border of each player is drawn red instead of the fading colour.
            borderqueues1[0].ColorToUse = Color.Red;
            borderqueues2[0].ColorToUse = Color.Red;
        }

        /// <summary>
        /// Returns the storage call's result. The objects are rebuilt and the clock is reset before
        /// the data is read.
        /// </summary>
        public bool LoadGame(string name, int slot)
        {
            InitializeObjects();

            TotalMs = 0;

            return game.Storage.GetReplayData(name, slot, ref ReplayField, ref ReplayPieces);
        }

        public void Update(double ElapsedMilliseconds)
        {
            // The end test uses only player one's piece cursor. Once it is reached, the clock
            // stops and neither player is updated again.
            if (PieceLast[0] >= ReplayPieces[0].Length)
            {
                endOfReplay = true;
                return;
            }
            // The clock moves first, so every record stamped before the new time is consumed in
            // this same pass.
            TotalMs += ElapsedMilliseconds;
            for (int pl = 0; pl < 2; pl++)
            {
                // update the field
                FieldStart[pl] = FieldLast[pl];

                // Skips past every snapshot older than the clock, and only the newest one, at
                // FieldLast - 1, is applied. With stamps 100, 200 and 300 and the clock going from
                // 0 to 250, FieldLast becomes 2 and snapshot 1 is shown.
                while (FieldLast[pl] < ReplayField[pl].Length && ReplayField[pl][FieldLast[pl]].TimeStamp < TotalMs)
                {
                    FieldLast[pl]++;
                }

                // The board is rewritten only when at least one new snapshot was consumed in this
                // pass.
                if (FieldLast[pl] > 0 && FieldLast[pl] <= ReplayField[pl].Length && FieldLast[pl] > FieldStart[pl])
                {
                    System.Diagnostics.Trace.WriteLine("FieldLast: " + FieldLast[pl]);

                    for (int i = 0; i < NUM_ROWS; i++)
                    {
                        for (int j = 0; j < NUM_COLS; j++)
                        {
                            // A stored cell gives its element as value % 8 and counts as empty
                            // when the value is above 8. For example, 11 gives element 3 and
                            // empty, and 3 gives element 3 and filled.
                            Fields[pl][i][j].Element = (Element.Elements)((ReplayField[pl][FieldLast[pl] - 1].Field[i * NUM_COLS + j]) % 8);
                            // A random texture variant is picked from those listed for the
                            // element's name, so each applied snapshot can change a cell's look.
                            Fields[pl][i][j].SetNewTexture(Fields[pl][i][j].Element.ToString(), rand.Next(game.textureManager.elementTextureContent[Fields[pl][i][j].Element.ToString()].Length));
                            Fields[pl][i][j].IsEmpty = ReplayField[pl][FieldLast[pl] - 1].Field[i * NUM_COLS + j] > 8;
                            Fields[pl][i][j].UpperLeft = new Point(i * (int)(32 * game.globalScale), j * (int)(32 * game.globalScale));
                        }
                    }

                    // After a new snapshot, queue slots 1 and 2 and the hold piece are hidden
                    // until later records make them visible again. Slot 0 keeps its state.
                    PieceQueue[pl][1].IsInQueueAndActive = false;
                    PieceQueue[pl][2].IsInQueueAndActive = false;
                    holdp[pl].IsInQueueAndActive = false;
                }

                // Keeps the last move code seen this pass, for the trace below.
                int move = -1;
                PieceStart[pl] = PieceLast[pl];
                while (PieceLast[pl] < ReplayPieces[pl].Length && ReplayPieces[pl][PieceLast[pl]].TimeStamp < TotalMs)
                {
                    // JobShapeOrientation packs three values: job = value / 32, shape = (value /
                    // 4) % 8 and orientation = value % 4. For example, 45 gives job 1, shape 3 and
                    // orientation 1.
                    Piece.Jobs curJob = (Piece.Jobs)(ReplayPieces[pl][PieceLast[pl]].JobShapeOrientation / 32);

                    Piece.Shapes curShape = (Piece.Shapes)((ReplayPieces[pl][PieceLast[pl]].JobShapeOrientation / 4) % 8);

                    move = ReplayPieces[pl][PieceLast[pl]].Move;
                    if (curJob != Piece.Jobs.Fall)
                    {
                        // Non-fall records store their code offset by 6. After subtracting, values
                        // below 6 are an element that fills all four cells of a queue piece, 6 and
                        // 7 are hold updates, 8 is a queue piece with explicit elements, and 9
                        // reports an error. For example, a stored 9 becomes element 3.
                        move -= 6;
                        if (move < 6)
                        {
                            Element.Elements queueele = (Element.Elements)move;
                            UpdateQueuePiece(pl, curJob, new Element.Elements[] { queueele, queueele, queueele, queueele }, curShape);

                            // The record's Visible flag decides whether this queue slot is drawn.
                            PieceQueue[pl][(int)curJob - 2].IsInQueueAndActive = ReplayPieces[pl][PieceLast[pl]].Visible;
                        }
                        else
                        {
                            switch (move)
                            {
                                case 6:
                                case 7:
                                    UpdateHoldPiece(pl, ReplayPieces[pl][PieceLast[pl]].Elements, curShape, ReplayPieces[pl][PieceLast[pl]].Visible);
                                    break;
                                case 8:
                                    Element.Elements[] ele2 = new Element.Elements[] { (Element.Elements)ReplayPieces[pl][PieceLast[pl]].Elements[0], (Element.Elements)ReplayPieces[pl][PieceLast[pl]].Elements[1], (Element.Elements)ReplayPieces[pl][PieceLast[pl]].Elements[2], (Element.Elements)ReplayPieces[pl][PieceLast[pl]].Elements[3] };
                                    // update queue
                                    UpdateQueuePiece(pl, curJob, ele2, curShape);
                                    break;
                                case 9:
                                    // error!!!
                                    errorMsg = "Size of clear incorrect!  Move#:" + PieceLast[pl].ToString();
                                    errorMsgTime = 0;
                                    break;
                            }
                        }
                    }
                    else
                    {
                        // Orientation is decoded only for falling-piece records.
                        int orient = ReplayPieces[pl][PieceLast[pl]].JobShapeOrientation % 4;

                        // update normal
                        UpdatePiece(pl, move, ReplayPieces[pl][PieceLast[pl]].Elements, curShape, orient);
                    }
                    // The cursor moves past each record after it is applied, whatever its type.
                    PieceLast[pl]++;
                }
                // The trace runs only when records were consumed and the cursor is still in range,
                // because it reads the next record's timestamp. Any exception from it is caught
                // and ignored.
                try
                {
                    if (PieceLast[pl] < ReplayPieces[pl].Length)
                        System.Diagnostics.Trace.WriteLineIf(PieceLast[pl] - PieceStart[pl] > 0, "move: " + move + " - Count: " + (PieceLast[pl] - PieceStart[pl]) + "  - this max timestep:" + ReplayPieces[pl][PieceLast[pl]].TimeStamp);
                }
                catch { }
            }
        }

        /// <summary>
        /// The piece is reset only when the record's shape or any of its four elements differs from
        /// the current piece. A record for the same piece only moves or rotates it.
        /// </summary>
        private void UpdatePiece(int player, int move, byte[] elements, Piece.Shapes shape, int orientation)
        {
            Element.Elements[] ele = new Element.Elements[] { (Element.Elements)elements[0], (Element.Elements)elements[1], (Element.Elements)elements[2], (Element.Elements)elements[3] };

            // update the element, if needed
            if (shape != p[player].Shape || ele[0] != p[player].ElementEnumNum(0) || ele[1] != p[player].ElementEnumNum(1)
                || ele[2] != p[player].ElementEnumNum(2) || ele[3] != p[player].ElementEnumNum(3))
            {
                p[player].Reset(shape, ele);
            }

            // position the piece
            switch (move)
            {
                case 1:
                    p[player].MovePiece(true);    // left
                    break;
                case 2:
                    p[player].MovePiece(false);    // right
                    break;
                case 3:
                    p[player].MovePiece(false, true);    // down
                    break;
                case 4:
                    p[player].RotatePiece(false);
                    break;
                case 5:
                    p[player].RotatePiece(true);
                    break;
                // Code 0 and any code outside 1 to 5 only writes a trace line.
                default:  // 0  none
                    System.Diagnostics.Trace.WriteLine("bad move: " + move);
                    break;
            }
        }

        /// <summary>
        /// Records whose first element is None or lower are ignored. Otherwise the slot for this
        /// job is reset only when its shape or any element changed.
        /// </summary>
        private void UpdateQueuePiece(int player, Piece.Jobs job, Element.Elements[] raEle, Piece.Shapes shape)
        {
            // the other queues
            if (raEle[0] > Element.Elements.None)
            {
                if (shape != PieceQueue[player][(int)job - 2].Shape || (raEle[0] != PieceQueue[player][(int)job - 2].ElementEnumNum(0)
                    || raEle[1] != PieceQueue[player][(int)job - 2].ElementEnumNum(1) || raEle[2] != PieceQueue[player][(int)job - 2].ElementEnumNum(2)
                    || raEle[3] != PieceQueue[player][(int)job - 2].ElementEnumNum(3)))
                {
                    PieceQueue[player][(int)job - 2].Reset(shape, raEle);
                }
            }
        }
        private void UpdateHoldPiece(int player, byte[] element, Piece.Shapes shape, bool visible)
        {
        }

        /// <summary>
        /// Release is deferred to here: once Dispose has run, the next call frees resources and
        /// draws nothing. Otherwise the order is clear, background, borders in an enlarged
        /// viewport, then squares and pieces, then text.
        /// </summary>
        public void Draw()
        {
            if (disposing) { DisposeReal(); return; }
            graphics.Clear(Color.Black);
            background.Draw();
            Viewport tempview = graphics.Viewport;

            Viewport borderview = new Viewport();
            // Grows the title-safe area by OffsetX_BorderWidth on every side. For example, a
            // 1152-wide safe area with a border of 10 gives a 1172-wide viewport starting 10
            // further left.
            borderview.Width = tempview.TitleSafeArea.Width + game.OffsetX_BorderWidth * 2;
            borderview.Height = tempview.TitleSafeArea.Height + game.OffsetX_BorderWidth * 2;
            borderview.X = tempview.TitleSafeArea.Left - game.OffsetX_BorderWidth;
            borderview.Y = tempview.TitleSafeArea.Top - game.OffsetX_BorderWidth;
            graphics.Viewport = borderview;

            borderfield1.Draw();
            borderfield2.Draw();

            for (int i = 0; i < 4; i++)
            {
                borderqueues1[i].Draw();
                borderqueues2[i].Draw();
            }

            // The viewport has to be restored first, because DrawSquares and DrawGameData take
            // their origin from the current viewport's title-safe area.
            graphics.Viewport = tempview;

            DrawFieldAndPieces();

            DrawGameData();
        }
        /// <summary>
        /// The field squares are only queued, pieces are then drawn, and the queue is flushed last.
        /// Preview and hold pieces are skipped unless they are active and their first element is
        /// not None.
        /// </summary>
        private void DrawFieldAndPieces()
        {
            // add the field to the queue for later processing with a single "draw"
            this.DrawSquares();

            // Draw the pieces
            for (int pl = 0; pl < 2; pl++)
            {
                p[pl].Draw();

                for (int i = 0; i < 3; i++)
                {
                    if (PieceQueue[pl][i].IsInQueueAndActive && PieceQueue[pl][i].ElementEnumNum(0) != Element.Elements.None)
                    {
                        PieceQueue[pl][i].Draw();
                    }
                }
                // draw hold queue element
                if (holdp[pl].IsInQueueAndActive && holdp[pl].ElementEnumNum(0) != Element.Elements.None)
                {
                    holdp[pl].Draw();
                }
            }
            squareDraw.Draw();  // for graphics batch efficiency, do last
        }

        /// <summary>
        /// Screen position swaps the stored coordinates and moves player two right by
        /// OffsetX_Player2. Empty cells and cells whose element is None queue nothing.
        /// </summary>
        internal void DrawSquares()
        {
            Viewport view = graphics.Viewport;
            Viewport rv = new Viewport();
            rv.Width = (int)(32f * game.globalScale);
            rv.Height = (int)(32f * game.globalScale);
            for (int pl = 0; pl < 2; pl++)
            {
                // a odd looking for loop, but it saves starting and stopping the graphics drawing
                // and instead outputs to a queue array to be drawn later all at once.
                for (int i = 0; i < NUM_ROWS; i++)
                {
                    for (int j = 0; j < NUM_COLS; j++)
                    {
                        if (!Fields[pl][i][j].IsEmpty)
                        {
                            rv.X = view.TitleSafeArea.Left + Fields[pl][i][j].UpperLeft.Y + (pl > 0 ? game.OffsetX_Player2 : 0);
                            rv.Y = view.TitleSafeArea.Top + Fields[pl][i][j].UpperLeft.X;

                            graphics.Viewport = rv;
                            if (Fields[pl][i][j].Element != Element.Elements.None)
                            {
                                squareDraw.QueueSquare(Fields[pl][i][j].Element, Fields[pl][i][j].PicIndex, new Vector2(rv.X, rv.Y), false, 0f);
                            }
                        }
                    }
                }
                // Restored after each player so the next player's squares and later drawing start
                // from the caller's viewport.
                graphics.Viewport = view;
            }
        }

        /// <summary>
        /// Positions are relative to the title-safe area plus the queue column offset. Lines are
        /// spaced in steps of 40 or more below top.
        /// </summary>
        protected void DrawGameData()
        {
            // write in some text for now
            int left = graphics.Viewport.TitleSafeArea.Left + game.OffsetX_QueueP;

            int top = graphics.Viewport.TitleSafeArea.Top + game.OffsetY_ElementRow2 + 50;

            int numJoysticks = 0;
            foreach (int n in XBCInput.PlayersList())
            {
                numJoysticks++;
            }

            if (errorMsg != "")
            {
                gameFont.DrawText("" + errorMsg, left + 50, top);
                // Counts Draw calls, not time, so the message disappears after 601 frames whatever
                // the frame rate.
                errorMsgTime++;
                if (errorMsgTime > 600)
                    errorMsg = "";
            }

            gameFont.DrawText("Press Back to exit replay", left, top + 80);
            gameFont.DrawText("Time:", left, top + 120);
            // The clock shown in whole seconds; 65400 ms prints as 65.
            gameFont.DrawText("" + (TotalMs / 1000).ToString("F0"), 60 + left, top + 120);

            if (endOfReplay)
                gameFont.DrawText("End of Replay:", left, top + 60);

            // Progress follows player one's record cursor, not time. With half the records
            // consumed, the line reaches half the outline's length.
            progressBar.CreateLine(new Vector2(10, 0), new Vector2(10, game.OffsetX_QueueWidth * (PieceLast[0] * 0.6f / ReplayPieces[0].Length)));
            // The line and outline share a position, with the title-safe top subtracted from top
            // so the vertical position is relative to the safe area's top.
            progressBar.Position = new Vector2(left, top - graphics.Viewport.TitleSafeArea.Top);
            rect.Position = new Vector2(left, top - graphics.Viewport.TitleSafeArea.Top);
            // A new SpriteBatch is created on every frame that draws the game data, and released.
            SpriteBatch sbatch = new SpriteBatch(graphics);
            // Begin and End enclose both primitives in one batch before it is disposed.
            sbatch.Begin();
            progressBar.RenderLinePrimitive(sbatch);
            rect.RenderSquarePrimitive(sbatch);
            sbatch.End();
            sbatch.Dispose();
        }

        /// <summary>
        /// Releases the font, every board square, each player's falling, hold and three queue
        /// pieces, and the background and border sprites, then drops the board array.
        /// </summary>
        private void DisposeReal()
        {
            if (gameFont != null) gameFont.Dispose();

            for (int ga = 0; ga < 2; ga++)
            {
                for (int i = 0; i < NUM_ROWS; i++)
                {
                    for (int j = 0; j < NUM_COLS; j++)
                    {
                        Fields[ga][i][j].Dispose();
                    }
                }

                p[ga].Dispose();
                holdp[ga].Dispose();
                for (int i = 0; i < 3; i++)
                {
                    PieceQueue[ga][i].Dispose();
                }
            }
            Fields = null;
            background.Dispose();
            borderfield1.Dispose();
            borderfield2.Dispose();
            for (int i = 0; i < 4; i++)
            {
                borderqueues1[i].Dispose();
                borderqueues2[i].Dispose();
            }
        }

        internal void Rewind()
        {
            // Moves the clock back 5000 ms. The loops below then move each cursor back so the next
            // Update re-applies records after the new time.
            TotalMs -= 5000;

            for (int ga = 0; ga < 2; ga++)
            {
                // Both branches that do not break decrement the cursor, so the field cursor ends
                // at 0. The next Update then rescans from the start and shows the newest snapshot
                // older than the rewound clock.
                for (int i = FieldLast[ga] - 1; i >= 0; i--)
                {
                    if (FieldLast[ga] > 0 && ReplayField[ga][i].TimeStamp > TotalMs)
                    {
                        FieldLast[ga]--;
                    }
                    else if (FieldLast[ga] <= 0)
                        break;
                    else
                        FieldLast[ga]--;
                }
                // The piece cursor steps back only over records newer than the clock and stops at
                // the first older one. For example, rewinding from 12000 to 7000 with records at
                // 6500, 8000 and 11000 leaves it pointing at 8000.
                for (int j = PieceLast[ga] - 1; j >= 0; j--)
                {
                    if (PieceLast[ga] > 0 && ReplayPieces[ga][j].TimeStamp > TotalMs)
                    {
                        PieceLast[ga]--;
                    }
                    else
                        break;
                }
            }
        }

        /// <summary>
        /// Set by Update when player one's records run out, and read by DrawGameData to show the
        /// end text.
        /// </summary>
        private bool endOfReplay = false;
        /// <summary>
        /// Set by Dispose and checked at the start of each Draw.
        /// </summary>
        private bool disposing = false;
        /// <summary>
        /// Only the clock moves. The next Update consumes every record up to the new time in one
        /// pass: each piece record in order, but only the newest field snapshot.
        /// </summary>
        internal void FastForward()
        {
            TotalMs += 5000;
        }

        /// <summary>
        /// Puts back the single-player flag saved in Initialize. The resources are freed on the
        /// next Draw, not here.
        /// </summary>
        internal void Dispose()
        {
            game.singlePlayer = savedSinglePlayer;
            disposing = true;
        }
    }
}

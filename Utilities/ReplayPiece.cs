/*
 * Tracks one four-square playing piece for a replay and draws it. rLocations and cLocations hold
 * square 0's grid row and column, and the row and column offsets of squares 1 to 3 from it.
 * SetPieceStartPositions fills them per shape. MovePiece, RotatePiece and Reset change them and
 * then call UpdatePieceScreenPosition, which turns them into pixel corners on each Square. Draw
 * then places one cell-sized viewport per square, offset by player and job, and either queues the
 * square on the shared SquareDraw or lets the square draw itself.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace DorteNia.Utilities
{
    class ReplayPiece
    {
        const int rowc = 0;
        const int colc = 1;
        /// <summary>
        /// Index 0 is the pivot square; its grid position is absolute, while the other three
        /// squares are positioned relative to it.
        /// </summary>
        private DorteNia.GameObjects.Square[] ra4Squares = new DorteNia.GameObjects.Square[4];
        private int[] rLocations = new int[4];
        private int[] cLocations = new int[4];
        private DorteNia.GameObjects.Piece.Shapes shape;
        private DorteNia.GameObjects.Piece.Jobs job;
        private int orientation;
        private bool isPlayer2;
        private bool isInQueueAndActive;
        public bool Paused;
        public bool ChangedColumn;

        SquareDraw squareDraw;
        private Game1 game;

        public DorteNia.GameObjects.Piece.Shapes Shape
        {
            get { return this.shape; }
        }
        public DorteNia.GameObjects.Element.Elements[] ElementEnums
        {
            // Builds a fresh array on each get, so writing into the result does not change the
            // squares' elements.
            get { return
                new DorteNia.GameObjects.Element.Elements[4] {this.ra4Squares[0].Element, 
                    this.ra4Squares[1].Element, this.ra4Squares[2].Element, this.ra4Squares[3].Element}; }
        }
        public DorteNia.GameObjects.Element.Elements ElementEnumNum(int i)
        {
            return this.ra4Squares[i].Element;
        }

        /// <summary>
        /// Returns the live array, not a copy, so a caller's writes move the piece directly, though
        /// the screen corners only follow after UpdatePieceScreenPosition runs.
        /// </summary>
        public int[] rLocs
        {
            get { return rLocations; }
        }
        public int rLoc0
        {
            get { return rLocations[0]; }
            set { rLocations[0] = value; }
        }
        public int[] cLocs
        {
            get { return cLocations; }
        }
        public int cLoc0
        {
            get { return cLocations[0]; }
            set { cLocations[0] = value; }
        }
        public bool IsPlayer2
        {
            get { return isPlayer2; }
            set { isPlayer2 = value; }
        }
        public bool IsInQueueAndActive
        {
            get { return isInQueueAndActive; }
            set { isInQueueAndActive = value; }
        }
        /// <summary>
        /// e must hold at least four elements. job is stored before SetPieceStartPositions because
        /// the start column depends on it. Screen corners are not computed here; they are first set
        /// when Reset, MovePiece or RotatePiece runs.
        /// </summary>
        public ReplayPiece(Game1 g, DorteNia.GameObjects.Piece.Shapes s, DorteNia.GameObjects.Element.Elements[] e, DorteNia.GameObjects.Piece.Jobs j, SquareDraw sd)
        {
            for (int i = 0; i < 4; i++)
            {
                this.ra4Squares[i] = new GameObjects.Square(g);
                this.ra4Squares[i].Element = e[i];
                // Draw only renders squares whose IsEmpty is false, so all four are marked filled.
                this.ra4Squares[i].IsEmpty = false;
                this.ra4Squares[i].Size = new Vector2(32f * g.globalScale, 32f * g.globalScale);
            }
            this.shape = s;
            job = j;
            SetPieceStartPositions(s);
            game = g;
            squareDraw = sd;
        }
        public void Initialize()
        {
            foreach (GameObjects.Square sq in ra4Squares)
            {
                sq.Initialize();
            }
        }
        void SetPieceStartPositions(GameObjects.Piece.Shapes s)
        {
            // Active pieces start at column 4 of the board; every other job starts at column 1
            // inside its small preview area.
            int start;
            if (job == DorteNia.GameObjects.Piece.Jobs.Active)
                start = 4;
            else start = 1;
            switch (s)
            {
                case GameObjects.Piece.Shapes.O:
                    // Offsets are relative to square 0, so O fills rows 0 to 1 and columns start
                    // to start+1.
                    this.rLocations = new int[4] { 0, 1, 0, 1 };
                    this.cLocations = new int[4] { start, 0, 1, 1 };
                    break;
                case GameObjects.Piece.Shapes.L:
                    this.rLocations = new int[4] { 0, 0, 1, 0 };
                    this.cLocations = new int[4] { start, -1, -1, 1 };
                    break;
                case GameObjects.Piece.Shapes.J:
                    this.rLocations = new int[4] { 0, 0, 0, 1 };
                    this.cLocations = new int[4] { start, -1, 1, 1 };
                    break;
                case GameObjects.Piece.Shapes.S:
                    this.rLocations = new int[4] { 0, 1, 1, 0 };
                    this.cLocations = new int[4] { start, 0, -1, 1 };
                    break;
                case GameObjects.Piece.Shapes.Z:
                    this.rLocations = new int[4] { 0, 1, 1, 0 };
                    this.cLocations = new int[4] { start, 0, 1, -1 };
                    break;
                case GameObjects.Piece.Shapes.I:
                    this.rLocations = new int[4] { 0, 0, 0, 0 };
                    this.cLocations = new int[4] { start, -1, 1, 2 };
                    break;
                case GameObjects.Piece.Shapes.T:
                    this.rLocations = new int[4] { 0, 1, 0, 0 };
                    this.cLocations = new int[4] { start, 0, -1, 1 };
                    break;
                // An unknown shape leaves the previous locations untouched.
                default:
                    break;
            }
            
        }
        public void Reset(GameObjects.Piece.Shapes s, DorteNia.GameObjects.Element.Elements[] e)
        {
            // Each square gets a random texture variant, chosen from the number of textures loaded
            // for its element name.
            Random random = new Random();
            for (int i = 0; i < 4; i++)
            {
                this.ra4Squares[i].Element = e[i];
                this.ra4Squares[i].SetNewTexture(e[i].ToString(),
                    random.Next(game.textureManager.elementTextureContent[e[i].ToString()].Length));
            }
            this.shape = s;
            SetPieceStartPositions(s);
            // The locations were just replaced, so the pixel corners must be recomputed, or Draw
            // would use the old shape.
            UpdatePieceScreenPosition();
        }
        public void Update(double ElapsedMilliseconds)
        {
            // Only the active piece advances over time; queued and held pieces stay static.
            if (this.job == DorteNia.GameObjects.Piece.Jobs.Active)
            {
                UpdatePiece(ElapsedMilliseconds);
            }
        }
        void UpdatePiece(double msElapsed)
        {
            
        }
       
        
        /// <summary>
        /// Turns a 2x2 block by handing roles between squares instead of moving cells.
        /// Counterclockwise from r={0,1,0,1}, c={s,0,1,1}: square 0 moves to (1,s), and the offsets
        /// become (0,1), (-1,0) and (-1,1). That covers the same four cells (0..1, s..s+1), so the
        /// block stays in place.
        /// </summary>
        void RotateOPiece(bool right)
        {
            if (!right) //counterclockwise
            {
                int tmp = rLocations[1];
                int tmpc = cLocations[1];
                rLocations[0] += rLocations[1];
                cLocations[0] += cLocations[1];
                rLocations[1] = rLocations[2];
                cLocations[1] = cLocations[2];
                rLocations[2] = -1 * tmp;
                cLocations[2] = -1 * tmpc;
                // Square 3 is diagonal to square 0, so its offset is the sum of the other two
                // offsets.
                rLocations[3] = rLocations[1] + rLocations[2];
                cLocations[3] = cLocations[1] + cLocations[2];
            }
            else //clockwise
            {   int tmp = rLocations[2];
                int tmpc = cLocations[2];
                rLocations[0] += rLocations[2];
                cLocations[0] += cLocations[2];
                rLocations[2] = rLocations[1]; 
                cLocations[2] = cLocations[1];
                rLocations[1] = -1 * tmp; 
                cLocations[1] = -1 * tmpc ;
                rLocations[3] = rLocations[1] + rLocations[2];
                cLocations[3] = cLocations[1] + cLocations[2];
            }
            UpdatePieceScreenPosition();
        }

        /// <summary>
        /// Each square is drawn through its own 32-pixel viewport, scaled by globalScale, placed
        /// inside the title-safe area.
        /// </summary>
        public void Draw()
        {
            Viewport mainVP = game.GraphicsDevice.Viewport;
            Viewport vp = new Viewport();
            vp.Width = (int)(32f * game.globalScale);
            vp.Height = (int)(32f * game.globalScale);
            
            for (int i = 0; i < 4; i++)
            {
                if (ra4Squares[i].IsEmpty == false) //rendering
                {
                    int offsetx = mainVP.TitleSafeArea.Left;
                        // Player 2 uses separate horizontal offsets for the active piece and for
                        // previews. Player 1's active piece sits at the left edge, and player 1's
                        // non-active pieces, Hold included, shift right by OffsetX_QueueP.
                        if (isPlayer2)
                        {
                            if (job == DorteNia.GameObjects.Piece.Jobs.Active)
                                offsetx += game.OffsetX_Player2;
                            else
                                offsetx += game.OffsetX_Player2QueueP;
                        }
                        else if (job != DorteNia.GameObjects.Piece.Jobs.Active)
                            offsetx += game.OffsetX_QueueP;
                        // UpperLeft stores the row-based value in X and the column-based value in
                        // Y, so they are swapped here: column gives screen X, row gives screen Y.
                        vp.X = offsetx
                        + this.ra4Squares[i].UpperLeft.Y;

                        // Active and Hold have no vertical queue offset. Other jobs start one
                        // queue step down; Q2 adds one more step (two in total) and Q3 adds two
                        // more (three in total).
                        int offsety = this.job == DorteNia.GameObjects.Piece.Jobs.Active || job == DorteNia.GameObjects.Piece.Jobs.Hold ? 0 : game.OffsetY_QueueP;
                        offsety += job == DorteNia.GameObjects.Piece.Jobs.Q2 ? this.game.OffsetY_QueueP
                                    : job == DorteNia.GameObjects.Piece.Jobs.Q3 ? this.game.OffsetY_QueueP * 2
                                    : 0;
                        vp.Y = mainVP.TitleSafeArea.Top + offsety + this.ra4Squares[i].UpperLeft.X;

                        game.GraphicsDevice.Viewport = vp;

                        // When a batch drawer exists, real elements are queued with the viewport's
                        // corner and drawn later. Otherwise, and for None elements, the square
                        // draws immediately into the viewport just set.
                        if (squareDraw != null && this.ra4Squares[i].Element != DorteNia.GameObjects.Element.Elements.None)
                        {
                            squareDraw.QueueSquare(this.ra4Squares[i].Element, this.ra4Squares[i].PicIndex,
                                new Vector2((float)vp.X, (float)vp.Y), false, 0.0f);
                        }
                        else
                        {
                            this.ra4Squares[i].Draw();
                        }
                }
            }
            // Restoring the full viewport matters because later drawing would otherwise be clipped
            // to the last square's cell.
            game.GraphicsDevice.Viewport = mainVP; //restore old viewport to rest of program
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
                // Square 0 uses its absolute position, and the others add their offset to it.
                // Example with globalScale 1 and an active T (r={0,1,0,0}, c={4,0,-1,1}): square 1
                // is row 1, column 4, giving UpperLeft (32, 128).
                this.ra4Squares[i].UpperLeft = new Point((this.rLocations[0] + (i > 0 ? this.rLocations[i] : 0)) * (int)(32f * game.globalScale), (this.cLocations[0] + (i > 0 ? this.cLocations[i] : 0)) * (int)(32f * game.globalScale));
            }
        }

        /// <summary>
        /// Moves only the pivot; the other squares follow because they are stored as offsets. Down
        /// takes priority over right, and neither flag set means one column left.
        /// </summary>
        internal void MovePiece(bool down, bool right)
        {
            if (down)
                rLocations[0]++;
            else if (right)
                cLocations[0]++;
            else
                cLocations[0]--;
            UpdatePieceScreenPosition();
        }

        /// <summary>
        /// Square 0 is the pivot and is never changed. Turning right maps offset (r,c) to (c,-r),
        /// so (0,1) becomes (1,0), then (0,-1). Turning left maps (r,c) to (-c,r). No bounds or
        /// collision check happens here.
        /// </summary>
        internal void RotatePiece(bool right)
        {
            for (int i = 1; i < 4; i++)
            {
                if (right)
                {
                    int tmp = rLocations[i];
                    rLocations[i] = cLocations[i];
                    cLocations[i] = -1 * tmp;
                }
                else
                {
                    int tmp = rLocations[i];
                    rLocations[i] = -1 * cLocations[i];
                    cLocations[i] = tmp;
                }
            }
            UpdatePieceScreenPosition();
        }
    }
}

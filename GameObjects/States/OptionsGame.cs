/*
 * Runs an attract-style loop of the title menu. A falling piece cycles through the title options
 * and stacks up rows of held pieces; when a stack is complete it flashes and clears. Update()
 * advances a shared millisecond timer (clearTime). That timer moves optionPiece down one row per
 * tick. When the piece reaches the landing row for the current option, Update() moves to the next
 * option, resets the timer and reloads the stacked pieces. Draw() picks which stacked pieces and
 * expanding circles to show from the current option and the same timer. Initialize must run before
 * Update or Draw because the pieces are created there.
 */
#region Directives
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using DorteNia.Utilities;

#endregion
namespace DorteNia.GameObjects.States
{
    public class OptionsGame : IGameObject
    {
        private Game1 game;
        private GraphicsDevice graphics;
        /// <summary>
        /// Holds the option seen on the previous Update; comparing it with currentOption is how an
        /// option change is detected and handled only once.
        /// </summary>
        private Menu.TitleOptions prevOption;
        /// <summary>
        /// Advanced only by Update and wrapped from past Exit back to Single; Draw chooses what to
        /// render from it.
        /// </summary>
        public Menu.TitleOptions currentOption;
        /// <summary>
        /// The piece that falls; its elements are reloaded for each option and its row rLoc0 is
        /// counted up by the fall tick.
        /// </summary>
        private Piece optionPiece;
        /// <summary>
        /// Stacked rows filled in turn: bottom at row 14, middle at 13, third at 12, top at 11,
        /// each loaded with the elements the falling piece carried for the previous option.
        /// </summary>
        private Piece bottomPiece, middlePiece, thirdPiece, topPiece;

        /// <summary>
        /// Created only by Initialize(GraphicsDevice); it is the only thing Dispose releases.
        /// </summary>
        private SpriteBatch batch;
        /// <summary>
        /// Circles for the clear effect; they build up during the first 2000 ms after a change and
        /// are emptied on every option change.
        /// </summary>
        private List<BasicPrimitives> primatives;
        /// <summary>
        /// Milliseconds since the last option change; it drives the fall tick, the circle flicker,
        /// circle size and colour, and whether cleared rows are still drawn.
        /// </summary>
        private double clearTime;
        /// <summary>
        /// Only stores the game; no pieces exist until one of the Initialize overloads runs.
        /// </summary>
        public OptionsGame(Game1 g)
        {
            game = g;
        }

        public void Initialize()
        {
            graphics = null;
            IGameComponent comp = game.Components[0];
            currentOption = Menu.TitleOptions.Single;
            prevOption = Menu.TitleOptions.Single;
            // Starting at 3000, which is past the 2000 ms window, means no clear effect is drawn
            // or generated before the first option change.
            clearTime = 3000;
            primatives = new List<BasicPrimitives>();
            InitializeObjects();
        }
        /// <summary>
        /// The overload to use when Draw will render circles, since it creates the SpriteBatch that
        /// Draw begins and ends.
        /// </summary>
        public void Initialize(GraphicsDevice gd)
        {
            graphics = gd;
            currentOption = Menu.TitleOptions.Single;
            prevOption = Menu.TitleOptions.Single;

            clearTime = 3000;
            primatives = new List<BasicPrimitives>();
            batch = new SpriteBatch(graphics);
            InitializeObjects();
        }

        /// <summary>
        /// Each call runs three steps in order: add clear-effect circles, advance the falling
        /// piece, then handle an option change. Because the change handling comes last, it zeroes
        /// the timer, so circles for the new option start on the following call.
        /// </summary>
        public void Update(double ElapsedMilliseconds)
        {
            clearTime += ElapsedMilliseconds;
            // Circles are added only during the first 2000 ms after an option change, the same
            // window in which Draw shows the cleared rows.
            if (clearTime < 2000)
            {
                // Adds circles only on calls where clearTime lies in the first half of a 30 ms
                // period, which gives a flicker. For example, 1005 % 30 = 15 adds nothing, while
                // 1020 % 30 = 0 adds circles.
                if ((clearTime % 30) < 15)
                {
                    // Reaching Options means the stack of three from Single, TwoPlayer and
                    // XBoxLive is complete, so circles go on the bottom, middle and third rows;
                    // the Single branch below covers the full four-row stack.
                    if (currentOption == Menu.TitleOptions.Options)
                    {
                        for (int i = 0; i < 4; i++)
                        {
                            BasicPrimitives prim = new BasicPrimitives(graphics, 1.0f);
                            prim.CreateCircle((float)clearTime / 40f, 64);
                            // Cell centre in pixels is (0.5 + column) * 32 from the title-safe
                            // left edge plus OffsetX_QueueP, and likewise for the row from the
                            // top. For example, cLocs[0] = 3 and cLocs[2] = 1 give column 4, which
                            // is 4.5 * 32 = 144 px to the right.
                            prim.Position = new Vector2(graphics.Viewport.TitleSafeArea.Left + game.OffsetX_QueueP + (0.5f + bottomPiece.cLocs[0] + (i > 0 ? bottomPiece.cLocs[i] : 0)) * 32.0f,
                               graphics.Viewport.TitleSafeArea.Top + (0.5f + bottomPiece.rLocs[0] + (i > 0 ? bottomPiece.rLocs[i] : 0)) * 32.0f);
                            // Colour moves from red toward BlanchedAlmond and fades toward
                            // transparent black as time passes. At clearTime 1000 both blend
                            // amounts are 0.5, and the radius passed above is 1000 / 40 = 25.
                            prim.Colour = Color.Lerp(Color.Lerp(Color.Red, Color.BlanchedAlmond, (float)clearTime / 2500f + 0.1f), Color.TransparentBlack, (float)(clearTime / 2000f));
                            primatives.Add(prim);

                            BasicPrimitives prim2 = new BasicPrimitives(graphics, 1.0f);
                            prim2.CreateCircle((float)clearTime / 40f, 64);
                            prim2.Position = new Vector2(graphics.Viewport.TitleSafeArea.Left + game.OffsetX_QueueP + (0.5f + middlePiece.cLocs[0] + (i > 0 ? middlePiece.cLocs[i] : 0)) * 32.0f,
                               graphics.Viewport.TitleSafeArea.Top + (0.5f + middlePiece.rLocs[0] + (i > 0 ? middlePiece.rLocs[i] : 0)) * 32.0f);
                            prim2.Colour = Color.Lerp(Color.Lerp(Color.Red, Color.BlanchedAlmond, (float)clearTime / 2500f + 0.1f), Color.TransparentBlack, (float)(clearTime / 2000f));
                            primatives.Add(prim2);

                            BasicPrimitives prim3 = new BasicPrimitives(graphics, 1.0f);
                            prim3.CreateCircle((float)clearTime / 40f, 64);
                            prim3.Position = new Vector2(graphics.Viewport.TitleSafeArea.Left + game.OffsetX_QueueP + (0.5f + thirdPiece.cLocs[0] + (i > 0 ? thirdPiece.cLocs[i] : 0)) * 32.0f,
                               graphics.Viewport.TitleSafeArea.Top + (0.5f + thirdPiece.rLocs[0] + (i > 0 ? thirdPiece.rLocs[i] : 0)) * 32.0f);
                            prim3.Colour = Color.Lerp(Color.Lerp(Color.Red, Color.BlanchedAlmond, (float)clearTime / 2500f + 0.1f), Color.TransparentBlack, (float)(clearTime / 2000f));
                            primatives.Add(prim3);
                        }
                    }
                    else if (currentOption == Menu.TitleOptions.Single)
                    {
                        // Same cell-centre and colour arithmetic as the Options branch, with the
                        // top row included because this state follows the fourth piece landing.
                        for (int i = 0; i < 4; i++)
                        {
                            BasicPrimitives prim = new BasicPrimitives(graphics, 1.0f);
                            prim.CreateCircle((float)clearTime / 40f, 64);
                            prim.Position = new Vector2(graphics.Viewport.TitleSafeArea.Left + game.OffsetX_QueueP + (0.5f + bottomPiece.cLocs[0] + (i > 0 ? bottomPiece.cLocs[i] : 0)) * 32.0f,
                               graphics.Viewport.TitleSafeArea.Top + (0.5f + bottomPiece.rLocs[0] + (i > 0 ? bottomPiece.rLocs[i] : 0)) * 32.0f);
                            prim.Colour = Color.Lerp(Color.Lerp(Color.Red, Color.BlanchedAlmond, (float)clearTime / 2500f + 0.1f), Color.TransparentBlack, (float)(clearTime / 2000f));
                            primatives.Add(prim);

                            BasicPrimitives prim2 = new BasicPrimitives(graphics, 1.0f);
                            prim2.CreateCircle((float)clearTime / 40f, 64);
                            prim2.Position = new Vector2(graphics.Viewport.TitleSafeArea.Left + game.OffsetX_QueueP + (0.5f + middlePiece.cLocs[0] + (i > 0 ? middlePiece.cLocs[i] : 0)) * 32.0f,
                               graphics.Viewport.TitleSafeArea.Top + (0.5f + middlePiece.rLocs[0] + (i > 0 ? middlePiece.rLocs[i] : 0)) * 32.0f);
                            prim2.Colour = Color.Lerp(Color.Lerp(Color.Red, Color.BlanchedAlmond, (float)clearTime / 2500f + 0.1f), Color.TransparentBlack, (float)(clearTime / 2000f));
                            primatives.Add(prim2);

                            BasicPrimitives prim3 = new BasicPrimitives(graphics, 1.0f);
                            prim3.CreateCircle((float)clearTime / 40f, 64);
                            prim3.Position = new Vector2(graphics.Viewport.TitleSafeArea.Left + game.OffsetX_QueueP + (0.5f + thirdPiece.cLocs[0] + (i > 0 ? thirdPiece.cLocs[i] : 0)) * 32.0f,
                               graphics.Viewport.TitleSafeArea.Top + (0.5f + thirdPiece.rLocs[0] + (i > 0 ? thirdPiece.rLocs[i] : 0)) * 32.0f);
                            prim3.Colour = Color.Lerp(Color.Lerp(Color.Red, Color.BlanchedAlmond, (float)clearTime / 2500f + 0.1f), Color.TransparentBlack, (float)(clearTime / 2000f));
                            primatives.Add(prim3);

                            BasicPrimitives prim4 = new BasicPrimitives(graphics, 1.0f);
                            prim4.CreateCircle((float)clearTime / 40f, 64);
                            prim4.Position = new Vector2(graphics.Viewport.TitleSafeArea.Left + game.OffsetX_QueueP + (0.5f + topPiece.cLocs[0] + (i > 0 ? topPiece.cLocs[i] : 0)) * 32.0f,
                               graphics.Viewport.TitleSafeArea.Top + (0.5f + topPiece.rLocs[0] + (i > 0 ? topPiece.rLocs[i] : 0)) * 32.0f);
                            prim4.Colour = Color.Lerp(Color.Lerp(Color.Red, Color.BlanchedAlmond, (float)clearTime / 2500f + 0.1f), Color.TransparentBlack, (float)(clearTime / 2000f));
                            primatives.Add(prim4);
                        }
                    }
                }
            }
            // Fall tick: fires on calls where clearTime is within the first 15 ms of an 800 ms
            // period. For example, 1605 % 800 = 5 ticks, while 1620 % 800 = 20 does not.
            if ((clearTime % 800) < 15)
            {
                optionPiece.rLoc0 += 1;
                // Each option has its own landing row: 15, 14, 13, 15, 14, 13, 12 from Single to
                // Exit. Reaching it puts the piece back at row 0 and moves to the next option,
                // whose change is handled later in this call.
                switch (currentOption)
                {
                    case Menu.TitleOptions.Single:
                        if (optionPiece.rLoc0 == 15)
                        {
                            optionPiece.rLoc0 = 0;
                            currentOption += 1;
                        }
                        // Called after rLoc0 changes so the piece's drawn position follows its new
                        // row.
                        optionPiece.UpdatePieceScreenPosition();
                        break;
                    case Menu.TitleOptions.TwoPlayer:
                        if (optionPiece.rLoc0 == 14)
                        {
                            optionPiece.rLoc0 = 0;
                            currentOption += 1;
                        }
                        optionPiece.UpdatePieceScreenPosition();
                        break;
                    case Menu.TitleOptions.XBoxLive:
                        if (optionPiece.rLoc0 == 13)
                        {
                            optionPiece.rLoc0 = 0;
                            currentOption += 1;
                        }
                        optionPiece.UpdatePieceScreenPosition();
                        break;
                    case Menu.TitleOptions.Options:
                        if (optionPiece.rLoc0 == 15)
                        {
                            optionPiece.rLoc0 = 0;
                            currentOption += 1;
                        }
                        optionPiece.UpdatePieceScreenPosition();
                        break;
                    case Menu.TitleOptions.Feats:
                        if (optionPiece.rLoc0 == 14)
                        {
                            optionPiece.rLoc0 = 0;
                            currentOption += 1;
                        }
                        optionPiece.UpdatePieceScreenPosition();
                        break;
                    case Menu.TitleOptions.Credits:
                        if (optionPiece.rLoc0 == 13)
                        {
                            optionPiece.rLoc0 = 0;
                            currentOption += 1;
                        }
                        optionPiece.UpdatePieceScreenPosition();
                        break;
                    case Menu.TitleOptions.Exit:
                        if (optionPiece.rLoc0 == 12)
                        {
                            optionPiece.rLoc0 = 0;
                            currentOption += 1;
                        }
                        optionPiece.UpdatePieceScreenPosition();
                        break;
                }

                // Incrementing past Exit leaves the enum range, so the cycle restarts at Single.
                if (currentOption > Menu.TitleOptions.Exit)
                {
                    currentOption = Menu.TitleOptions.Single;
                }
            }
            // Runs once per change. It zeroes the timer, drops the old circles, gives the falling
            // piece its new elements, and places one stacked row holding the elements that just
            // landed.
            if (prevOption != currentOption)
            {
                prevOption = currentOption;
                clearTime = 0;
                primatives.Clear();
                switch (currentOption)
                {
                    case Menu.TitleOptions.Single:
                        // Entering Single follows Exit landing at row 12, so topPiece takes Exit's
                        // elements at row 11, the last row of the four-row stack.
                        optionPiece.Reset(Piece.Shapes.I, new Element.Elements[] { Element.Elements.bo, Element.Elements.bs, Element.Elements.bl, Element.Elements.bo });
                        topPiece.Reset(Piece.Shapes.I, new Element.Elements[] { Element.Elements.bx, Element.Elements.be, Element.Elements.bi, Element.Elements.bt });
                        topPiece.rLoc0 = 11;
                        topPiece.UpdatePieceScreenPosition();
                        break;
                    case Menu.TitleOptions.TwoPlayer:
                        // After Single landed, bottomPiece takes Single's elements at row 14.
                        // Options through Exit repeat this pattern into the bottom, middle and
                        // third rows.
                        optionPiece.Reset(Piece.Shapes.I, new Element.Elements[] { Element.Elements.bp, Element.Elements.btwo, Element.Elements.bdash, Element.Elements.bl });
                        bottomPiece.Reset(Piece.Shapes.I, new Element.Elements[] { Element.Elements.bo, Element.Elements.bs, Element.Elements.bl, Element.Elements.bo });
                        bottomPiece.rLoc0 = 14;
                        bottomPiece.UpdatePieceScreenPosition();
                        break;
                    case Menu.TitleOptions.XBoxLive:
                        optionPiece.Reset(Piece.Shapes.I, new Element.Elements[] { Element.Elements.bp, Element.Elements.btwo, Element.Elements.bdash, Element.Elements.bx });
                        middlePiece.Reset(Piece.Shapes.I, new Element.Elements[] { Element.Elements.bp, Element.Elements.btwo, Element.Elements.bdash, Element.Elements.bl });
                        middlePiece.rLoc0 = 13;
                        middlePiece.UpdatePieceScreenPosition();
                        break;
                    case Menu.TitleOptions.Options:
                        optionPiece.Reset(Piece.Shapes.I, new Element.Elements[] { Element.Elements.bp, Element.Elements.bo, Element.Elements.bt, Element.Elements.bn });
                        thirdPiece.Reset(Piece.Shapes.I, new Element.Elements[] { Element.Elements.bp, Element.Elements.btwo, Element.Elements.bdash, Element.Elements.bx });
                        thirdPiece.rLoc0 = 12;
                        thirdPiece.UpdatePieceScreenPosition();
                        break;
                    case Menu.TitleOptions.Feats:
                        optionPiece.Reset(Piece.Shapes.I, new Element.Elements[] { Element.Elements.be, Element.Elements.bf, Element.Elements.ba, Element.Elements.bt });
                        bottomPiece.Reset(Piece.Shapes.I, new Element.Elements[] { Element.Elements.bp, Element.Elements.bo, Element.Elements.bt, Element.Elements.bn });
                        bottomPiece.rLoc0 = 14;
                        bottomPiece.UpdatePieceScreenPosition();
                        break;
                    case Menu.TitleOptions.Credits:
                        optionPiece.Reset(Piece.Shapes.I, new Element.Elements[] { Element.Elements.br, Element.Elements.bc, Element.Elements.bd, Element.Elements.bt });
                        middlePiece.Reset(Piece.Shapes.I, new Element.Elements[] { Element.Elements.be, Element.Elements.bf, Element.Elements.ba, Element.Elements.bt });
                        middlePiece.rLoc0 = 13;
                        middlePiece.UpdatePieceScreenPosition();
                        break;
                    case Menu.TitleOptions.Exit:
                        optionPiece.Reset(Piece.Shapes.I, new Element.Elements[] { Element.Elements.bx, Element.Elements.be, Element.Elements.bi, Element.Elements.bt });
                        thirdPiece.Reset(Piece.Shapes.I, new Element.Elements[] { Element.Elements.br, Element.Elements.bc, Element.Elements.bd, Element.Elements.bt });
                        thirdPiece.rLoc0 = 12;
                        thirdPiece.UpdatePieceScreenPosition();
                        break;
                }
            }
        }

        /// <summary>
        /// Renders optionPiece and then whatever part of the stack belongs to the current option.
        /// While a change is in progress, the rows that have just been cleared are drawn only for
        /// the first 2000 ms along with their circles.
        /// </summary>
        public void Draw()
        {
            // Pieces are drawn with game.singlePlayer set to false; the caller's value is restored
            // at the end so the change does not outlast Draw.
            bool sp = game.singlePlayer;
            game.singlePlayer = false;
            optionPiece.Draw();
            switch (currentOption)
            {
                case Menu.TitleOptions.Single:
                    // Once 2000 ms have passed, the cleared four-row stack and its circles are no
                    // longer drawn, leaving only the falling piece.
                    if (clearTime < 2000)
                    {
                        batch.Begin();
                        foreach (BasicPrimitives p in primatives)
                        {
                            p.RenderRoundPrimitive(batch);
                        }
                        batch.End();
                        topPiece.Draw();
                        thirdPiece.Draw();
                        middlePiece.Draw();
                        bottomPiece.Draw();
                    }
                    break;
                // A single stacked row exists here; the following cases add one drawn row per
                // landed piece.
                case Menu.TitleOptions.TwoPlayer:
                    bottomPiece.Draw();
                    break;
                case Menu.TitleOptions.XBoxLive:
                    middlePiece.Draw();
                    bottomPiece.Draw();
                    break;
                case Menu.TitleOptions.Options:
                    // Same timed clear as Single, but for the three-row stack.
                    if (clearTime < 2000)
                    {
                        batch.Begin();
                        foreach (BasicPrimitives p in primatives)
                        {
                            p.RenderRoundPrimitive(batch);
                        }
                        batch.End();
                        thirdPiece.Draw();
                        middlePiece.Draw();
                        bottomPiece.Draw();
                    }
                    break;
                case Menu.TitleOptions.Feats:
                    bottomPiece.Draw();
                    break;
                case Menu.TitleOptions.Credits:
                    middlePiece.Draw();
                    bottomPiece.Draw();
                    break;
                case Menu.TitleOptions.Exit:
                    thirdPiece.Draw();
                    middlePiece.Draw();
                    bottomPiece.Draw();
                    break;
            }
            game.singlePlayer = sp;
        }

        /// <summary>
        /// Releases only the SpriteBatch; when the parameterless Initialize was used, batch stays
        /// null and nothing is disposed.
        /// </summary>
        public void Dispose()
        {
            if (batch != null) batch.Dispose();
        }
        
        private void InitializeObjects()
        {
            optionPiece = new Piece(game, Piece.Shapes.I,
               new Element.Elements[] { Element.Elements.bo, Element.Elements.bs, Element.Elements.bl, Element.Elements.bo },
               null, Piece.Jobs.Hold, null);
            bottomPiece = new Piece(game, Piece.Shapes.I,
                   new Element.Elements[] { Element.Elements.bo, Element.Elements.bs, Element.Elements.bl, Element.Elements.bo },
                   null, Piece.Jobs.Hold, null);
            middlePiece = new Piece(game, Piece.Shapes.I,
               new Element.Elements[] { Element.Elements.Acid, Element.Elements.Acid, Element.Elements.Acid, Element.Elements.Acid },
               null, Piece.Jobs.Hold, null);
            thirdPiece = new Piece(game, Piece.Shapes.I,
               new Element.Elements[] { Element.Elements.Acid, Element.Elements.Acid, Element.Elements.Acid, Element.Elements.Acid },
               null, Piece.Jobs.Hold, null);
            topPiece = new Piece(game, Piece.Shapes.I,
               new Element.Elements[] { Element.Elements.Acid, Element.Elements.Acid, Element.Elements.Acid, Element.Elements.Acid },
               null, Piece.Jobs.Hold, null);
            optionPiece.Initialize();
            bottomPiece.Initialize();
            middlePiece.Initialize();
            thirdPiece.Initialize();
            topPiece.Initialize();
        }
    }
}

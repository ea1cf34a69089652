using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace DorteNia.GameObjects
{
    /// <summary>
    /// Represents a simple sprite, optionally based on an 2D texture.
    /// </summary>
    public class SimpleSprite : IGameObject
    {
        private Microsoft.Xna.Framework.Color clColor;
        private Microsoft.Xna.Framework.Rectangle sourceRect, collisionRect;

        /// <summary>
        /// Source rectangle that is used to draw the sprite.
        /// </summary>
        public Microsoft.Xna.Framework.Rectangle SourceRectangle {
            get { return sourceRect; }
            set { sourceRect = value;}
        }

        /// <summary>
        /// Position for collision detection, relative to location.
        /// </summary>
        public Microsoft.Xna.Framework.Rectangle CollisionRectangle {
            get {
                // Position is truncated toward zero by the int cast, so a sprite at -0.5 yields x
                // of collisionRect.Left, not one less.
                int x = (int) pos.X + collisionRect.Left;
                int y = (int) pos.Y + collisionRect.Top;
                return new Microsoft.Xna.Framework.Rectangle(x, y, collisionRect.Width, collisionRect.Height); }
                // The value set here is an offset box relative to pos; the getter adds pos, so
                // reading back does not return what was set once pos is nonzero.
                set { collisionRect = value; }
        }

        /// <summary>
        /// Size of the sprite.
        /// </summary>
        public Vector2 Size
        {
            get { return size; }
            set { size = value;
                  AdjustScaling(); } // sets the scale factor
        }

        /// <summary>
        /// Scale factor applied during drawing.
        /// </summary>
        public float Scale
        {
            get { return scale; }
            // Setting Scale overwrites scaleV with a uniform factor, discarding any stretch from
            // Size, Width or Height; whichever is set last wins.
            set { scale = value; scaleV = new Vector2(scale, scale); }
        }

        /// <summary>
        /// Width of the sprite.
        /// </summary>
        public float Width
        {
            get { return size.X; }
            set { size.X = value;
                  AdjustScaling(); } // sets the scale factor
        }

        /// <summary>
        /// Height of the sprite.
        /// </summary>
        public float Height
        {
            get { return size.Y; }
            set { size.Y = value;
                  AdjustScaling(); } // sets the scale factor
        }

        /// <summary>
        /// Position of the sprite in 2D.
        /// </summary>
        public float PosX
        {
            get { return pos.X; }
            set { pos.X = value; }
        }

        /// <summary>
        /// Position of the sprite in 2D.
        /// </summary>
        public float PosY
        {
            get { return pos.Y; }
            set { pos.Y = value; }
        }

        /// <summary>
        /// Velocity of the sprite in 2D.
        /// </summary>
        public float VelocityX
        {
            get { return velocity.X; }
            set { velocity.X = value; }
        }

        /// <summary>
        /// Velocity of the sprite in 2D.
        /// </summary>
        public float VelocityY
        {
            get { return velocity.Y; }
            set { velocity.Y = value; }
        }


        /// <summary>
        /// Velocity of scaling.
        /// </summary>
        public float VelocityZ
        {
            get { return velocity.Z; }
            set { velocity.Z = value; }
        }

        private float rotVelZ, rotAngleZ;

        /// <summary>
        /// Velocity of rotation around z axis.
        /// </summary>
        public float VelocityRotationAroundZ
        {
            get { return rotVelZ; }
            set { rotVelZ = value; }
        }

        /// <summary>
        /// Sprite rotation in radians.
        /// </summary>
        public float RotationAroundZ
        {
            get { return rotAngleZ; }
            set { rotAngleZ = value; }
        }

        /// <summary>
        /// Computes relative shift of origin defined by location of Center
        /// located relative to the upper left.
        /// </summary>
        public Microsoft.Xna.Framework.Vector2 Center
        {
            get { return center; }
            set { center = value; }
        }

        /// <summary>
        /// Determines whether or not a sprite is displayed.
        /// </summary>
        public bool Visible {
            get { return bVisible; }
            set { bVisible = value; }
        }

        /// <summary>
        /// Base name of a texture in content directory. Work with method
        /// LoadTexture to load.
        /// </summary>
        public string TextureName {
            get { return sTextureName; }
            set { sTextureName = value; }
        }

        /// <summary>
        /// Texture for animation.
        /// </summary>
        public Microsoft.Xna.Framework.Graphics.Texture2D SourceTexture {
            get { return tex; }
            set { tex = value; }
        }

        /// <summary>
        /// Tint multiplied into the texture colours; White leaves them unchanged.
        /// </summary>
        public Microsoft.Xna.Framework.Color ColorToUse {
            get { return clColor; }
            set { clColor = value; }
        }

        /// <summary>
        /// Adjust the scaling factor
        /// </summary>
        private void AdjustScaling() // modifies ScaleV
        {
            // Stretch factors are size over source size per axis, e.g. a 64-pixel-wide source
            // drawn at Width 128 gives 2.0. A zero-sized sourceRect before Initialize gives a
            // division by zero (infinity or NaN as floats).
            float lenX = 1.0f;
            if (size.X != sourceRect.Width)
                lenX = size.X / sourceRect.Width;
              // sets the default
            float lenY = 1.0f;
            if (size.Y != sourceRect.Height)
                lenY = size.Y / sourceRect.Height;
                  // sets the default

            // overwrites the defaults if scaling needed
            scaleV = new Vector2(lenX, lenY);
        }

        /// <summary>
        /// Pointer to graphics environment.
        /// </summary>
        private Game1 game;
        /// <summary>
        /// Pointer to content manager.
        /// </summary>
        private Microsoft.Xna.Framework.Content.ContentManager content;
        /// <summary>
        /// Base name of a texture in content directory. Work with method
        /// LoadTexture to load.
        /// </summary>
        private string sTextureName = string.Empty;
        /// <summary>
        /// Texture for animation.
        /// </summary>
        private Microsoft.Xna.Framework.Graphics.Texture2D tex = null;
        /// <summary>
        /// Sprite for batch rendering
        /// </summary>
        private Microsoft.Xna.Framework.Graphics.SpriteBatch spriteBatch = null;
        /// <summary>
        /// Determines if the sprite is disposing.
        /// </summary>
        private bool disposing;
        /// <summary>
        /// Whether the sprite is shown or hidden.
        /// </summary>
        private bool bVisible;
        /// <summary>
        /// Whether the remove the transparent pixels.
        /// </summary>
        private bool bUseTransparency;
        /// <summary>
        /// Size of texture.
        /// </summary>
        private Vector2 size;
        /// <summary>
        /// Position of sprite in 2D.
        /// </summary>
        private Vector2 pos;
        /// <summary>
        /// defines relative displacement of origin of sprite. (-0.5 * width, -0.5*height);
        /// </summary>
        private Vector2 center;
        /// <summary>
        /// Velocity in 3D space.
        /// </summary>
        private Vector3 velocity;
        /// <summary>
        /// Stretches the sprite along x and y direction
        /// </summary>
        private Vector2 scaleV;
        /// <summary>
        /// Scaling factor, uniformly to all directions
        /// </summary>
        private float scale;

        /// <summary>
        /// Constructor for a simple sprite class.
        /// </summary>
        /// <param name="g">Graphics context.</param>
        public SimpleSprite(Game1 g)
        {
            bVisible = true;
            bUseTransparency = true;
            clColor = Microsoft.Xna.Framework.Color.White; // unmodified
            scale = 1.0f;
            rotVelZ = 0.0f; // there is no rotation by default
            rotAngleZ = 0.0f; // no rotational angle by default
            game = g;
            content = game.Content;
        }

        /// <summary>
        /// Handles initialization after construction. LoadTexture
        /// used to bind an image to a sprite.
        /// </summary>
        public void Initialize()
        {
            // With a texture already assigned, the name is not needed; without both there is
            // nothing to load, and spriteBatch stays null, so every Draw method either returns early
            // or, for DrawFlip and DrawRotate, fails on the null batch.
            if (tex == null) // no need to check for texture name
            {
                if (sTextureName == null || sTextureName == string.Empty)
                    return;
            }

            spriteBatch = new SpriteBatch(this.game.GraphicsDevice);

            // size in pixels of the graphic displayed as a sprite
            pos = new Vector2(0.0f, 0.0f);

            // loads the texture and keeps a pointer to it
            if( tex == null ) // there was no internal allocation for the texture
                tex = content.Load<Microsoft.Xna.Framework.Graphics.Texture2D>(sTextureName);

            // sets the source rectangle, the part of the texture to be displayed
            // tex.Width and tex.Height can be used to size the box itself
            sourceRect = new Rectangle(0, 0, tex.Width, tex.Height);
            // sets the size of the texture
            size = new Vector2(tex.Width, tex.Height);

            // these are computed based on the original size of the sprite
            center = Vector2.Divide(size, 2.0f);

            // sets the collision rectangle based on the original size
            collisionRect = sourceRect;

            // Size equals the source size here, so this always yields a factor of 1.0 on both
            // axes.
            AdjustScaling(); // in case we need to resize/scale the texture
        }

        /// <summary>
        /// Update state of sprite.
        /// </summary>
        /// <param name="ElapsedMilliseconds"></param>
        public void Update(double ElapsedMilliseconds)
        {
            // updates rotational states
            rotAngleZ += rotVelZ * (float) ElapsedMilliseconds;
            // % keeps the sign of the dividend, so a negative rotation velocity leaves the angle
            // in (-2π, 0] rather than wrapping to positive; e.g. -7.0 becomes about -0.717.
            rotAngleZ %= MathHelper.TwoPi; // keeps rotational angles bounded

            // applies velocities to positions based on time lapse
            pos.X += velocity.X * (float)ElapsedMilliseconds;
            pos.Y += velocity.Y * (float)ElapsedMilliseconds;
            // Only the uniform scale grows with VelocityZ; scaleV, which Draw, DrawAdditive and
            // DrawFlip use, is not touched here, so only DrawRotate shows the change.
            scale += velocity.Z * (float)ElapsedMilliseconds;
        }

        /// <summary>
        /// Draws the sprite using the alpha blend, transparency setting.
        /// </summary>
        public void Draw()
        {
            if (!bVisible)
            {
                return;
            }

            // Dispose only raises the flag; drawing stops but the batch and texture are not
            // released here.
            if (null == spriteBatch || disposing)
            {
                return;
            }

            // loaded?
            if (tex != null)
            {
                try
                {
                // The game's globalTransformation applies to every draw, so pos is in game
                // coordinates, not screen pixels.
                spriteBatch.Begin(
                    SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None, game.globalTransformation);

                    // A zero factor on either axis would draw nothing, so both axes fall back to
                    // 1.0. The reset is written into scaleV and persists for later draws.
                    if (scaleV.X == 0.0f || scaleV.Y == 0.0f)
                    {
                        scaleV.X = 1.0f;
                        scaleV.Y = 1.0f;
                    }
                   

                    // Rotation and origin are fixed at zero here, so RotationAroundZ and Center
                    // only affect DrawRotate.
                    spriteBatch.Draw(this.tex, pos, sourceRect, clColor, // color unmodified
                        0.0f, new Vector2(0.0f, 0.0f), scaleV,
                        SpriteEffects.None, 1.0f);
                        

                    spriteBatch.End();

                }
                catch (Microsoft.Xna.Framework.Graphics.DriverInternalErrorException)
                {
                    try
                    {
                        spriteBatch.End();
                    }
                    catch // silently fail if we cannot close
                    {
                    }
                }
                catch (System.ObjectDisposedException odex)
                {
                    try
                    {
                        if (null != spriteBatch && !disposing)
                        {
                            spriteBatch.End();
                        }
                    }
                    catch
                    {
                        // throw odex resets the stack trace to this line.
                        throw odex;
                    }
                }
            }
        }
        /// <summary>
        /// Draws the sprite as Draw does, in grey.
        /// </summary>
        public void DrawGray()
        {
            Color keep = clColor;
            clColor = new Color((byte)128, (byte)128, (byte)128, clColor.A);
            Draw();
            clColor = keep;
        }
        /// <summary>
        /// Draws the sprite using the additive blend, transparency setting.
        /// </summary>
        public void DrawAdditive()
        {
            if (!bVisible)
            {
                return;
            }

            if (null == spriteBatch || disposing)
            {
                return;
            }

            // loaded?
            if (tex != null)
            {
                try
                {
                    // Additive blend adds the sprite's colour to what is already drawn, so dark
                    // pixels change little and overlaps brighten.
                    spriteBatch.Begin(
                        SpriteBlendMode.Additive, SpriteSortMode.Deferred, SaveStateMode.None, game.globalTransformation);

                    if (scaleV.X == 0.0f || scaleV.Y == 0.0f)
                    {
                        scaleV.X = 1.0f;
                        scaleV.Y = 1.0f;
                    }


                    spriteBatch.Draw(this.tex, pos, sourceRect, clColor, // color unmodified
                        0.0f, new Vector2(0.0f, 0.0f), scaleV,
                        SpriteEffects.None, 1.0f);


                    spriteBatch.End();

                }
                catch (Microsoft.Xna.Framework.Graphics.DriverInternalErrorException)
                {
                    try
                    {
                        spriteBatch.End();
                    }
                    catch // silently fail if we cannot close
                    {
                    }
                }
                catch (System.ObjectDisposedException odex)
                {
                    try
                    {
                        if (null != spriteBatch && !disposing)
                        {
                            spriteBatch.End();
                        }
                    }
                    catch
                    {
                        throw odex;
                    }
                }
            }
        }

        public void Dispose()
        {
            disposing = true;
            if (spriteBatch != null) spriteBatch.Dispose();
        }

        /// <summary>
        /// Unlike Draw, this has no null-batch, disposing or exception handling, so it must only
        /// run after a successful Initialize.
        /// </summary>
        internal void DrawFlip()
        {
            if (!bVisible)
            {
                return;
            }

            // loaded?
            if (tex != null)
            {
                spriteBatch.Begin(
                    SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None, game.globalTransformation);

                if (scaleV.X == 0.0f || scaleV.Y == 0.0f)
                {
                    scaleV.X = 1.0f;
                    scaleV.Y = 1.0f;
                }

                    spriteBatch.Draw(this.tex, pos, sourceRect, clColor, // color unmodified
                     0.0f, new Vector2(0.0f, 0.0f), scaleV,
                    SpriteEffects.FlipHorizontally, 1.0f);
                

                spriteBatch.End();
            }
        }

        internal void DrawRotate()
        {
            if (!bVisible)
            {
                return;
            }

            // loaded?
            if (tex != null)
            {
                spriteBatch.Begin(
                    SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None, game.globalTransformation);

                // Passing null draws the whole texture regardless of SourceRectangle, and the
                // uniform scale is used instead of scaleV, so Size, Width and Height have no
                // effect here.
                spriteBatch.Draw(tex, // draws the texture
                    pos, // center coordinates
                    null, // rectangle containing the source texture
                    clColor, // color unmodified
                    rotAngleZ, // rotation angle in radians around z axis
                    center, // origin of the rotation (the center of the texture)
                    scale, // scale factor
                    SpriteEffects.FlipHorizontally,
                    1.0f / scale // layer depth
                    );
                
                
               

                spriteBatch.End();
            }
        }

        /// <summary>
        /// The flag is stored but no drawing method reads it.
        /// </summary>
        public bool UseTransparency
        {
            get { return bUseTransparency; }
            set { bUseTransparency = value; }
        }
    }
}

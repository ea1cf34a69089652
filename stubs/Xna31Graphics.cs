// Stand-in: the XNA 3.1 drawing members that MonoGame (XNA 4.0 API) lacks, each handing on to MonoGame.
// SpriteBlendMode and SaveStateMode, the SpriteBatch.Begin forms that take them, Effect.Begin/End and
// EffectPass.Begin/End, Color.TransparentBlack/TransparentWhite, GraphicsDevice.RenderState and
// DriverInternalErrorException. An effect pass begun is in force for the sprites a batch draws while it
// is begun, whether the batch's Begin or the pass's Begin comes first.
using System;

namespace Microsoft.Xna.Framework.Graphics
{
    public enum SpriteBlendMode { None, AlphaBlend, Additive }

    public enum SaveStateMode { None, SaveState }

    public class DriverInternalErrorException : Exception { }

    public static class Xna31Graphics
    {
        static Effect begunEffect;
        static Effect activeEffect;
        static SpriteBatch begunBatch;
        static BlendState begunBlend;
        static SpriteSortMode begunSort;
        static Matrix? begunMatrix;

        // XNA 3.1's AlphaBlend is non-premultiplied alpha.
        static BlendState ToBlendState(SpriteBlendMode mode)
        {
            switch (mode)
            {
                case SpriteBlendMode.Additive: return BlendState.Additive;
                case SpriteBlendMode.None: return BlendState.Opaque;
                default: return BlendState.NonPremultiplied;
            }
        }

        static void BeginBatch(SpriteBatch batch, BlendState blend, SpriteSortMode sort, Matrix? matrix)
        {
            begunBatch = batch; begunBlend = blend; begunSort = sort; begunMatrix = matrix;
            batch.Begin(sort, blend, null, null, null, activeEffect, matrix);
        }

        public static void Begin(this SpriteBatch batch, SpriteBlendMode mode)
        {
            BeginBatch(batch, ToBlendState(mode), SpriteSortMode.Deferred, null);
        }

        public static void Begin(this SpriteBatch batch, SpriteBlendMode mode, SpriteSortMode sort, SaveStateMode save)
        {
            BeginBatch(batch, ToBlendState(mode), sort, null);
        }

        public static void Begin(this SpriteBatch batch, SpriteBlendMode mode, SpriteSortMode sort, SaveStateMode save, Matrix matrix)
        {
            BeginBatch(batch, ToBlendState(mode), sort, matrix);
        }

        public static void Begin(this Effect effect) { begunEffect = effect; }

        public static void End(this Effect effect) { begunEffect = null; }

        // A batch already begun is begun again with the pass's effect, so what it draws from now on
        // goes through the effect. A batch that has ended is left alone.
        public static void Begin(this EffectPass pass)
        {
            activeEffect = begunEffect;
            if (begunBatch == null) return;
            try { begunBatch.End(); }
            catch (InvalidOperationException) { begunBatch = null; return; }
            BeginBatch(begunBatch, begunBlend, begunSort, begunMatrix);
        }

        public static void End(this EffectPass pass) { activeEffect = null; }

        extension(Color)
        {
            public static Color TransparentBlack => new Color(0, 0, 0, 0);
            public static Color TransparentWhite => new Color(255, 255, 255, 0);
        }

        extension(GraphicsDevice device)
        {
            public RenderState RenderState => new RenderState(device);
        }
    }

    /// <summary>The four XNA 3.1 render states the game sets, written through to MonoGame's state objects.</summary>
    public class RenderState
    {
        static bool alphaBlendEnable;
        static Blend sourceBlend = Blend.One, destinationBlend = Blend.Zero;
        readonly GraphicsDevice device;

        public RenderState(GraphicsDevice device) { this.device = device; }

        public bool AlphaBlendEnable { get { return alphaBlendEnable; } set { alphaBlendEnable = value; Apply(); } }
        public Blend SourceBlend { get { return sourceBlend; } set { sourceBlend = value; Apply(); } }
        public Blend DestinationBlend { get { return destinationBlend; } set { destinationBlend = value; Apply(); } }

        public bool DepthBufferWriteEnable
        {
            get { return device.DepthStencilState.DepthBufferWriteEnable; }
            set { device.DepthStencilState = value ? DepthStencilState.Default : DepthStencilState.DepthRead; }
        }

        void Apply()
        {
            device.BlendState = !alphaBlendEnable ? BlendState.Opaque : new BlendState
            {
                ColorSourceBlend = sourceBlend, AlphaSourceBlend = sourceBlend,
                ColorDestinationBlend = destinationBlend, AlphaDestinationBlend = destinationBlend
            };
        }
    }
}

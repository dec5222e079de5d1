/*
 * Renders stencil shadow volumes, then calls the base class's DrawShadowMask. Draw caches the
 * device's depth-stencil, blend and rasterizer states and restores them afterward. In between it
 * either draws straight to the current target or, when RenderToTexture is set, builds the shadows
 * in that texture and composites it over a copy of the scene. Volumes come from
 * VolumeShadowComponents and flat shadows from the inherited ShadowComponents, and the counts they
 * return decide whether the mask is drawn.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using RenbeTec.Extensions;

namespace RenbeTec.Components.VolumeShadows
{
    public class VolumeShadowRenderComponent : ShadowRenderComponent
    {
        public List<IHaveVolumeShadow> VolumeShadowComponents = new List<IHaveVolumeShadow>();
        /// <summary>
        /// The sum of DrawStencilShadow results from the latest pass; it is reset at the start of
        /// each pass.
        /// </summary>
        public int VolumesRendered;

        public RenderTarget2D RenderToTexture = null;
        /// <summary>
        /// Must be set, with the active target's size, whenever RenderToTexture is set. It holds
        /// the scene while that target is cleared.
        /// </summary>
        public RenderTarget2D CopyBuffer = null;

        protected DepthStencilState ShadowCreateDss;

        // Caching States
        private DepthStencilState _cacheDss;
        private RasterizerState _cacheRs;
        private BlendState _cacheBs;

        private SpriteBatch _spriteBatch;

        #region Dss, Rs, Bs

        /// <summary>
        /// Z-fail counts only fragments behind the stored depth: front faces decrement and
        /// counter-clockwise back faces increment, so a nonzero count marks a pixel inside a
        /// volume.
        /// </summary>
        private DepthStencilState _shadowCreateDssZFail = new DepthStencilState()
        {
            DepthBufferWriteEnable = false,
            StencilEnable = true,
            StencilDepthBufferFail = StencilOperation.Decrement,
            TwoSidedStencilMode = true,
            CounterClockwiseStencilDepthBufferFail = StencilOperation.Increment
        };

        /// <summary>
        /// Z-pass counts fragments in front of the stored depth: front faces increment and back
        /// faces decrement. Depth writes are off in both modes, so volumes never hide each other or
        /// the scene.
        /// </summary>
        private DepthStencilState _shadowCreateDssZPass = new DepthStencilState()
        {
            DepthBufferWriteEnable = false,
            StencilEnable = true,
            StencilPass = StencilOperation.Increment,
            TwoSidedStencilMode = true,
            CounterClockwiseStencilPass = StencilOperation.Decrement
        };

        private BlendState _shadowCreateBs = new BlendState()
        {
            ColorWriteChannels = ColorWriteChannels.None
        };

        /// <summary>
        /// With no culling, the two-sided stencil sees front and back faces in a single pass; the
        /// slope-scaled bias offsets volume depths by their slope.
        /// </summary>
        private RasterizerState _shadowCreateRs = new RasterizerState()
        {
            CullMode = CullMode.None,
            SlopeScaleDepthBias = 0.1f
        };

        #endregion

        public VolumeShadowRenderComponent(Game game, Color shadowColor, bool useZFail) : base(game, shadowColor)
        {
            // The stencil mode is fixed here and cannot change later.
            ShadowCreateDss = useZFail ? _shadowCreateDssZFail : _shadowCreateDssZPass;
        }

        protected override void LoadContent()
        {
            _spriteBatch = new SpriteBatch(GraphicsDevice);
            base.LoadContent();
        }

        public override void Draw(GameTime gameTime)
        {
            _cacheDss = GraphicsDevice.DepthStencilState;
            _cacheBs = GraphicsDevice.BlendState;
            _cacheRs = GraphicsDevice.RasterizerState;

            if (RenderToTexture != null)
            {
                _DrawWithRenderTarget(gameTime);
            }
            else
            {
                _DrawVolumeShadows(gameTime);
            }

            GraphicsDevice.RasterizerState = _cacheRs;
            GraphicsDevice.BlendState = _cacheBs;
            GraphicsDevice.DepthStencilState = _cacheDss;
        }

        private void _DrawWithRenderTarget(GameTime gameTime)
        {
            RenderTargetBinding[] previousRenderTargetBindings = GraphicsDevice.GetRenderTargets();
            // With no bound target there is no scene texture to copy back, so this path throws;
            // only the first binding is used.
            if (previousRenderTargetBindings.Length == 0)
            {
                throw new InvalidOperationException("Drawing has been done to the backbuffer already. This is not supported when rendering shadows to a RenderTarget. Please ensure all drawing is done to a RenderTarget, and that this component has a CopyBuffer assigned that is the same dimensions as the rendertarget.");
            }
            RenderTargetBinding previousRenderTarget = previousRenderTargetBindings[0];

            // Create a mask for the object and save it to the render target
            GraphicsDevice.BlendState = _shadowCreateBs;
            // Color writes are off, so drawing occluders here fills only depth, which the volumes
            // then test against.
            GraphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;
            GraphicsDevice.DepthStencilState = DepthStencilState.Default;

            GraphicsDevice.SetRenderTarget(RenderToTexture);
            // Clearing with a color also resets depth and stencil, so the stencil counts start
            // from zero.
            GraphicsDevice.Clear(Color.Transparent);

            foreach (IHaveVolumeShadow vs in VolumeShadowComponents)
            {
                vs.DrawDepth(gameTime);
            }

            _DrawVolumeShadows(gameTime);

            // The scene is copied out opaquely. The previous target is then cleared and rebuilt
            // with the scene first and RenderToTexture alpha-blended over it.
            GraphicsDevice.SetRenderTarget(CopyBuffer);
            _spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, null, null, null);
            _spriteBatch.Draw(previousRenderTarget.RenderTarget as Texture2D, GraphicsDevice.Viewport.Bounds, Color.White);
            _spriteBatch.End();

            GraphicsDevice.SetRenderTarget(previousRenderTarget.RenderTarget as RenderTarget2D);
            GraphicsDevice.Clear(Color.Transparent);
            _spriteBatch.Begin(SpriteSortMode.Deferred, null, null, null, null);
            _spriteBatch.Draw(CopyBuffer, GraphicsDevice.Viewport.Bounds, Color.White);
            _spriteBatch.Draw(RenderToTexture, GraphicsDevice.Viewport.Bounds, Color.White);
            _spriteBatch.End();
        }

        private void _DrawVolumeShadows(GameTime gameTime)
        {
            // Set render states for drawing volume shadows
            GraphicsDevice.DepthStencilState = ShadowCreateDss;
            GraphicsDevice.BlendState = _shadowCreateBs;
            GraphicsDevice.RasterizerState = _shadowCreateRs;

            // Draw all of the volume shadows
            VolumesRendered = 0;
            foreach (IHaveVolumeShadow vs in VolumeShadowComponents)
            {
                VolumesRendered += vs.DrawStencilShadow();
            }

            // Draw all the shadow masks
            // This doesn't actually use the stencil mask, but is used to setup the rasterizer state
            ShadowsRendered = 0;
            GraphicsDevice.BeginStencilDrawing(ShadowRasterizerState);
            foreach (IHaveShadow shadow in ShadowComponents)
            {
                ShadowsRendered += shadow.DrawStencilShadow();
            }

            // Apply the shadow color to all pixels outside the stencil mask (in shadow)
            if (VolumesRendered > 0 || ShadowsRendered > 0)
            {       // only draw the shadows if we drew either volumes or shadows.
                DrawShadowMask();
            }
        }

    }
}

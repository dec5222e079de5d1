/*
 * Draws stencil shadows. Between BeginStencilDrawing and EndStencilDrawing it asks each registered
 * IHaveShadow to draw its shadow and sums the returned counts. When the sum is positive, it covers
 * the viewport with ShadowColor wherever the stencil test passes.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using RenbeTec.Extensions;

namespace RenbeTec.Components
{
	public class ShadowRenderComponent : DrawableGameComponent
	{
		private SpriteBatch _spriteBatch;

		private Texture2D _shadowPixel;

		/// <summary>
		/// With reference 1 and LessEqual, a pixel passes where the stored stencil value is at
		/// least 1. Depth is off, so scene depth never hides the mask.
		/// </summary>
		private DepthStencilState _shadowRenderDss = new DepthStencilState
		{
			DepthBufferWriteEnable = false,
			DepthBufferEnable = false,
			StencilEnable = true,
			ReferenceStencil = 1,
			StencilFunction = CompareFunction.LessEqual
		};

		public RasterizerState ShadowRasterizerState = new RasterizerState
		{
			SlopeScaleDepthBias = -5.0f
		};

		public int ShadowsRendered;

		public Color ShadowColor;
		public List<IHaveShadow> ShadowComponents = new List<IHaveShadow>();

		protected DepthStencilState ShadowRenderDepthStencilState
		{
			get { return _shadowRenderDss; }
			set { _shadowRenderDss = value; }
		}

		public ShadowRenderComponent(Game game, Color shadowColor)
			: base(game)
		{
			ShadowColor = shadowColor;

			// Enabled only gates Update, while Visible governs Draw, so the component still draws.
			Enabled = false;
		}

		protected override void LoadContent()
		{
			_spriteBatch = new SpriteBatch(GraphicsDevice);
			_shadowPixel = new Texture2D(GraphicsDevice, 1, 1);
			// ShadowColor is read only here, so later changes do not recolour the mask; its alpha
			// sets how dark the alpha-blended mask is.
			_shadowPixel.SetData(new[] { ShadowColor });
			base.LoadContent();
		}

		public override void Draw(GameTime gameTime)
		{
			ShadowsRendered = 0;

			GraphicsDevice.BeginStencilDrawing(ShadowRasterizerState);

			foreach (var shadowComponent in ShadowComponents)
			{
				ShadowsRendered += shadowComponent.DrawStencilShadow();
			}

			if (ShadowsRendered > 0)
			{
				DrawShadowMask();
			}

			GraphicsDevice.EndStencilDrawing();
		}

		public void DrawShadowMask()
		{
			_spriteBatch.Begin(SpriteSortMode.Deferred,
				BlendState.AlphaBlend,
				null, _shadowRenderDss, null, null);

			var bounds = GraphicsDevice.Viewport.Bounds;
			// SpriteBatch coordinates start at the viewport's corner, so clearing the offset makes
			// the stretched pixel cover exactly the viewport.
			bounds.X = bounds.Y = 0;

			_spriteBatch.Draw(_shadowPixel, bounds, Color.White);

			_spriteBatch.End();
		}
	}
}

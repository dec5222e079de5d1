/*
 * Wraps an ICamera so a scene can be drawn once per eye and combined as anaglyph, side-by-side,
 * cross-by-side or top-bottom stereo. The StereoType setter recomputes the eye offset matrices and
 * picks a matching private draw routine. Update multiplies the wrapped camera's view by each
 * offset. Draw3D then runs the routine, which sets StereoViewMode before every call to the
 * caller's draw method so that View returns that eye's matrix. Render targets sized by
 * SetDimensions hold per-eye images, which a SpriteBatch composites onto RenderToTexture or the
 * back buffer.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using RenbeTec.Components.Cameras;

namespace RenbeTec.Components.Cameras
{
	// A wrapper to extend cameras with multiple perspectives for stereoscopy
	public class StereoCameraExtender : DrawableGameComponent, ICamera
	{
		#region Signatures

		/// <summary>
		/// Shared shape of every per-type draw routine, so Draw3D can call whichever one
		/// _UpdateCurrentRenderMethod stored.
		/// </summary>
		private delegate void Draw3DMethod(GameTimeHandler drawMethod, GameTime gameTime, Color clearColor);

		/// <summary>
		/// Raised by the StereoType setter after the offsets and the draw routine are updated, so
		/// handlers see the new state.
		/// </summary>
		public event EventHandler<StereoTypeChangedEventArgs> StereoTypeChanged;

		#endregion

		#region Constraints

		/// <summary>
		/// Per-eye views rebuilt in Update from the wrapped camera's view; View returns one of them
		/// according to StereoViewMode.
		/// </summary>
		private Matrix _leftView;
		private Matrix _rightView;

		/// <summary>
		/// Eye look-at matrices from _CalculateOffsets, multiplied after the camera view.
		/// </summary>
		private Matrix _leftOffset;
		private Matrix _rightOffset;

		private ICamera _camera;

		private StereoType _stereoType;
		/// <summary>
		/// Routine chosen from _stereoType and _useRenderTargetsForSbs; Draw3D only ever calls
		/// through this field.
		/// </summary>
		private Draw3DMethod _currentRenderMethod;

		private bool _useRenderTargetsForSbs;

		/// <summary>
		/// Destination for finished frames; null means the back buffer.
		/// </summary>
		private RenderTarget2D _renderToTexture;
		/// <summary>
		/// Half-width per-eye targets for the side-by-side types when render targets are used; the
		/// two screen bounds are where they land.
		/// </summary>
		private RenderTarget2D _leftTargetSbs;
		private RenderTarget2D _rightTargetSbs;
		private Rectangle _leftScreenBounds;
		private Rectangle _rightScreenBounds;

		/// <summary>
		/// Full-size per-eye targets that _DrawAnaglyph blends into one image.
		/// </summary>
		private RenderTarget2D _leftTargetAnaglyph;
		private RenderTarget2D _rightTargetAnaglyph;
		private Rectangle _fullScreenRect;

		private SpriteBatch _sb;

		#endregion

		#region Variables

		/// <summary>
		/// Scale applied to render target resolution in SetDimensions, e.g. 0.5 halves each side.
		/// </summary>
		private float _quality = 1F;
		/// <summary>
		/// Distance down -Z where both eye rays meet.
		/// </summary>
		private float _focalLength = 1000F;
		private float _distanceBetweenEyes;
		/// <summary>
		/// The eye being drawn; the draw routines set it before each call to the caller's draw
		/// method, and View reads it.
		/// </summary>
		public StereoViewMode StereoViewMode;

		#endregion

		#region Protected Methods

		protected virtual void OnStereoTypeChanged(StereoType stereoType)
		{
			if (StereoTypeChanged != null)
				StereoTypeChanged(this, new StereoTypeChangedEventArgs(stereoType));
		}
		#endregion

		#region Properties

		/// <summary>
		/// Assigning a different value resizes every internal target and rectangle to it, or to the
		/// back buffer when it is null, so a GraphicsDevice must exist.
		/// </summary>
		public RenderTarget2D RenderToTexture
		{
			get { return _renderToTexture; }
			set
			{
				if (_renderToTexture != value)
				{
					_renderToTexture = value;
					PresentationParameters pp = GraphicsDevice.PresentationParameters;
					SetDimensions(value != null ? value.Width : pp.BackBufferWidth, value != null ? value.Height : pp.BackBufferHeight);
				}
			}
		}
		
		public AudioListener AudioListener
		{
			get { return _camera.AudioListener; }
		}

		public ICamera Camera
		{
			get { return _camera; }
			set { _camera = value; }
		}

		public BoundingFrustum Frustum
		{
			get { return _camera.Frustum; }
		}

		public Vector3 Position
		{
			get { return _camera.Position; }
		}

		public bool UseRenderTargetsForSbs
		{
			get { return _useRenderTargetsForSbs; }
			set
			{
				if (_useRenderTargetsForSbs != value)
				{
					_useRenderTargetsForSbs = value;
					_UpdateCurrentRenderMethod();
				}
			}
		}

		public StereoType StereoType
		{
			get { return _stereoType; }
			set
			{
				if (_stereoType != value)
				{
					_stereoType = value;
					_CalculateOffsets();
					_UpdateCurrentRenderMethod();
					OnStereoTypeChanged(value);
				}
			}
		}

		public float FocalLength
		{
			get { return _focalLength; }
			set
			{
				if (_focalLength != value)
				{
					_focalLength = value;
					_CalculateOffsets();
				}
			}
		}

		public float DistanceBetweenEyes
		{
			get { return _distanceBetweenEyes; }
			set
			{
				if (value != _distanceBetweenEyes)
				{
					_distanceBetweenEyes = value;
					_CalculateOffsets();
				}
			}
		}

		/// <summary>
		/// Read from inside the caller's draw method, so it follows whichever eye the current
		/// routine has set; the per-eye matrices are only as recent as the last Update.
		/// </summary>
		public Matrix View
		{
			get
			{
				if (!Enabled || StereoType == StereoType.None)
				{
					return _camera.View;
				}
				return StereoViewMode == StereoViewMode.Left ? _leftView : _rightView;
			}
		}

		public Matrix Projection
		{
			get { return _camera.Projection; }
		}
		#endregion

		/// <summary>
		/// Each eye sits half the eye distance off centre on X and looks at the focal point: eyes 6
		/// apart with focal length 1000 put the eyes at x -3 and +3, both aimed at (0, 0, -1000).
		/// </summary>
		private void _CalculateOffsets()
		{
			// Camera looks down -Z... so reverse X to make lookingglass correct
			// reverse Z to look down -Z
			// Also must scale nearfield/distance inversely to look as natural
			float distance = _distanceBetweenEyes/2.0F;

			_leftOffset = Matrix.CreateLookAt(Vector3.UnitX*-distance, new Vector3(0, 0, -_focalLength), Vector3.Up);
			_rightOffset = Matrix.CreateLookAt(Vector3.UnitX*distance, new Vector3(0, 0, -_focalLength), Vector3.Up);
		}

		/// <summary>
		/// _stereoType starts as None, so the first routine picked is _DrawNone. Visible is turned
		/// off because output comes from calls to Draw3D.
		/// </summary>
		public StereoCameraExtender(Game game, ICamera camera, float distanceBetweenEyes, float renderTargetQuality)
			: base(game)
		{
			_camera = camera;
			DistanceBetweenEyes = distanceBetweenEyes;
			_quality = renderTargetQuality;
			_UpdateCurrentRenderMethod();
			Visible = false;
		}

		/// <summary>
		/// Size of the image each eye is drawn into: half-width targets for the side-by-side types,
		/// scaled full targets for anaglyph, otherwise the screen rectangle. For example, width
		/// 1280 at quality 1 gives 640 for side-by-side, and that size is returned even when
		/// drawing goes through viewports.
		/// </summary>
		public Point GetCurrentRenderSize()
		{
			switch (_stereoType)
			{
				case StereoType.SideBySide:
				case StereoType.CrossBySide:
					return new Point(_leftTargetSbs.Width, _leftTargetSbs.Height);
				case StereoType.Anaglyph:
					return new Point(_leftTargetAnaglyph.Width, _leftTargetAnaglyph.Height);
				default:
					return new Point(_fullScreenRect.Width, _fullScreenRect.Height);
			}
		}

		/// <summary>
		/// Creates the compositing sprite batch, then sizes everything to the back buffer.
		/// </summary>
		protected override void LoadContent()
		{
			_sb = new SpriteBatch(GraphicsDevice);
			PresentationParameters pp = GraphicsDevice.PresentationParameters;
			SetDimensions(pp.BackBufferWidth,pp.BackBufferHeight);
			base.LoadContent();
		}

		/// <summary>
		/// Centres the image vertically in the back buffer and rebuilds all targets. For example, a
		/// 1920x1080 back buffer with size 1280x720 and quality 0.5 gives yOffset 180, halves 640
		/// wide at x 0 and x 640, anaglyph targets of 640x360 and side-by-side targets of 320x360.
		/// </summary>
		public void SetDimensions(int width, int height)
		{
			PresentationParameters pp = GraphicsDevice.PresentationParameters;
			// full screen rect
			int yOffset = (pp.BackBufferHeight-height)/2;
			_fullScreenRect = new Rectangle(0, yOffset, width, height);

			// left and right set
			_leftScreenBounds = new Rectangle(0, yOffset, width >> 1, height);
			_rightScreenBounds = new Rectangle(width >> 1, yOffset, width >> 1, height);

			// Get render target set
			Rectangle targetBounds = new Rectangle(0, 0, (int)(width * _quality), (int)(height * _quality));

			// Old targets are released before their replacements are created.
			_DisposeRenderTargets();

			// Make new render targets
			_leftTargetAnaglyph = new RenderTarget2D(GraphicsDevice, targetBounds.Width, targetBounds.Height, false, pp.BackBufferFormat, pp.DepthStencilFormat);
			_rightTargetAnaglyph = new RenderTarget2D(GraphicsDevice, targetBounds.Width, targetBounds.Height, false, pp.BackBufferFormat, pp.DepthStencilFormat);
			_leftTargetSbs = new RenderTarget2D(GraphicsDevice, targetBounds.Width >> 1, targetBounds.Height, false, pp.BackBufferFormat, pp.DepthStencilFormat);
			_rightTargetSbs = new RenderTarget2D(GraphicsDevice, targetBounds.Width >> 1, targetBounds.Height, false, pp.BackBufferFormat, pp.DepthStencilFormat);

			// Could use render targets for split screen, no reason to use the viewport 2x..., probably limited gain, but gain nonetheless
		}

		private void _DisposeRenderTargets()
		{
			if (_leftTargetAnaglyph != null)
				_leftTargetAnaglyph.Dispose();
			if (_rightTargetAnaglyph != null)
				_rightTargetAnaglyph.Dispose();
			if (_leftTargetSbs != null)
				_leftTargetSbs.Dispose();
			if (_rightTargetSbs != null)
				_rightTargetSbs.Dispose();
			_leftTargetAnaglyph = _rightTargetAnaglyph = _leftTargetSbs = _rightTargetSbs = null;
		}

		/// <summary>
		/// Disposes and nulls each target and the sprite batch, so a later LoadContent starts from
		/// nothing.
		/// </summary>
		protected override void UnloadContent()
		{
			if (_rightTargetAnaglyph != null)
			{
				_rightTargetAnaglyph.Dispose();
				_rightTargetAnaglyph = null;
			}
			if (_leftTargetAnaglyph != null)
			{
				_leftTargetAnaglyph.Dispose();
				_leftTargetAnaglyph = null;
			}
			if (_leftTargetSbs != null)
			{
				_leftTargetSbs.Dispose();
				_leftTargetSbs = null;
			}
			if (_rightTargetSbs != null)
			{
				_rightTargetSbs.Dispose();
				_rightTargetSbs = null;
			}
			if (_sb != null)
			{
				_sb.Dispose();
				_sb = null;
			}
			base.UnloadContent();
		}

		/// <summary>
		/// The eye views use this frame's camera view, so Update must run before Draw3D for the
		/// eyes to follow the camera.
		/// </summary>
		public override void Update(GameTime gameTime)
		{
			_leftView = _camera.View*_leftOffset;
			_rightView = _camera.View*_rightOffset;

			base.Update(gameTime);
		}

		/// <summary>
		/// Culling uses the wrapped camera's single frustum for both eyes and is true when the
		/// volume touches or lies inside it.
		/// </summary>
		public bool BoundingVolumeIsInView(BoundingSphere sphere)
		{
			return Frustum.Contains(sphere) != ContainmentType.Disjoint;
		}

		public bool BoundingVolumeIsInView(BoundingBox box)
		{
			return Frustum.Contains(box) != ContainmentType.Disjoint;
		}

		/// <summary>
		/// Called in place of drawing directly, so drawMethod may run once or twice and should take
		/// its matrix from View. When the component is disabled, it draws once with no clear and no
		/// target change. Afterwards the back buffer becomes current again if a texture was the
		/// destination.
		/// </summary>
		public void Draw3D(GameTimeHandler drawMethod, GameTime gameTime, Color clearColor)
		{
			if (!Enabled)
			{
				// Nothing is on
				drawMethod(gameTime);
				return;
			}
			_currentRenderMethod(drawMethod, gameTime, clearColor);
			if (RenderToTexture != null)
				GraphicsDevice.SetRenderTarget(null);
		}

		/// <summary>
		/// Any type not matched here, including None, falls through to a plain single pass.
		/// </summary>
		private void _UpdateCurrentRenderMethod()
		{
			switch (_stereoType)
			{
				case StereoType.Anaglyph:
					_currentRenderMethod = _DrawAnaglyph;
					break;
				case StereoType.SideBySide:
					if (_useRenderTargetsForSbs)
						_currentRenderMethod = _DrawSideBySideViaRenderTargets;
					else
						_currentRenderMethod = _DrawSideBySideViaViewport;
					break;
				case StereoType.CrossBySide:
					if (_useRenderTargetsForSbs)
						_currentRenderMethod = _DrawCrossBySideFromRenderTargets;
					else
						_currentRenderMethod = _DrawCrossBySideViaViewport;
					break;
				case StereoType.TopBottom:
					_currentRenderMethod = _DrawTopBottomViaViewport;
					break;
				default:
					//StereoType.None
					_currentRenderMethod = _DrawNone;
					break;
			}
		}

		/// <summary>
		/// Single pass that clears only when drawing into RenderToTexture.
		/// </summary>
		private void _DrawNone(GameTimeHandler drawMethod, GameTime gameTime, Color clearColor)
		{
			if (RenderToTexture != null)
			{
				GraphicsDevice.SetRenderTarget(RenderToTexture);
				GraphicsDevice.Clear(clearColor);
			}
			drawMethod(gameTime);
		}

		/// <summary>
		/// Renders each eye into its own half-width target, then makes the final destination
		/// current for the caller to composite onto.
		/// </summary>
		private void _DrawSbsRenderTargets(GameTimeHandler drawMethod, GameTime gameTime, Color clearColor)
		{

			// Left
			GraphicsDevice.SetRenderTarget(_leftTargetSbs);
			GraphicsDevice.Clear(clearColor);
			StereoViewMode = StereoViewMode.Left;
			drawMethod(gameTime);

			// and Right
			GraphicsDevice.SetRenderTarget(_rightTargetSbs);
			GraphicsDevice.Clear(clearColor);
			StereoViewMode = StereoViewMode.Right;
			drawMethod(gameTime);

			GraphicsDevice.SetRenderTarget(RenderToTexture);
		}

		private void _DrawSideBySideViaRenderTargets(GameTimeHandler drawMethod, GameTime gameTime, Color clearColor)
		{
			_DrawSbsRenderTargets(drawMethod, gameTime, clearColor);

			// These screens do not need alpha (they are solid); so draw without alpha
			_sb.Begin(SpriteSortMode.Deferred, BlendState.Opaque, SamplerState.LinearClamp, null, null);
			_sb.Draw(_leftTargetSbs, _leftScreenBounds, Color.White);
			_sb.Draw(_rightTargetSbs, _rightScreenBounds, Color.White);
			_sb.End();
		}

		/// <summary>
		/// Uses the same eye images as side-by-side but swapped, so the right eye's view lands on
		/// the left half.
		/// </summary>
		private void _DrawCrossBySideFromRenderTargets(GameTimeHandler drawMethod, GameTime gameTime, Color clearColor)
		{
			_DrawSbsRenderTargets(drawMethod, gameTime, clearColor);

			// Right goes on left, left on right
			_sb.Begin(SpriteSortMode.Deferred, BlendState.Opaque, SamplerState.LinearClamp, null, null);
			_sb.Draw(_rightTargetSbs, _leftScreenBounds, Color.White);
			_sb.Draw(_leftTargetSbs, _rightScreenBounds, Color.White);
			_sb.End();
		}

		/// <summary>
		/// Clears once, then narrows the viewport to each half for each eye; the old viewport is
		/// restored so later drawing covers the whole target.
		/// </summary>
		private void _DrawSideBySideViaViewport(GameTimeHandler drawMethod, GameTime gameTime, Color clearColor)
		{
			if (RenderToTexture != null)
			{
				GraphicsDevice.SetRenderTarget(RenderToTexture);
			}
			GraphicsDevice.Clear(clearColor);

			Viewport oldViewport = GraphicsDevice.Viewport;

			StereoViewMode = StereoViewMode.Left;
			GraphicsDevice.Viewport = new Viewport(_leftScreenBounds);
			drawMethod(gameTime);

			StereoViewMode = StereoViewMode.Right;
			GraphicsDevice.Viewport = new Viewport(_rightScreenBounds);
			drawMethod(gameTime);

			// Set the viewport back
			GraphicsDevice.Viewport = oldViewport;
		}

		private void _DrawCrossBySideViaViewport(GameTimeHandler drawMethod, GameTime gameTime, Color clearColor)
		{
			if (RenderToTexture != null)
			{
				GraphicsDevice.SetRenderTarget(RenderToTexture);
			}
			GraphicsDevice.Clear(clearColor);

			Viewport oldViewport = GraphicsDevice.Viewport;

			// Reverse order
			StereoViewMode = StereoViewMode.Right;
			GraphicsDevice.Viewport = new Viewport(_leftScreenBounds);
			drawMethod(gameTime);

			StereoViewMode = StereoViewMode.Left;
			GraphicsDevice.Viewport = new Viewport(_rightScreenBounds);
			drawMethod(gameTime);

			// Set the viewport back
			GraphicsDevice.Viewport = oldViewport;
		}

		/// <summary>
		/// The halves come from the current viewport rather than _fullScreenRect: a 1280x720
		/// viewport gives a 1280x360 top half for the left eye and a bottom half starting at y 360
		/// for the right eye.
		/// </summary>
		private void _DrawTopBottomViaViewport(GameTimeHandler drawMethod, GameTime gameTime, Color clearColor)
		{
			if (RenderToTexture != null)
			{
				GraphicsDevice.SetRenderTarget(RenderToTexture);
			}
			GraphicsDevice.Clear(clearColor);

			Viewport oldViewport = GraphicsDevice.Viewport;

			int wide = oldViewport.Width;
			int high = oldViewport.Height >> 1;

			StereoViewMode = StereoViewMode.Left;
			GraphicsDevice.Viewport = new Viewport(0,0,wide,high);
			drawMethod(gameTime);

			StereoViewMode = StereoViewMode.Right;
			GraphicsDevice.Viewport = new Viewport(0, high, wide, high);
			drawMethod(gameTime);

			// Set the viewport back
			GraphicsDevice.Viewport = oldViewport;
		}

		private void _DrawAnaglyph(GameTimeHandler drawMethod, GameTime gameTime, Color clearColor)
		{
			// Left Eye
			GraphicsDevice.SetRenderTarget(_leftTargetAnaglyph);
			GraphicsDevice.Clear(clearColor);
			StereoViewMode = StereoViewMode.Left;
			drawMethod(gameTime);

			// and Right
			GraphicsDevice.SetRenderTarget(_rightTargetAnaglyph);
			StereoViewMode = StereoViewMode.Right;
			GraphicsDevice.Clear(clearColor);
			drawMethod(gameTime);

			// Anaglyph composite
			// Left: red, Right: cyan
			GraphicsDevice.SetRenderTarget(RenderToTexture);

			// Right eye is cyan
			Color rightTint = new Color(0, 255, 255);
			// left, don't clear R...
			Color leftTint = new Color(1.0F, 0.0F, 0.0F, 0.001F);

			// AlphaBlend adds the source to the destination scaled by one minus source alpha. The
			// cyan-tinted right image lays down green and blue with no red. The left image, drawn
			// with red only and near-zero alpha, then adds its red while leaving the right image
			// underneath.
			_sb.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, null);

			_sb.Draw(_rightTargetAnaglyph, _fullScreenRect, rightTint);
			_sb.Draw(_leftTargetAnaglyph, _fullScreenRect, leftTint);

			_sb.End();
		}
	}

	/// <summary>
	/// Carries the newly set stereo type to StereoTypeChanged handlers.
	/// </summary>
	public class StereoTypeChangedEventArgs : EventArgs
	{
		public StereoType StereoType;
		public StereoTypeChangedEventArgs(StereoType stereoType)
		{
			StereoType = stereoType;
		}
	}
}

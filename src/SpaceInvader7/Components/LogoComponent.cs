/*
 * Draws a title logo from regions of two textures, with portrait or landscape placements chosen by
 * window shape. The window's orientation and resize events swap the region set, and Draw uses
 * whichever set is current. TransitionPosition slides parts away exponentially. Alpha always fades
 * the two text parts, and fades the grid, logo, legend and tagline too when EnableLogoAlpha is
 * set.
 */
namespace SpaceInvader7.Components
{
    using System;

    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    using RenbeTec.Rendering;

    /// <summary>
    /// Sources index the parts texture, except GridSource, which indexes the grid texture; Dest
    /// rectangles stay empty here and are filled by subclasses.
    /// </summary>
    public class LogoSheet
    {
        public Rectangle RenbeTecDest;
        public Rectangle LegendsDest;
        public Rectangle LogoDest;
        public Rectangle TheFeelDest;
        public Rectangle DisclaimerDest;
        public Rectangle GridDest;

        public Rectangle RenbeTecSource = new Rectangle(0, 30, 183, 18);
        public Rectangle LegendsSource = new Rectangle(0, 0, 387, 22);
        public Rectangle LogoSource = new Rectangle(0, 50, 333, 298);
        public Rectangle TheFeelSource = new Rectangle(0, 350, 299, 56);
        public Rectangle DisclaimerSource = new Rectangle(0, 410, 472, 94);
        public Rectangle GridSource = new Rectangle(0, 0, 1024, 512);
    }

    public class LogoSheetPortrait : LogoSheet
    {
        public LogoSheetPortrait()
        {
            RenbeTecDest = new Rectangle(147, 160, 183, 18);
            LegendsDest = new Rectangle(45, 236, 387, 22);
            LogoDest = new Rectangle(78, 239, 333, 298);
            TheFeelDest = new Rectangle(90, 532, 299, 56);
            DisclaimerDest = new Rectangle(4, 686, 472, 94);
            GridDest = new Rectangle(-160, 252, 800, 348);
        }
    }

    /// <summary>
    /// Starts from the portrait placements and shifts them 160 right and 200 up, e.g. LogoDest (78,
    /// 239) becomes (238, 39); RenbeTecDest is pinned to Y 0 instead.
    /// </summary>
    public class LogoSheetLandscape : LogoSheetPortrait
    {
        public LogoSheetLandscape()
        {
            var offset = new Point(160, -200);

            RenbeTecDest.X += offset.X;
            RenbeTecDest.Y = 0;
            LegendsDest.X += offset.X;
            LegendsDest.Y += offset.Y;
            LogoDest.X += offset.X;
            LogoDest.Y += offset.Y;
            TheFeelDest.X += offset.X;
            TheFeelDest.Y += offset.Y;
            DisclaimerDest.X += offset.X;
            DisclaimerDest.Y += offset.Y;
            GridDest.X += offset.X;
            GridDest.Y += offset.Y;
        }
    }


    public class LogoComponent : DrawableGameComponent
    {
        Texture2D _logoParts;
        Texture2D _logoGrid;
        LogoSheet _regions;
        SpriteBatch _spriteBatch;
        public bool EnableLogoAlpha;
        public bool VisibleLogo = true;

        public float Alpha;
        public float TransitionPosition;

        /// <summary>
        /// Mirror addressing repeats the texture, flipped, wherever a source rectangle reaches past
        /// its edges.
        /// </summary>
        SamplerState _mirrorWrap = new SamplerState
        {
            AddressU = TextureAddressMode.Mirror,
            AddressV = TextureAddressMode.Mirror,
            Filter = TextureFilter.Anisotropic
        };

        public LogoComponent(Game game)
            : base(game)
        {
            // Both events share one handler, so a resize that flips width against height also
            // swaps layouts; the direct call picks the first layout before any Draw.
            game.Window.OrientationChanged += Window_OrientationChanged;
            game.Window.ClientSizeChanged += Window_OrientationChanged;

            Window_OrientationChanged(Game.Window, EventArgs.Empty);
        }

        void Window_OrientationChanged(object sender, EventArgs e)
        {
            // The handler casts sender, which is why the constructor passes Game.Window.
            var w = (GameWindow)sender;
            // Only a strictly taller-than-wide window is portrait; a square one gets the landscape
            // layout.
            if (w.ClientBounds.Width < w.ClientBounds.Height)
            {
                _regions = new LogoSheetPortrait();
            }
            else
            {
                _regions = new LogoSheetLandscape();
            }
        }

        protected override void LoadContent()
        {
            _logoParts = Game.Content.Load<Texture2D>("Textures/LogoParts");
            _logoGrid = Game.Content.Load<Texture2D>("Textures/Grid");
            _spriteBatch = new SpriteBatch(GraphicsDevice);
            
            base.LoadContent();
                
        }

        public override void Draw(GameTime gameTime)
        {
            // Alpha goes into every channel, matching the premultiplied blending that AlphaBlend
            // uses: 0.5 draws at half brightness and half coverage.
            var color = new Color(Alpha, Alpha, Alpha, Alpha);

            var logoColor = EnableLogoAlpha ? color : Color.White;

            // The ResolutionManager.Scale matrix transforms every destination drawn in this batch.
            _spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, _mirrorWrap, DepthStencilState.Default, RasterizerState.CullCounterClockwise, null, ResolutionManager.Scale);


            // VR Game
            _spriteBatch.Draw(_logoParts, _regions.RenbeTecDest, _regions.RenbeTecSource, color);

            // Disclaimer
            _spriteBatch.Draw(_logoParts, _regions.DisclaimerDest, _regions.DisclaimerSource, color);

            // Grid
            var gridDest = new Rectangle(_regions.GridDest.X, _regions.GridDest.Y + (int)Math.Pow(_regions.GridDest.Y, 1.3f * TransitionPosition), _regions.GridDest.Width, _regions.GridDest.Height);
            // The grid moves down by GridDest.Y raised to 1.3 × TransitionPosition, truncated. At
            // 0 this offset is 1 pixel; at 1 on the portrait layout it is 252^1.3, about 1323
            // pixels.
            _spriteBatch.Draw(_logoGrid, gridDest, _regions.GridSource, logoColor);

            // Logo
            if (VisibleLogo)
            {
                // The logo drops by LogoDest.Y to the power 2 × TransitionPosition, the steepest
                // curve here; portrait 239 gives 57121 pixels at 1. It is drawn at source size,
                // not stretched to LogoDest.
                var logoPos = new Vector2(_regions.LogoDest.X,_regions.LogoDest.Y + (float)Math.Pow(_regions.LogoDest.Y, 2f * TransitionPosition));
                _spriteBatch.Draw(_logoParts, logoPos, _regions.LogoSource, logoColor);
            }

            // Legends
            var legendsPos = new Vector2(_regions.LegendsDest.X - (float)Math.Pow(_regions.LegendsDest.X, 1.6d * TransitionPosition),_regions.LegendsDest.Y);
            // Legends slide left by LegendsDest.X^(1.6 × TransitionPosition); portrait X 45 moves
            // about 442 pixels at 1.
            _spriteBatch.Draw(_logoParts, legendsPos, _regions.LegendsSource, logoColor);

            // The Feel
            var feelPos = new Vector2(_regions.TheFeelDest.X + (float)Math.Pow(_regions.TheFeelDest.X, 1.6d * TransitionPosition), _regions.TheFeelDest.Y);
            // The tagline slides right by the same curve on its X; portrait X 90 moves about 1339
            // pixels at 1.
            _spriteBatch.Draw(_logoParts, feelPos, _regions.TheFeelSource, logoColor);
            
            _spriteBatch.End();

            base.Draw(gameTime);
        }
    }
}

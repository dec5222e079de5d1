/*
 * Abstract confirm dialog that adds a vertical scrollbar slider, a tinted background image and a
 * numeric label, all children of RootControl. The scrollbar's raw value is held inside an
 * orientation-dependent band and exposed as Value, an inverted 0 to 1 fraction of that band.
 * ResetScrollBar picks the band and layout for the current orientation and loads InitialValue. It
 * runs at load and again on each orientation or client-size change. Each HandleInput clamps the
 * raw value into the band, refreshes the label and tints the background grey by Value.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using System;
using RenbeTec;
using RenbeTec.Controls;
using RenbeTec.GameState;
using RenbeTec.GameStateScreens;
using RenbeTec.Rendering;

namespace SpaceInvader7.Screens
{
    public abstract class SliderMessageBox : PhoneMessageBox
    {
        /// <summary>
        /// Raw scrollbar bands: X is the minimum and Y the maximum allowed scrollbar value for each
        /// orientation.
        /// </summary>
        readonly Vector2 _minMaxPortrait = new Vector2(0.43f, 0.575f);
        readonly Vector2 _minMaxLandscape = new Vector2(0.385f, 0.630f);
        /// <summary>
        /// Stays zero until ResetScrollBar assigns a band, so Value has no meaningful range before
        /// then.
        /// </summary>
        Vector2 _minMaxCurrent = Vector2.Zero;

        protected Control RootControl;
        Texture2D _rootTexture;
        Texture2D _scrollTexture;

        ImageControl _sliderBg;
        ScrollbarControl _scrollBar;
        TextControl _textControl;

        /// <summary>
        /// Read by ResetScrollBar, so it must be set before LoadContent and is reapplied on every
        /// orientation change.
        /// </summary>
        protected float InitialValue;
        protected float Value
        {
            // Inverted fraction of the band. In portrait (0.43 to 0.575), a raw 0.5 gives 1 - 0.07
            // / 0.145 ≈ 0.517; raw 0.43 gives 1 and raw 0.575 gives 0.
            get { return 1f - (_scrollBar.Value - _minMaxCurrent.X) / (_minMaxCurrent.Y - _minMaxCurrent.X); }
            set { _scrollBar.Value = Math.Abs ((value * (_minMaxCurrent.Y - _minMaxCurrent.X)) + _minMaxCurrent.X - 1f); }
        }

        EventHandler<EventArgs> _orientationHandler;
        public SliderMessageBox (string title) : base (title, "", MessageBoxButton.Accept | MessageBoxButton.Reject)
        {
            Padding *= 2; 
            Message = "                                           \n ";
            EnabledGestures = GestureType.Tap | GestureType.Hold | GestureType.HorizontalDrag | GestureType.VerticalDrag;
        }

        void Window_OrientationChanged (object sender, EventArgs e)
        {
            ResetScrollBar ();
        }

        /// <summary>
        /// Resets the scroll bar value to the settings value
        /// </summary>
        protected virtual void ResetScrollBar ()
        {
            // Portrait and landscape each get their own band, scrollbar offset and background
            // position. The label is placed 50 left of the background in both.
            if (GameRegions.CurrentOrientation == DisplayOrientation.Portrait)
            {
                _minMaxCurrent = _minMaxPortrait;
                _scrollBar.Offset = 240;
                _sliderBg.Position = new Vector2 (190, 340);
            }
            else
            {
                _minMaxCurrent = _minMaxLandscape;
                _scrollBar.Offset = 400;
                _sliderBg.Position = new Vector2 (350, 180);
            }

            _textControl.Position = _sliderBg.Position - new Vector2 (50, 0);

            _scrollBar.HandleInput (ScreenManager.InputState);

            _scrollBar.Visible = true;
            // Reloads InitialValue, so a rotation or resize replaces any unsaved slider movement
            // with the starting value.
            Value = InitialValue;
            _textControl.Text = Value.ToString ("F2");
        }

        public override void LoadContent ()
        {
            // Kept in a field so UnloadContent can remove the same delegate from both events it is
            // added to.
            _orientationHandler = Window_OrientationChanged;
            ScreenManager.Game.Window.OrientationChanged += _orientationHandler;  //handle orientation change to play nice when sliders are still active
            ScreenManager.Game.Window.ClientSizeChanged += _orientationHandler; //simulator doesn't support rotation so we listen for size change instead
            _rootTexture = LibraryContentManager.GetInstance (ScreenManager.Game.Services)
                .Load<Texture2D> ("RenbeTecTextures/blank");

            // A 1x1 white texture is created here and disposed in UnloadContent. The blank root
            // texture comes from a content manager and is not disposed here.
            _scrollTexture = new Texture2D (ScreenManager.GraphicsDevice, 1, 1);
            _scrollTexture.SetData (new Color[] { Color.White });

            _sliderBg = new ImageControl (ScreenManager.Game.Content.Load<Texture2D> ("Textures/SliderBg"),
                   Vector2.Zero);



            _scrollBar = new ScrollbarControl (ScrollbarType.Vertical, _scrollTexture, Color.White,
                                           new Vector2 (40, 10), 300);

            _textControl = new TextControl (Value.ToString (), ScreenManager.Font,
                                       Color.White, Vector2.Zero);

            RootControl = new Control (ControllingPlayer);

            RootControl.AddChild (_sliderBg);
            RootControl.AddChild (_scrollBar);
            RootControl.AddChild (_textControl);

            // Runs after the controls exist because it positions them and sets the scrollbar
            // value.
            ResetScrollBar ();
            base.LoadContent ();

        }

        public override void UnloadContent ()
        {
            ScreenManager.Game.Window.OrientationChanged -= _orientationHandler;
            ScreenManager.Game.Window.ClientSizeChanged -= _orientationHandler;
            _scrollTexture.Dispose ();
            base.UnloadContent ();
        }

        public override void Update (GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            RootControl.Update (gameTime);
            base.Update (gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }

        public override void HandleInput (InputState input)
        {
            // Controls get input before the base dialog. The clamp afterwards pulls any drag past
            // the band back to its edge; in landscape a raw 0.7 becomes 0.630, which is Value 0.
            RootControl.HandleInput (input);
            base.HandleInput (input);

            _scrollBar.Visible = true; //always visible
            _scrollBar.Value = MathHelper.Clamp (_scrollBar.Value, _minMaxCurrent.X, _minMaxCurrent.Y);
            _textControl.Text = Value.ToString ("F2");

            if (!IsExiting)
            {
                // The grey tint follows Value (0.5 gives mid grey) and is left unchanged once the
                // dialog is exiting.
                _sliderBg.Color = new Color (Value, Value, Value, 1f);
            }
        }

        public override void Draw (GameTime gameTime)
        {
            // The controls are drawn after the base dialog so they appear on top of it.
            base.Draw (gameTime);
            Control.BatchDraw (RootControl, ScreenManager.GraphicsDevice,
                                ScreenManager.SpriteBatch, Vector2.Zero, gameTime, _rootTexture, ResolutionManager.Scale);
        }

    }

}

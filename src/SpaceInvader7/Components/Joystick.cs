/*
 * Turns touch, gamepad and keyboard input into one horizontal stick value plus fire, two start and
 * logo flags. It also draws the stick sprite shifted by that value. When no robot is running,
 * HandleInput clears the state and rebuilds it from touches, then the gamepad, then the keyboard,
 * so a later source wins on the stick value. During auto-play a JoystickRobot drives the stick and
 * fire flag: Update resets all flags and copies the robot's current step, and HandleInput skips
 * its reset and touch steering. Subclasses supply the rectangles and the texture.
 */
namespace SpaceInvader7.Components
{
    using System;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;
    using RenbeTec;
    using RenbeTec.Components;
    using RenbeTec.GameState;

    public class Joystick : DrawableGameComponent
    {
        /// <summary>
        /// Pixels the stick sprite moves from rest at full deflection: Value 1 moves it 12 pixels
        /// right, Value -0.5 moves it 6 pixels left.
        /// </summary>
        const float MAX_MOVE = 12;

        protected Texture2D Texture;
        /// <summary>
        /// Inner touch zone; analog steering maps a point's X within it to a value from -1 to just
        /// under 1.
        /// </summary>
        protected Rectangle JoystickArea;
        /// <summary>
        /// Wider zone used for digital taps and for clamped analog steering outside the inner zone.
        /// </summary>
        protected Rectangle JoystickAreaExtended;
        protected Rectangle JoystickDefaultRect;
        protected Rectangle FireButtonBounds;
        protected Rectangle StartButton1Bounds;
        protected Rectangle StartButton2Bounds;
        protected Rectangle LogoBounds;

        /// <summary>
        /// Only its X follows Value; Y and size stay as the subclass set them through Bounds.
        /// </summary>
        protected Rectangle _joystickRect;

        private float _value;

        private JoystickRobot _robot;

        /// <summary>
        /// Static, so one switch sets digital or analog steering for every joystick; digital snaps
        /// Value to -1 or 1.
        /// </summary>
        public static bool IsDigital = true;

        public static event EventHandler AutoPlayComplete;

        /// <summary>
        /// Raises the event first, then disposes and drops the robot, so IsFinished is not polled
        /// again and the next HandleInput resumes clearing and touch steering.
        /// </summary>
        protected virtual void OnAutoPlayComplete()
        {
            if (AutoPlayComplete != null)
                AutoPlayComplete(this, EventArgs.Empty);

            if (_robot != null)
                _robot.Dispose();
            _robot = null;
        }

        public bool IsFireButtonPressed { get; protected set; }

        public bool IsStartButton1Pressed { get; protected set; }

        public bool IsStartButton2Pressed { get; protected set; }

        public bool IsLogoPressed { get; protected set; }

        /// <summary>
        /// The new robot starts at its first scripted step.
        /// </summary>
        public void StartAutoPlay()
        {
            _robot = new JoystickRobot(this.Game);
        }

        public void StopAutoPlay()
        {
            if(_robot != null)
                _robot.Dispose();
            _robot = null;
        }

        public float Value
        {
            get { return _value; }
            // Setting Value also moves the sprite: with JoystickDefaultRect.X 64 and Value -1, X
            // becomes 64 - 12 = 52; the cast truncates toward zero.
            set
            {
                _value = value;
                _joystickRect.X = (int)(JoystickDefaultRect.X + Value * MAX_MOVE);
            }
        }

        public Rectangle Bounds
        {
            get { return _joystickRect; }
            protected set { _joystickRect = value; }
        }

        public Joystick(Game game)
            : base(game)
        {
        }

        public void HandleInput(InputState input, PlayerIndex? playerIndex)
        {
            // A null index falls back to player one; it only selects the gamepad state.
            playerIndex = playerIndex ?? PlayerIndex.One;

            // Without a robot each flag starts false, so a press lasts only while held; with a
            // robot, the values Update wrote are kept.
            if (_robot == null)
            {
                Value = 0f;

                IsFireButtonPressed = IsStartButton1Pressed = IsStartButton2Pressed = IsLogoPressed = false;
            }

            foreach (var touch in input.TouchState)
            {
                // Lifted fingers neither steer nor press.
                if (touch.State == Microsoft.Xna.Framework.Input.Touch.TouchLocationState.Released)
                    continue;

                var position = touch.Position;

                var point = new Point((int)position.X, (int)position.Y);

                // During auto-play a touch cannot steer or fire, but it can still press start or
                // the logo.
                if (_robot == null)
                {
                    UpdateValue(point);

                    if (FireButtonBounds.Contains(point))
                        IsFireButtonPressed = true;
                }

                // The else chain lets one touch set at most one of these flags, checked as start
                // 1, then start 2, then logo.
                if (StartButton1Bounds.Contains(point))
                    IsStartButton1Pressed = true;
                else
                    if (StartButton2Bounds.Contains(point))
                        IsStartButton2Pressed = true;
                    else
                        if (LogoBounds.Contains(point))
                            IsLogoPressed = true;

            }

            // Read our Game Pad and DPad controls
            var gamepad = input.CurrentGamePadStates[(int)playerIndex.Value];

            // A resting thumbstick reads exactly zero and is skipped, so it does not overwrite a
            // value set by touch.
            if (gamepad.ThumbSticks.Left.X != 0)
            {
                if (IsDigital)
                {
                    // In digital mode a deflection of 0.1 or less is ignored and anything larger
                    // snaps to full travel, e.g. -0.3 gives -1.
                    if (Math.Abs(gamepad.ThumbSticks.Left.X) > 0.1f)
                        Value = gamepad.ThumbSticks.Left.X < 0 ? -1 : 1;
                }
                else
                    Value = gamepad.ThumbSticks.Left.X;
            }

            // The D-pad and keys are checked after the thumbstick and override it; when both
            // directions are held, right wins because it is checked last.
            if (gamepad.DPad.Left == ButtonState.Pressed)
                Value = -1f;

            if (gamepad.DPad.Right == ButtonState.Pressed)
                Value = 1f;

            if (gamepad.Buttons.A == ButtonState.Pressed)
                IsFireButtonPressed = true;

            if (gamepad.Buttons.X == ButtonState.Pressed)
                IsStartButton1Pressed = true;

            if (gamepad.Buttons.Y == ButtonState.Pressed)
                IsStartButton2Pressed = true;

            // The keyboard is always read from slot 0, whatever playerIndex is.
            var keyboard = input.CurrentKeyboardStates[0];
            if (keyboard.IsKeyDown(Keys.Z))
                Value = -1f;

            if (keyboard.IsKeyDown(Keys.X))
                Value = 1f;

            if (keyboard.IsKeyDown(Keys.M))
                IsFireButtonPressed = true;

            if (keyboard.IsKeyDown(Keys.NumPad1) || keyboard.IsKeyDown(Keys.D1))
                IsStartButton1Pressed = true;

            if (keyboard.IsKeyDown(Keys.NumPad2) || keyboard.IsKeyDown(Keys.D2))
                IsStartButton2Pressed = true;

        }

        /// <summary>
        /// Each frame of auto-play advances the robot one step and copies the current instruction's
        /// stick and fire values. The start and logo flags are cleared. Once the robot reports
        /// finished, OnAutoPlayComplete removes it, and all flags stay false for that frame.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            if (_robot != null)
            {
                Value = 0;
                IsFireButtonPressed = IsStartButton1Pressed = IsStartButton2Pressed = IsLogoPressed = false;

                _robot.Update(gameTime);
                if (_robot.IsFinished)
                    OnAutoPlayComplete();
                else
                {
                    var joystickEvent = _robot.GetCurrentInstruction();
                    Value = joystickEvent.Value;
                    IsFireButtonPressed = joystickEvent.Fire;
                }
            }
            base.Update(gameTime);
        }

        /// <summary>
        /// Returns Value after possibly changing it; points outside the relevant zone leave it
        /// unchanged. In digital mode, with landscape area X 28 width 120, the centre is 88, so a
        /// tap at X 100 gives 1. In analog mode X 58 gives (58-28-60)/60 = -0.5, while X 300 in the
        /// extended zone gives 3.53, clamped to 1.
        /// </summary>
        public float UpdateValue(Point point)
        {
            if (IsDigital)
            {
                // Digital tap left or right
                if (JoystickAreaExtended.Contains(point))
                {
                    var center = JoystickArea.Width / 2f;
                    Value = (point.X > JoystickArea.X + center ? 1 : -1);
                }
            }
            else
            {
                if (JoystickArea.Contains(point))
                {
                    var origin = JoystickArea.X;
                    var center = JoystickArea.Width / 2f;
                    Value = (point.X - origin - center) / center;
                }
                else if (JoystickAreaExtended.Contains(point))
                {
                    var origin = JoystickArea.X;
                    var center = JoystickArea.Width / 2f;
                    Value = MathHelper.Clamp((point.X - origin - center) / center, -1, 1);
                }
            }

            return Value;
        }

        public override void Draw(GameTime gameTime)
        {
            // Draws through the SpriteBatch registered as a game service, stretching the texture
            // to Bounds.
            var sb = Game.Services.GetService(typeof(SpriteBatch)) as SpriteBatch;

            sb.Draw(Texture, Bounds, Color.White);
            base.Draw(gameTime);
        }
    }
}

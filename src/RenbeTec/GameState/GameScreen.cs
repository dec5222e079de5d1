/*
 * Base class for a screen on the ScreenManager's stack. Each Update moves TransitionPosition
 * between 1 (fully off) and 0 (fully on) according to whether the screen is exiting, covered or
 * uncovered, and sets ScreenState to match. Components are updated only while the screen is active
 * and are drawn from Draw. ScreenManager calls Initialize once, after LoadContent, and removes an
 * exiting screen once its off-transition ends. Serialize and Deserialize only raise events, and
 * subclasses may override them to save their own data.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;

namespace RenbeTec.GameState
{
    /// <summary>
    /// A layer of the game (a menu, the gameplay, a popup) managed by the ScreenManager. It
    /// transitions on when added and off when it exits, and owns components that are updated while
    /// it is active and drawn with it.
    /// </summary>
    public abstract class GameScreen
    {
        private readonly OrderableGameComponentCollection _components = new OrderableGameComponentCollection();
        /// <summary>
        /// Set from each Update call; IsActive reads it.
        /// </summary>
        private bool _otherScreenHasFocus;

        public event EventHandler<SerializingEventArgs> Serializing;
        public event EventHandler<SerializingEventArgs> Deserializing;
        public event EventHandler Initialized;

        public bool IsPopup { get; set; }
        public bool IsSticky { get; set; }
        /// <summary>
        /// ScreenManager.SerializeState skips screens that set this to false.
        /// </summary>
        public bool IsSerializable { get; set; } = true;
        public TimeSpan TransitionOnTime { get; set; } = TimeSpan.Zero;
        public TimeSpan TransitionOffTime { get; set; } = TimeSpan.Zero;
        /// <summary>
        /// A new screen starts fully off (1) and moves toward 0 while transitioning on.
        /// </summary>
        public float TransitionPosition { get; protected set; } = 1f;
        /// <summary>
        /// 0 when the screen is fully off and 1 when fully on; menu drawing multiplies colours by
        /// it.
        /// </summary>
        public float TransitionAlpha { get { return 1f - TransitionPosition; } }
        public ScreenState ScreenState { get; protected set; } = ScreenState.TransitionOn;
        public bool IsExiting { get; protected internal set; }
        public bool IsInitialized { get; private set; }
        public PlayerIndex? ControllingPlayer { get; set; }
        public GestureType EnabledGestures { get; set; } = GestureType.None;
        public ScreenManager ScreenManager { get; internal set; }

        public bool IsActive
        {
            get
            {
                // Active means focused and either transitioning on or fully on. A popup above this
                // screen takes focus, so the screen stays drawn but stops getting component
                // updates.
                return !_otherScreenHasFocus &&
                       (ScreenState == ScreenState.TransitionOn || ScreenState == ScreenState.Active);
            }
        }

        public OrderableGameComponentCollection Components
        {
            get { return _components; }
        }

        public virtual void LoadContent()
        {
        }

        public virtual void UnloadContent()
        {
        }

        internal void Initialize()
        {
            // Runs once per screen, because ScreenManager checks IsInitialized before calling
            // this.
            _components.Initialize();
            IsInitialized = true;
            OnInitialized();
        }

        protected virtual void OnInitialized()
        {
            Initialized?.Invoke(this, EventArgs.Empty);
        }

        public virtual void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            _otherScreenHasFocus = otherScreenHasFocus;

            if (IsExiting)
            {
                ScreenState = ScreenState.TransitionOff;
                // Once the off-transition reaches 1, the screen leaves the stack, and content is
                // unloaded if the manager is initialized.
                if (!UpdateTransition(gameTime, TransitionOffTime, 1))
                {
                    ScreenManager.RemoveScreen(this);
                }
            }
            else if (coveredByOtherScreen)
            {
                // A sticky screen keeps its state when covered instead of fading out.
                // ScreenManager.Draw draws every state except Hidden.
                if (IsSticky)
                {
                    // stays drawn under the screen that covers it
                    ScreenState = ScreenState.Sticky;
                }
                else
                {
                    // A covered non-sticky screen fades toward 1 and becomes Hidden when it gets
                    // there, which stops it being drawn.
                    ScreenState = UpdateTransition(gameTime, TransitionOffTime, 1) ? ScreenState.TransitionOff : ScreenState.Hidden;
                }
            }
            else
            {
                // An uncovered screen moves toward 0; this also brings a previously hidden screen
                // back once whatever covered it is gone.
                ScreenState = UpdateTransition(gameTime, TransitionOnTime, -1) ? ScreenState.TransitionOn : ScreenState.Active;
            }

            if (IsActive)
            {
                _components.Update(gameTime);
            }
        }

        private bool UpdateTransition(GameTime gameTime, TimeSpan time, int direction)
        {
            // The step is the fraction of the transition time that this frame took. For example, a
            // 16.67 ms frame with a 0.5 s transition gives 0.0333, so the transition takes about
            // 30 frames. A zero transition time gives a step of 1, finishing in a single update.
            float delta = time == TimeSpan.Zero ? 1f : (float)(gameTime.ElapsedGameTime.TotalMilliseconds / time.TotalMilliseconds);

            TransitionPosition += delta * direction;

            // Returns false once the end is reached or passed and clamps the position into [0,1];
            // otherwise returns true while the transition is still running.
            if ((direction < 0 && TransitionPosition <= 0) || (direction > 0 && TransitionPosition >= 1))
            {
                TransitionPosition = MathHelper.Clamp(TransitionPosition, 0, 1);
                return false;
            }

            return true;
        }

        public virtual void HandleInput(InputState input)
        {
        }

        public virtual void Draw(GameTime gameTime)
        {
            _components.Draw(gameTime);
        }

        public virtual void Serialize(Stream stream)
        {
            Serializing?.Invoke(this, new SerializingEventArgs(stream));
        }

        public virtual void Deserialize(Stream stream)
        {
            Deserializing?.Invoke(this, new SerializingEventArgs(stream));
        }

        public void ExitScreen()
        {
            // With no off-transition the screen leaves at once. Otherwise IsExiting makes Update
            // run the fade-out and remove the screen when it ends.
            if (TransitionOffTime == TimeSpan.Zero)
            {
                ScreenManager.RemoveScreen(this);
            }
            else
            {
                IsExiting = true;
            }
        }
    }
}

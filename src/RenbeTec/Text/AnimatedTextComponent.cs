/*
 * Draws a string through a bitmap font, either revealing it one character per timer tick (Typing)
 * or toggling visibility on each tick (Flash). It can also copy its state to and from a plain
 * serializable class. An inner TimerComponent drives the animation: this component's Update
 * forwards game time to it, and the timer's Tick and Stopped events advance the frame or end the
 * animation. Run resets the frame and switches the component on. Deserialize always restores
 * runtime state but restores layout fields only when EnableStaticDeserialization is set.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using RenbeTec.Components;
using RenbeTec.VertexTypes;
using System.Xml.Serialization;
using System.IO.IsolatedStorage;

namespace RenbeTec.Text
{
    /// <summary>
    /// Mirrors the component's fields one to one; the font, sprite batch and event handlers have no
    /// counterpart here, so a deserialized component keeps its own.
    /// </summary>
    [Serializable]
    public class AnimatedTextComponent_Serializable
    {
        public TimerComponent_Serializable _timer;
        public AnimatedTextMode _mode;
        public int _currentFrame;
        public string _text;
        public float _scale;
        public float _rotation;
        public float _layerDepth;
        public Vector2 _origin;
        public SpriteEffects _spriteEffects;
        public Vector2 Location;
        public Color Color;
        public Boolean Enabled;
        public Boolean Visible;
    }

    [XmlInclude(typeof(AnimatedTextComponent_Serializable))]
    public class AnimatedTextComponent : DrawableGameComponent, ISerializable, INeedSpriteBatch
    {        
        #region Fields
        private AnimatedTextMode _mode;
        private BitmapFontComponent _font;
        private TimerComponent _timer;
        private int _currentFrame;
        private string _text;
        private float _scale;
        private float _rotation;
        private float _layerDepth;
        private Vector2 _origin;
        private SpriteEffects _spriteEffects;
        public event EventHandler AnimationComplete;
        #endregion

        #region PublicMethods
        public AnimatedTextMode Mode { get { return _mode; } set { _mode = value; } }
        public SpriteBatch SpriteBatch { get; set; }
        public int CurrentFrame
        {
            get
            {
                return _currentFrame;
            }
            // Wraps the value modulo Text.Length + 1, so for non-negative input the frame stays
            // within 0..Length; with "abc", setting 5 gives 1. Text must be non-null.
            set
            {
                _currentFrame = value % (Text.Length + 1);
            }
        }
        public string Text
        {
            get
            {
                return _text;
            }
            // Clamps the current frame into the new text's length; for example, frame 7 with new
            // text "hi" becomes 2.
            set
            {
                _text = value;
                _currentFrame = MathHelper.Clamp(_currentFrame, 0, _text.Length);
            }
        }
        public AnimatedTextComponent(Game game, BitmapFontComponent font, TimeSpan frameDelay, AnimatedTextMode mode)
            : this(game, font, frameDelay, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0f, mode)
        {
        }
        public AnimatedTextComponent(Game game, BitmapFontComponent font, TimeSpan frameDelay, float scale)
            : this(game, font, frameDelay, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f, AnimatedTextMode.Typing)
        {
        }
        public AnimatedTextComponent(Game game, BitmapFontComponent font, TimeSpan frameDelay) : this(game, font, frameDelay, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0f, AnimatedTextMode.Typing)
        {
        }

        public bool EnableStaticDeserialization = true;
        private bool _serializationEnabled = true;
        public Vector2 Location = Vector2.Zero;
        public Color Color = Color.Black;

        /// <summary>
        /// The component starts disabled, and in Typing mode also hidden, so nothing appears and
        /// the timer does not advance until Run is called.
        /// </summary>
        public AnimatedTextComponent(Game game, BitmapFontComponent font, TimeSpan frameDelay, float rotation, Vector2 origin, float scale, SpriteEffects spriteEffects, float layerDepth, AnimatedTextMode mode)
            : base(game)
        {
            _font = font;
            _rotation = rotation;
            _origin = origin;
            _scale = scale;
            _spriteEffects = spriteEffects;
            _layerDepth = layerDepth;
            _mode = mode;

            // create a timer which will serve as the animation duration
            _timer = new TimerComponent(game, frameDelay);
            _timer.Stopped += (s, e) =>
            {                
                OnAnimationComplete();
            };

            // In Typing mode each tick reveals one more character and stops the timer once the
            // whole text is shown, which leads to OnAnimationComplete. In Flash mode each tick
            // toggles Visible.
            _timer.Tick += (s, e) =>
            {
                if (_mode == AnimatedTextMode.Typing)
                {
                    _currentFrame++;
                    if (_currentFrame == Text.Length)
                        _timer.Stop();                       
                }
                else if (_mode == AnimatedTextMode.Flash)
                {                    
                    Visible = !Visible;
                }
            };

            this.Enabled = false;
            if (_mode == AnimatedTextMode.Typing)
            {
                this.Visible = false;
            }
        }

        /// <summary>
        /// Forces Visible to true, so a flashing text ends up shown, and Enabled to false, before
        /// notifying subscribers.
        /// </summary>
        protected virtual void OnAnimationComplete()
        {
            this.Visible = true;
            this.Enabled = false;
            EventHandler handler = AnimationComplete;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The timer advances only through this call, so its ticks happen only when this
        /// component's Update runs.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            _timer.Update(gameTime);
            base.Update(gameTime);
        }

        /// <summary>
        /// In Typing mode only the first _currentFrame characters are drawn; for example, "Hello"
        /// at frame 2 draws "He". SpriteBatch must be assigned, and this method calls neither Begin
        /// nor End, so the caller's batch must already be open.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            var text = _mode == AnimatedTextMode.Typing && Text.Length >= _currentFrame
                ? Text.Substring(0, _currentFrame)
                : Text;

            _font.DrawText(SpriteBatch, text, Location, Color, _rotation, _origin, _scale, _spriteEffects, _layerDepth);
            base.Draw(gameTime);
        }
        #endregion

        #region Very useful public Methods

        public void Run()
        {
            this.Run(TimeSpan.Zero);
        }

        /// <summary>
        /// Resets the reveal to zero characters, shows and enables the component, then hands the
        /// duration to the timer; the parameterless overload passes TimeSpan.Zero.
        /// </summary>
        public void Run(TimeSpan duration)
        {
            _currentFrame = 0;
            this.Enabled = this.Visible = true;
            _timer.Run(duration);
        }

        public void Stop()
        {
            _timer.Stop();
        }

        #endregion
        public AnimatedTextComponent_Serializable Serialize()
        {
            return new AnimatedTextComponent_Serializable()
            {                
                _currentFrame = this._currentFrame,
                _mode = this._mode,
                _origin = this._origin,
                _rotation = this._rotation,
                _scale = this._scale,
                _spriteEffects = this._spriteEffects,
                _layerDepth = this._layerDepth,
                _text = this._text,
                _timer = this._timer.Serialize(),
                Color = this.Color,
                Enabled = this.Enabled,
                Location = this.Location,
                Visible = this.Visible
            };
        }
        /// <summary>
        /// Fields are set directly, so the Text setter's clamp does not run and the restored frame
        /// is not checked against the restored text.
        /// </summary>
        public void Deserialize(AnimatedTextComponent_Serializable serialized)
        {
            this._currentFrame = serialized._currentFrame;            
            this.Enabled = serialized.Enabled;
            this.Visible = serialized.Visible; 
            this._timer.Deserialize(serialized._timer);

            if (EnableStaticDeserialization)
            {                
                this._mode = serialized._mode;
                this._origin = serialized._origin;
                this._rotation = serialized._rotation;
                this._scale = serialized._scale;
                this._spriteEffects = serialized._spriteEffects;
                this._layerDepth = serialized._layerDepth;
                this._text = serialized._text;
                this.Color = serialized.Color;
                this.Location = serialized.Location;
                
            }
        }

        object ISerializable.Serialize()
        {
            return this.Serialize();
        }

        /// <summary>
        /// A null argument also fails the type test and throws InvalidCastException.
        /// </summary>
        void ISerializable.Deserialize(object serialized)
        {
            if (!(serialized is AnimatedTextComponent_Serializable))
            {
                throw new InvalidCastException("serialized is not of type AnimatedTextComponent_Serializable");
            }
            this.Deserialize((AnimatedTextComponent_Serializable)serialized);            
        }

        bool ISerializable.SerializationEnabled
        {
            get
            {
                return _serializationEnabled;
            }
            set
            {
                _serializationEnabled = value;
            }
        }
    }
}

/*
 * Plays a multi-line message one line after another. LoadContent builds centered
 * AnimatedTextComponent lines and chains each line's AnimationComplete to start the next; the last
 * one hides this component and raises its own AnimationComplete. Run resets the lines and starts
 * the first, and Update and Draw forward only to enabled or visible lines. Deserialize only stores
 * saved state, and LoadContent applies it. WellDoneMessengerFinal swaps in different text.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using RenbeTec;
using RenbeTec.Text;

namespace SpaceInvader7.Components
{
    public class WellDoneMessager : DrawableGameComponent, INeedSpriteBatch
    {
        /// <summary>
        /// Held from Deserialize until LoadContent applies it and then sets it back to null.
        /// </summary>
        private WellDoneMessager_Serializable _serializedData;

        /// <summary>
        /// One component per Speech entry, created in LoadContent, and null before then.
        /// </summary>
        protected AnimatedTextComponent[] Lines;

        public event System.EventHandler AnimationComplete;

        /// <summary>
        /// Disables and hides this component before notifying subscribers.
        /// </summary>
        protected virtual void OnAnimationComplete()
        {
            Stop();

            if (AnimationComplete != null)
                AnimationComplete(this, System.EventArgs.Empty);
        }

        public SpriteBatch SpriteBatch
        {
            get;
            set;
        }

        public void SetColor(Color color)
        {
            // Before LoadContent there are no lines, so the call does nothing.
            if (Lines == null)
                return;

            foreach (var line in Lines)
                line.Color = color;
        }

        /// <summary>
        /// Trailing spaces stay in each line's Text but are trimmed before centering, so they don't
        /// shift the line.
        /// </summary>
        protected string[] Speech =
        {
            "WELL DONE EARTHLING.",
            "THIS TIME YOU WIN.         ",
            "YOU HAVE EARNED RESPECT.           ",
            "BUT IT WILL NOT SAVE YOU.          ",
            "NOW DO BATTLE WITH OUR",
            "ENHANCED            ",
            "SUPER FORCES!                                         "
        };

        public WellDoneMessager(Game game) : base(game)
        {
        }

        /// <summary>
        /// Builds one line with the given delay in milliseconds at y coordinate y*spacer, for
        /// example 4*16 = 64. It copies whatever SpriteBatch is set at that moment into the line.
        /// </summary>
        private AnimatedTextComponent CreateCenteredLine(BitmapFontComponent font,
            string text, int y, double delay, int spacer)
        {
            var line =
                new AnimatedTextComponent(Game, font,
                    System.TimeSpan.FromMilliseconds(delay))
                {
                    Text = text,
                    Color = SpriteSheet.ColorMain,
                    SpriteBatch = SpriteBatch,
                    EnableStaticDeserialization = false
                };

            SetCenteredLine(line, font, (y*spacer));
            return line;
        }

        protected void SetCenteredLine(AnimatedTextComponent line,
            BitmapFontComponent font, int yPos)
        {
            // Centers on the game bounds by subtracting half the trimmed text's measured width; a
            // width of 160 puts the line at Center.X - 80.
            line.Location =
                new Vector2(GameRegions.GameBounds.Center.X -
                            font.MeasureText(line.Text.Trim()).X/2f,
                    yPos);
        }

        protected override void LoadContent()
        {
            // The as cast gives null if no BitmapFontComponent is registered as a service.
            var font =
                Game.Services.GetService(typeof (BitmapFontComponent)) as
                    BitmapFontComponent;
            // Sized from Speech, which a subclass constructor may already have replaced.
            Lines = new AnimatedTextComponent[Speech.Length];

            int pos = 4;
            for (int i = 0; i < Speech.Length; i++)
            {
                if (i == 3 || i == 4)
                    pos++;
                Lines[i] = CreateCenteredLine(font, Speech[i], pos++, 100, 16);
            }

            // Each finished line starts the next. The fixed indices need at least seven lines:
            // fewer throws, and any extra lines never start.
            Lines[0].AnimationComplete += (s, e) => Lines[1].Run();
            Lines[1].AnimationComplete += (s, e) => Lines[2].Run();
            Lines[2].AnimationComplete += (s, e) => Lines[3].Run();
            Lines[3].AnimationComplete += (s, e) => Lines[4].Run();
            Lines[4].AnimationComplete += (s, e) => Lines[5].Run();
            Lines[5].AnimationComplete += (s, e) => Lines[6].Run();
            Lines[6].AnimationComplete += (s, e) => OnAnimationComplete();

            // Restores saved state after the lines exist and are chained. The saved Lines array
            // needs at least as many entries as Lines, and clearing it makes a later LoadContent
            // start fresh.
            if (_serializedData != null)
            {
                for (int i = 0; i < Lines.Length; i++)
                {
                    Lines[i].Deserialize(_serializedData.Lines[i]);
                }

                Enabled = _serializedData.Enabled;
                Visible = _serializedData.Visible;
                _serializedData = null;
            }

            base.LoadContent();
        }

        public void Stop()
        {
            // Only this component turns off; each line keeps its state until the next Run.
            Enabled = Visible = false;
        }

        public void Run()
        {
            // Needs LoadContent to have run first. Every line is reset to hidden, disabled and
            // frame zero, and only the first starts; the chain starts the rest.
            Enabled = Visible = true;

            foreach (var line in Lines)
            {
                line.Enabled = line.Visible = false;
                line.CurrentFrame = 0;
            }

            Lines[0].Run();
        }

        public override void Update(GameTime gameTime)
        {
            // The lines are updated only through this component, and only while each one is
            // enabled.
            foreach (var line in Lines)
            {
                if (line.Enabled)
                    line.Update(gameTime);
            }

            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            // Likewise, each line is drawn only while it is visible.
            foreach (var line in Lines)
            {
                if (line.Visible)
                    line.Draw(gameTime);
            }

            base.Draw(gameTime);
        }

        public WellDoneMessager_Serializable Serialize()
        {
            // Captures this component's flags plus each line's state in order, so Lines must
            // already exist.
            var result = new WellDoneMessager_Serializable
            {
                Enabled = Enabled,
                Visible = Visible
            };

            result.Lines = new AnimatedTextComponent_Serializable[Lines.Length];
            for (int i = 0; i < Lines.Length; i++)
            {
                result.Lines[i] = Lines[i].Serialize();
            }

            return result;
        }

        public void Deserialize(WellDoneMessager_Serializable serialized)
        {
            // Takes effect only when LoadContent next runs.
            _serializedData = serialized;
        }
    }

    /// <summary>
    /// Replaces Speech in the constructor, before LoadContent reads it, and keeps seven lines so
    /// the chain and row layout still fit.
    /// </summary>
    public class WellDoneMessengerFinal : WellDoneMessager
    {
        public WellDoneMessengerFinal(Game game) : base(game)
        {
            Speech = new string[]
            {
                "CONGRATULATIONS EARTHLING",
                "YOU HAVE BEATEN US!        ",
                "OUR WARRIORS SALUTE YOU.           ",
                "BUT NOW YOU MUST DIE!              ",
                "THY PUNY PLANET WILL NOW",
                "SUCCUMB TO OUR FINAL         ",
                "FORCES OF DOOM!                                         "
            };
        }
    }
}

/*
 * Shows an attract-mode taunt screen whose text lines animate one after another, then tells the
 * caller it is done. LoadContent builds twelve AnimatedTextComponent lines and links them so that
 * each line's AnimationComplete runs the next. Run resets every line and starts the first. Update
 * and Draw pass time only to lines that are enabled or visible. After the ten taunt lines the page
 * hides them, shows a two-line button prompt, flashes the second prompt line and raises
 * AnimationComplete. SpriteBatch must be set before LoadContent, and Run needs LoadContent to have
 * run.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SpaceInvader7.Components;
using System;
using RenbeTec.Text;

namespace SpaceInvader7.Components
{
    public class AttractPage2 : DrawableGameComponent, RenbeTec.INeedSpriteBatch
    {
        #region Members

        /// <summary>
        /// Entries 0 to 9 hold the taunt and 10 and 11 the button prompt.
        /// </summary>
        private AnimatedTextComponent[] _lines;
        private SpriteBatch _spriteBatch;

        #endregion Members

        public AttractPage2(Game game)
            : base(game)
        {        
        }

        #region Events

        public event EventHandler AnimationComplete;
        /// <summary>
        /// Raised once the prompt has finished flashing; the null check skips the call when nobody
        /// is subscribed.
        /// </summary>
        protected virtual void OnAnimationComplete()
        {
            if (AnimationComplete != null)
                AnimationComplete(this, EventArgs.Empty);
        }

        #endregion Events

        #region Properties

        public SpriteBatch SpriteBatch
        {
            get { return _spriteBatch; }
            set { _spriteBatch = value; }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Centers the trimmed text horizontally on the game area and places it at y * spacer
        /// pixels, so trailing spaces in Text do not shift the centering. The batch in SpriteBatch
        /// is assigned to the line now, so setting this page's property later does not reach lines
        /// already built.
        /// </summary>
        private AnimatedTextComponent CreateCenteredLine(BitmapFontComponent font, string text, int y, double delay, int spacer)
        {
            AnimatedTextComponent line = new AnimatedTextComponent(Game, font, TimeSpan.FromMilliseconds(delay))
                   {
                       Text = text,
                       Color = SpriteSheet.ColorMain,
                       SpriteBatch = SpriteBatch,
                   };

            line.Location = new Vector2(
                GameRegions.GameBounds.Center.X - font.MeasureText(line.Text.Trim()).X / 2,
                y * spacer);

            return line;
        }

        protected override void LoadContent()
        {
            var font = Game.Services.GetService(typeof(BitmapFontComponent)) as BitmapFontComponent;

            _lines = new AnimatedTextComponent[12];

            int y = 3;

            string[] taunt = new string[] { 
                $"EARTHLINGS ARE VERMIN.",
                $"YOU PATHETIC HUMANS",
                $"MUST BE ANNIHILATED BY",
                $"OUR SUPERIOR BEING.", 
                $"WE SMITE THEE AS WE SMITE",
                $"THY KITH AND THY KIN.",
                $"---------------------------",
                $"WE INVITE YOU NOW TO DIE",
                $"IN MOST GLORIOUS BATTLE",
                $"WITH OUR FORCES!                  "
            };

            for (int i = 0; i < taunt.Length; i++)
            {
                if (i == 7) ++y;
                _lines[i] = CreateCenteredLine(font, taunt[i], y++, 100, 16);
            }

            _lines[10] = new AnimatedTextComponent(Game, font, TimeSpan.FromSeconds(0.2))
                   {
                       Text = $"PUSH    ",
                       Location = new Vector2(96, 96),
                       Color = SpriteSheet.ColorMain,
                       SpriteBatch = _spriteBatch,
                   };

            _lines[11] = new AnimatedTextComponent(Game, font, TimeSpan.FromSeconds(0.2))
                   {
                       Text = $"1 OR 2PLAYERS BUTTON",
                       Location = new Vector2(32, 120),
                       Color = SpriteSheet.ColorMain,
                       SpriteBatch = _spriteBatch,
                   };

            _lines[0].AnimationComplete += (s, e) =>
            {
                _lines[1].Run();
            };
            _lines[1].AnimationComplete += (s, e) =>
            {
                _lines[2].Run();
            };
            _lines[2].AnimationComplete += (s, e) =>
            {
                _lines[3].Run();
            };
            _lines[3].AnimationComplete += (s, e) =>
            {
                _lines[4].Run();
            };
            _lines[4].AnimationComplete += (s, e) =>
            {
                _lines[5].Run();
            };
            _lines[5].AnimationComplete += (s, e) =>
            {
                _lines[6].Run();
            };
            _lines[6].AnimationComplete += (s, e) =>
            {
                _lines[7].Run();
            };
            _lines[7].AnimationComplete += (s, e) =>
            {
                _lines[8].Run();
            };
            _lines[8].AnimationComplete += (s, e) =>
            {
                _lines[9].Run();
            };
            _lines[9].AnimationComplete += (s, e) =>
            {
                // The taunt is hidden and rewound to frame 0 before the prompt starts.
                for (int i = 0; i < taunt.Length; i++)
                {
                    _lines[i].CurrentFrame = 0;
                    _lines[i].Visible = false;
                }
                _lines[10].Run();
            };
            _lines[10].AnimationComplete += (s, e) =>
            {
                _lines[11].Run();
            };
            _lines[11].AnimationComplete += (s, e) =>
            {
                if (_lines[11].Mode == AnimatedTextMode.Off)
                {
                    _lines[11].Mode = AnimatedTextMode.Flash;
                    _lines[11].Run(TimeSpan.FromSeconds(10));
                }
                else
                {
                    _lines[11].Mode = AnimatedTextMode.Typing;
                    OnAnimationComplete();
                }
            };

            base.LoadContent();
        }

        /// <summary>
        /// Disables and hides the page; its lines keep their own flags until the next Run resets
        /// them.
        /// </summary>
        public void Stop()
        {
            Enabled = Visible = false;
        }

        public void Run()
        {
            foreach (var line in _lines)
            {
                line.Enabled = line.Visible = false;
                line.CurrentFrame = 0;
            }
            Enabled = Visible = true;

            _lines[0].Run();
        }

        #endregion Methods

        #region Overrides

        /// <summary>
        /// The page advances its lines here, and only those that are enabled.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            foreach (var line in _lines)
            {
                if (line.Enabled)
                    line.Update(gameTime);
            }
            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            foreach (var line in _lines)
            {
                if (line.Visible)
                    line.Draw(gameTime);
            }
            base.Draw(gameTime);
        }

        #endregion Overrides
    }
}

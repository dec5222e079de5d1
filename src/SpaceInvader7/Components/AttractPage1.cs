/*
 * Plays the attract page: it types a title line and a score table one line at a time, and on about
 * half of the runs adds a sprite gag that edits the title before AnimationComplete is raised.
 * LoadContent builds six text lines and chains their AnimationComplete events so that each
 * finished line starts the next, and Run resets all state and starts the first line. Update and
 * Draw drive the enabled lines and a private SpriteManager, which calls back into SpriteUpdate for
 * each sprite. In SpriteUpdate, SpriteType values act as states for the gag. SpriteBatch must be
 * set before LoadContent, because each line copies it when it is created.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using RenbeTec;
using RenbeTec.Sprites;
using RenbeTec.Text;

namespace SpaceInvader7.Components
{
    public class AttractPage1 : DrawableGameComponent, ISpriteClient, INeedSpriteBatch
    {
        /// <summary>
        /// Turned on when the title line finishes, so the score table graphic appears only from the
        /// third line onward.
        /// </summary>
        bool _showAdvanceTable;
        AnimatedTextComponent[] _lines;
        SpriteBatch _spriteBatch;
        SpriteManager _spriteEngine;
        /// <summary>
        /// Chosen anew on every Run; picks the title text and whether the sprite gag replaces the
        /// plain finish.
        /// </summary>
        bool _funny;
        BitmapFontComponent _font;
        public event EventHandler AnimationComplete;

        protected virtual void OnAnimationComplete()
        {
            if (AnimationComplete != null) AnimationComplete(this, EventArgs.Empty);
        }

        public SpriteBatch SpriteBatch
        {
            get { return _spriteBatch; }
            set { _spriteBatch = value; }
        }

        readonly Random _rand = new Random();
        public AttractPage1(Game game) : base(game)
        {
        }

        protected override void LoadContent()
        {
            _spriteEngine = new SpriteManager(Game, this);
            _spriteEngine.Initialize();

            _font = Game.Services.GetService(typeof(BitmapFontComponent)) as BitmapFontComponent;

            _lines = new[]
                         {
                             new AnimatedTextComponent(Game, _font, TimeSpan.FromSeconds(0.2))
                                 {
                                     Text = "PLAY",
                                     Location = new Vector2(96, 64),
                                     Color = SpriteSheet.ColorMain,
                                     SpriteBatch = _spriteBatch
                                 },
                             new AnimatedTextComponent(Game, _font, TimeSpan.FromSeconds(0.2))
                                 {
                                     Text = "????",
                                     Location = new Vector2(48, 88),
                                     Color = SpriteSheet.ColorMain,
                                     SpriteBatch = _spriteBatch
                                 },
                             new AnimatedTextComponent(Game, _font, TimeSpan.FromSeconds(0.2))
                                 {
                                     Text = "=? MYSTERY",
                                     Location = new Vector2(80, 136),
                                     Color = SpriteSheet.ColorMain,
                                     SpriteBatch = _spriteBatch
                                 },
                             new AnimatedTextComponent(Game, _font, TimeSpan.FromSeconds(0.2))
                                 {
                                     Text = "=30 POINTS",
                                     Location = new Vector2(80, 152),
                                     Color = SpriteSheet.ColorMain,
                                     SpriteBatch = _spriteBatch
                                 },
                             new AnimatedTextComponent(Game, _font, TimeSpan.FromSeconds(0.2))
                                 {
                                     Text = "=20 POINTS",
                                     Location = new Vector2(80, 168),
                                     Color = SpriteSheet.ColorMain,
                                     SpriteBatch = _spriteBatch
                                 },
                             new AnimatedTextComponent(Game, _font, TimeSpan.FromSeconds(0.2))
                                 {
                                     Text = "=10 POINTS            ",
                                     Location = new Vector2(80, 184),
                                     Color = SpriteSheet.ColorMain,
                                     SpriteBatch = _spriteBatch
                                 },
                         };

            // Chain: line n's completion runs line n+1, so the six lines appear strictly in order.
            _lines[0].AnimationComplete += delegate
            {
                _lines[1].Run();
            };
            _lines[1].AnimationComplete += delegate
            {
                _showAdvanceTable = true;
                _lines[2].Run();
            };
            _lines[2].AnimationComplete += delegate
            {
                _lines[3].Run();
            };
            _lines[3].AnimationComplete += delegate
            {
                _lines[4].Run();
            };
            _lines[4].AnimationComplete += delegate
            {
                _lines[5].Run();
            };
            // Last line: without the gag, the page completes now; with it, an enemy sprite (type
            // 10) enters at the game area's right edge on the title's row, moving left at 30 units
            // per second, and SpriteUpdate raises completion later.
            _lines[5].AnimationComplete += delegate
            {
                if (_funny == false)
                {
                    OnAnimationComplete();
                }
                else
                {
                    _spriteEngine.Sprites.Add(new Sprite(SpriteSheet.Texture, SpriteSheet.EnemyInitialBounds[0], 2, TimeSpan.FromSeconds(0.1))
                        {
                            SpriteType = 10,
                            Position = new Vector2(GameRegions.GameBounds.Right, _lines[1].Location.Y),
                            Velocity = new Vector2(-30, 0),
                        });
                }
            };

            base.LoadContent();
        }

        public void Stop()
        {
            Enabled = Visible = false;
        }

        public void Run()
        {
            // Next(2) returns 0 or 1, so each outcome has a 50% chance.
            _funny = _rand.Next(2) == 1;

            if (_funny)
            {
                // The gag needs this longer title, because SpriteUpdate measures "SPACE INVADERS"
                // to find where the sprite stops.
                _lines[1].Text = "SPACE INVADERS       ";
            }
            else
            {
                _lines[1].Text = "SPACE INVADER 7      ";
            }

            _spriteEngine.Sprites.Clear();
            _showAdvanceTable = false;

            // Every line is disabled and rewound so that a repeated Run starts from a blank page;
            // Update and Draw skip the disabled lines.
            foreach (var line in _lines)
            {
                line.Enabled = line.Visible = false;
                line.CurrentFrame = 0;
            }

            Enabled = Visible = true;
            _lines[0].Run();
        }

        public override void Update(GameTime gameTime)
        {
            if (_spriteEngine.Enabled)
            {
                _spriteEngine.Update(gameTime);
            }
            foreach (var line in _lines)
            {
                if (line.Enabled)
                {
                    line.Update(gameTime);
                }
            }

            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            if (_spriteEngine.Visible)
            {
                _spriteEngine.Draw(gameTime);
            }
            if (_showAdvanceTable)
            {
                _spriteBatch.Draw(SpriteSheet.Texture, GameRegions.ScoreAdvanceBounds, SpriteSheet.ScoreAdvanceBounds, SpriteSheet.ColorMain);
            }
            foreach (var line in _lines)
            {
                if (line.Visible)
                {
                    line.Draw(gameTime);
                }
            }

            base.Draw(gameTime);
        }

        /// <summary>
        /// Gag states: 10 means the enemy walks left to the end of the title; 11 means it comes
        /// back carrying a 7; 12 means it leaves. Type 50 is the letter sprite and type 100 the
        /// dash sprite.
        /// </summary>
        public void SpriteUpdate(Sprite sprite)
        {
            if (sprite.SpriteType == 10)
            {
                // The right end of the full "SPACE INVADERS" text on screen, measured from the
                // title's x of 48.
                var maxX = _lines[1].Location.X + _font.MeasureText("SPACE INVADERS").X;

                // On reaching the title's end, the enemy drops the S from the line text and
                // reverses to head right. It spawns an S sprite one cell to its left and a dash
                // sprite, both moving with it, so the letter seems dragged away.
                if (sprite.Position.X < maxX)
                {
                    sprite.Position.X = maxX;
                    _lines[1].Text = "SPACE INVADER";
                    sprite.Velocity *= -1;

                    _spriteEngine.Sprites.Add(new Sprite(_font.Texture, _font.GetCharFrame('S'), 1, TimeSpan.Zero)
                    {
                        Position = sprite.Position + new Vector2(-_font.CellSize, 0),
                        Velocity = sprite.Velocity,
                        SpriteType = 50
                    });
                    _spriteEngine.Sprites.Add(new Sprite(_font.Texture, _font.GetCharFrame('-'), 1, TimeSpan.Zero)
                    {
                        Position = sprite.Position + new Vector2(-4, 1),
                        Velocity = sprite.Velocity,
                        SpriteType = 100
                    });
                }
                else if (sprite.Position.X > GameRegions.GameBounds.Right + (_font.CellSize * 3))
                {
                    // Pulled back just inside the 3-cell trigger distance; the state changes to 11
                    // below anyway.
                    sprite.Position.X = GameRegions.GameBounds.Right + (_font.CellSize * 2.7f);
                    // The carried S sprite becomes a 7.
                    _spriteEngine.Sprites.Where(s => s.SpriteType == 50).FirstOrDefault().CurrentFrame = _font.GetCharFrame('7');

                    // This loop includes the enemy itself, so it reverses along with the letter
                    // and the dash, and all of them now head left. The letter and the dash are
                    // first lined up against the enemy again.
                    foreach (var spriteRef in _spriteEngine.Sprites)
                    {
                        if (spriteRef.SpriteType == 100)
                        {
                            spriteRef.Position.X = sprite.Position.X - 3;
                        }
                        else if (spriteRef.SpriteType == 50)
                        {
                            spriteRef.Position.X = sprite.Position.X - _font.CellSize;
                        }
                        spriteRef.Velocity *= -1;
                    }

                    sprite.SpriteType = 11;
                }
            }
            else if (sprite.SpriteType == 11)
            {
                // The stop point is the width of "SPACE INVADER" plus two spaces past the title
                // start, so the 7 comes to rest after a gap, not touching the R.
                if (sprite.Position.X <= _lines[1].Location.X + _font.MeasureText("SPACE INVADER  ").X)
                {
                    sprite.Velocity *= -1;
                    sprite.SpriteType = 12;
                    foreach (var spriteRef in _spriteEngine.Sprites)
                    {
                        if (spriteRef.SpriteType == 100)
                        {
                            // The dash is removed, and the 7 is frozen in place as part of the
                            // shown title.
                            spriteRef.Alive = false;
                        }

                        if (spriteRef.SpriteType == 50)
                        {
                            spriteRef.Velocity = Vector2.Zero;
                        }
                    }
                }
            }
            else if (sprite.SpriteType == 12)
            {
                // The enemy keeps going right until it is ten cells past the game area's edge,
                // well off screen, and only then is the page marked complete.
                if (sprite.Position.X >= GameRegions.GameBounds.Right + _font.CellSize * 10)
                {
                    sprite.Velocity = Vector2.Zero;
                    OnAnimationComplete();
                }
            }
        }

        public void SpriteCollision(Sprite spriteA, Sprite spriteB)
        {
        }

        public void SpriteDying(Sprite sprite)
        {
        }

        public void SpriteDrawing(Sprite sprite)
        {
        }
    }
}

#region Using Statements
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
#endregion

namespace RenbeTec
{
    /// <summary>
    /// A game component which renders notification messages in the top right
    /// corner of the screen.
    /// </summary>
    public class MessageDisplayComponent : DrawableGameComponent, IMessageDisplay
    {
        #region Pivate Classes

        /// <summary>
        /// A single notification message.
        /// </summary>
        private class NotificationMessage
        {
            /// <summary>
            /// The text of the message.
            /// </summary>
            public string Text;

            /// <summary>
            /// The position of the message (in terms of the message number,
            /// not pixels).
            /// </summary>
            public float Position;

            /// <summary>
            /// The age of the message in milliseconds. Used for fading in
            /// and out.
            /// </summary>
            public TimeSpan Age;

            /// <summary>
            /// Initializes a new instance of NotificationMessage.
            /// </summary>
            /// <param name="text">Text to display.</param>
            /// <param name="position">Starting position.</param>
            public NotificationMessage(string text, float position)
            {
                this.Text = text;
                this.Position = position;
                this.Age = TimeSpan.Zero;
            }
        }

        #endregion

        #region Fields

        static TimeSpan FadeInTime = TimeSpan.FromSeconds(0.25);
        static TimeSpan ShowTime = TimeSpan.FromSeconds(5);
        static TimeSpan FadeOutTime = TimeSpan.FromSeconds(0.5);

        SpriteBatch spriteBatch;
        SpriteFont font;

        string _fontName;
        List<NotificationMessage> messages = new List<NotificationMessage>();
        object syncObject = new Object(); // meh, threading.

        #endregion

        #region Public Methods

        public MessageDisplayComponent(Game game, string fontName) : base(game)
        {
            _fontName = fontName;
            // build our messages component.
            game.Services.AddService(typeof(IMessageDisplay), this);
        }

        /// <summary>
        /// Loads content for this component.
        /// </summary>
        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);
            ContentManager content = Game.Services.GetService(typeof(ContentManager)) as ContentManager;

            // Load a special font for drawing notification messages.
            font = content.Load<SpriteFont>(_fontName);
        }

        /// <summary>
        /// Updates this component.
        /// </summary>
        /// <param name="gameTime">Current game time.</param>
        public override void Update(GameTime gameTime)
        {
            lock (syncObject)
            {
                int i = 0;
                float desiredPosition = 0;

                while (i < messages.Count)
                {
                    NotificationMessage message = messages[i];

                    // The position of the notifications is lagged behind a bit into the future, so that when a
                    // notification is removed and the rest move up, it appears to animate smoothly. Peek into the
                    // future a little further than we think we need to and things will look ok.
                    float position = desiredPosition - message.Position;
                    float speed = (float)gameTime.ElapsedGameTime.TotalSeconds * 2;
                    message.Position += position * Math.Min(speed, 1);

                    message.Age += gameTime.ElapsedGameTime;

                    if (message.Age < (ShowTime + FadeOutTime))
                    {
                        i++;

                        if (message.Age < ShowTime)
                        {
                            // only show a maximum of 1 fading message at any specified position.
                            desiredPosition += 1;
                        }
                    }
                    else
                    {
                        messages.RemoveAt(i);
                    }
                }
            }            
        }

        /// <summary>
        /// Renders this component.
        /// </summary>
        /// <param name="gameTime">Current game time.</param>
        public override void Draw(GameTime gameTime)
        {
            lock (syncObject)
            {
                if (messages.Count == 0)
                    return;

                // Start drawing in the top right corner.
                Vector2 position = new Vector2(GraphicsDevice.Viewport.Width - 100, 0);

                // Draw a bunch of messages with fading.
                spriteBatch.Begin();

                foreach (NotificationMessage message in messages)
                {
                    // These messages are drawn with varying opacity.
                    float opacity = 1;

                    // Fade the message in over time.
                    if (message.Age < FadeInTime)
                        opacity = (float)(message.Age.TotalSeconds / FadeInTime.TotalSeconds);
                    else if (message.Age > ShowTime)
                        opacity = (float)(((ShowTime + FadeOutTime) - message.Age).TotalSeconds / FadeOutTime.TotalSeconds);

                    position.Y = 80 + (message.Position * font.LineSpacing * 0.75f);

                    Vector2 stringSize = font.MeasureString(message.Text);
                    stringSize.Y = 0;

                    // Draw the text, with a fading drop-shadow.
                    spriteBatch.DrawString(font, message.Text, position + Vector2.One, Color.Black * opacity, 0,
                                            stringSize, .75f, SpriteEffects.None, 0);
                    
                    spriteBatch.DrawString(font, message.Text, position, Color.White * opacity, 0,
                                            stringSize, .75f, SpriteEffects.None, 0);
                }
                spriteBatch.End();
            } // lock
        }

        /// <summary>
        /// Displays a notification message.
        /// </summary>
        /// <param name="message">
        /// Message text - can include String.Format-style substitutions.
        /// </param>
        /// <param name="parameters">
        /// String.Format-style parameters for the message text.
        /// </param>
        public void ShowMessage(string message, params object[] parameters)
        {
            // Format the message.
            string text = string.Format(message, parameters);

            lock (syncObject)
            {
                // Smoothly animate the notifications into their new position.
                float position = messages.Count;

                // Add a new notification message.
                messages.Add(new NotificationMessage(text, position));
            }
        }



        #endregion
    }
}

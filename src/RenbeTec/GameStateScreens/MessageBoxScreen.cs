/*
 * Draw lays the box out every frame from the current text and font, centres it in the virtual
 * space and stores the button rectangles. HandleInput tests taps against those stored rectangles,
 * so a tap can only hit a button once a frame has been drawn. Input is checked in a fixed order:
 * select, then cancel, then taps. The first match raises one event and exits the screen.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using RenbeTec.GameState;
using RenbeTec.Rendering;

namespace RenbeTec.GameStateScreens
{
    /// <summary>
    /// A popup with a title, a message and the buttons that MessageBoxButton names. Select or a tap
    /// on the accept button raises Accepted, cancel or the reject button raises Cancelled, then it
    /// exits.
    /// </summary>
    public class MessageBoxScreen : GameScreen
    {
        private readonly string _title;
        /// <summary>
        /// Bit flags: HasAccept and HasReject each test one bit, so Accept | Reject shows both
        /// buttons.
        /// </summary>
        private readonly MessageBoxButton _buttons;
        /// <summary>
        /// Written by Draw and read by HandleInput; before the first Draw both are empty and
        /// contain no point.
        /// </summary>
        private Rectangle _acceptBounds;
        private Rectangle _rejectBounds;

        public event EventHandler<PlayerIndexEventArgs> Accepted;
        public event EventHandler<PlayerIndexEventArgs> Cancelled;

        public string Message { get; set; }
        public string AcceptText { get; set; } = "OK";
        public string RejectText { get; set; } = "Cancel";
        public Vector2 Padding { get; set; } = new Vector2(16, 16);

        private bool HasAccept
        {
            get { return (_buttons & MessageBoxButton.Accept) != 0; }
        }

        private bool HasReject
        {
            get { return (_buttons & MessageBoxButton.Reject) != 0; }
        }

        public MessageBoxScreen(string title, string message, MessageBoxButton buttons)
        {
            _title = title;
            _buttons = buttons;
            Message = message;
            IsPopup = true;
            IsSerializable = false;
            EnabledGestures = GestureType.Tap;
            TransitionOnTime = TimeSpan.FromSeconds(0.2);
            TransitionOffTime = TimeSpan.FromSeconds(0.2);
        }

        public override void HandleInput(InputState input)
        {
            PlayerIndex playerIndex;

            // With no accept button, select still closes the box but raises Cancelled; the return
            // keeps one frame from raising two events.
            if (input.IsMenuSelect(ControllingPlayer, out playerIndex))
            {
                if (HasAccept)
                {
                    OnAccepted(new PlayerIndexEventArgs(playerIndex));
                }
                else
                {
                    OnCancelled(new PlayerIndexEventArgs(playerIndex));
                }
                return;
            }

            if (input.IsMenuCancel(ControllingPlayer, out playerIndex))
            {
                OnCancelled(new PlayerIndexEventArgs(playerIndex));
                return;
            }

            // Only the first tap that lands on a button counts, and accept is tested before
            // reject.
            foreach (GestureSample gesture in input.Gestures)
            {
                if (gesture.GestureType != GestureType.Tap)
                {
                    continue;
                }

                Point point = new Point((int)gesture.Position.X, (int)gesture.Position.Y);
                if (HasAccept && _acceptBounds.Contains(point))
                {
                    // Taps carry no player, so the controlling player is reported, or
                    // PlayerIndex.One when none is set.
                    OnAccepted(new PlayerIndexEventArgs(ControllingPlayer ?? PlayerIndex.One));
                    return;
                }

                if (HasReject && _rejectBounds.Contains(point))
                {
                    OnCancelled(new PlayerIndexEventArgs(ControllingPlayer ?? PlayerIndex.One));
                    return;
                }
            }
        }

        /// <summary>
        /// Handlers run before ExitScreen; an override that skips base neither raises Accepted nor
        /// exits.
        /// </summary>
        protected virtual void OnAccepted(PlayerIndexEventArgs e)
        {
            Accepted?.Invoke(this, e);
            ExitScreen();
        }

        protected virtual void OnCancelled(PlayerIndexEventArgs e)
        {
            Cancelled?.Invoke(this, e);
            ExitScreen();
        }

        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            SpriteFont font = ScreenManager.Font;

            Vector2 titleSize = font.MeasureString(_title);
            Vector2 messageSize = font.MeasureString(Message);
            // The 24 x 8 added to each label leaves 12 px to the left of the text and 4 px above
            // it, which is where DrawButton places it. Example: labels of 40x20 and 60x20 give
            // buttons of 64x28 and 84x28, and 64 + 84 + a 16 px gap = 164 for buttonsWidth.
            Vector2 acceptSize = font.MeasureString(AcceptText) + new Vector2(24, 8);
            Vector2 rejectSize = font.MeasureString(RejectText) + new Vector2(24, 8);
            float buttonsWidth = (HasAccept ? acceptSize.X : 0) + (HasReject ? rejectSize.X : 0) + 16;
            float buttonsHeight = Math.Max(HasAccept ? acceptSize.Y : 0, HasReject ? rejectSize.Y : 0);

            // Height has four paddings: above the title, between title and message, between
            // message and buttons, and below. Example: title 100x20, message 300x40 and the
            // buttons above give width max(100, 300, 164) + 32 = 332 and height 20 + 40 + 28 + 64
            // = 152, so in an 800x480 space the box starts at (234, 164).
            Vector2 size = new Vector2(Math.Max(Math.Max(titleSize.X, messageSize.X), buttonsWidth) + Padding.X * 2,
                                       titleSize.Y + messageSize.Y + buttonsHeight + Padding.Y * 4);
            Vector2 topLeft = (ResolutionManager.VirtualSize - size) / 2;
            Rectangle box = new Rectangle((int)topLeft.X, (int)topLeft.Y, (int)size.X, (int)size.Y);
            Vector2 titlePosition = new Vector2(box.Center.X - titleSize.X / 2, box.Top + Padding.Y);
            Vector2 messagePosition = new Vector2(box.Left + Padding.X, titlePosition.Y + titleSize.Y + Padding.Y);

            int buttonsTop = (int)(messagePosition.Y + messageSize.Y + Padding.Y);
            _acceptBounds = new Rectangle(box.Left + (int)Padding.X, buttonsTop, (int)acceptSize.X, (int)acceptSize.Y);
            // Accept sits at the left padding and reject flush with the right padding; a lone
            // button is moved to the centre below.
            _rejectBounds = new Rectangle(box.Right - (int)Padding.X - (int)rejectSize.X, buttonsTop, (int)rejectSize.X, (int)rejectSize.Y);
            if (!HasAccept)
            {
                _rejectBounds.X = box.Center.X - _rejectBounds.Width / 2;
            }
            else if (!HasReject)
            {
                _acceptBounds.X = box.Center.X - _acceptBounds.Width / 2;
            }

            float alpha = TransitionAlpha;
            // The screens behind are darkened to at most two thirds, fading in and out with the
            // transition.
            ScreenManager.FadeBackBufferToBlack(alpha * 2 / 3);

            // Drawn through ResolutionManager.Scale, so all the coordinates above are in virtual
            // space.
            spriteBatch.Begin(SpriteSortMode.Deferred, null, null, null, null, null, ResolutionManager.Scale);
            // A gray rectangle 2 px larger on every side shows as a border round the black box.
            spriteBatch.Draw(ScreenManager.BlankTexture, new Rectangle(box.X - 2, box.Y - 2, box.Width + 4, box.Height + 4), Color.Gray * alpha);
            spriteBatch.Draw(ScreenManager.BlankTexture, box, Color.Black * alpha);
            spriteBatch.DrawString(font, _title, titlePosition, Color.Yellow * alpha);
            spriteBatch.DrawString(font, Message, messagePosition, Color.White * alpha);
            if (HasAccept)
            {
                DrawButton(spriteBatch, font, AcceptText, _acceptBounds, alpha);
            }
            if (HasReject)
            {
                DrawButton(spriteBatch, font, RejectText, _rejectBounds, alpha);
            }
            spriteBatch.End();

            base.Draw(gameTime);
        }

        private void DrawButton(SpriteBatch spriteBatch, SpriteFont font, string text, Rectangle bounds, float alpha)
        {
            spriteBatch.Draw(ScreenManager.BlankTexture, bounds, Color.DarkGreen * alpha);
            spriteBatch.DrawString(font, text, new Vector2(bounds.X + 12, bounds.Y + 4), Color.White * alpha);
        }
    }
}

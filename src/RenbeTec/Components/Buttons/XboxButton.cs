/*
 * Draws one 48x48 controller button sprite from a shared texture, choosing the on or off source
 * rectangle from IsOn; a button whose IsEnabled is false draws nothing.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace RenbeTec.Components.Buttons {
    public class XboxButton {
        public Rectangle Destination;
        public bool IsEnabled;
        public bool IsOn;

        private readonly Rectangle _sourceOff;
        private readonly Rectangle _sourceOn;
        private readonly Texture2D _tex;

        public XboxButton(Texture2D tex, Rectangle sourceOff, Rectangle sourceOn) {
            _tex = tex;
            _sourceOff = sourceOff;
            _sourceOn = sourceOn;
            // Defaults to a 48x48 box at the origin; callers place the button by assigning
            // Destination.
            Destination = new Rectangle(0, 0, 48, 48);
        }

        public void Draw(SpriteBatch spriteBatch) {
            if (IsEnabled) {
                spriteBatch.Draw(_tex, Destination, IsOn ? _sourceOn : _sourceOff, Color.White);
            }
        }
    }

}

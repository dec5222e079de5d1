/*
 * Helpers for drawing text with a drop shadow.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace RenbeTec.Extensions
{
    public static class SpriteBatchExtensions
    {
        public static void DrawShadowText(this SpriteBatch spriteBatch, SpriteFont font, string text, Vector2 position, Color color, Color shadowColor, float scale)
        {
            // The shadow is drawn first so the main text lands on top. It is shifted by 2×scale on
            // both axes; at scale 1.5 that is 3 pixels right and 3 down.
            spriteBatch.DrawString(font, text, position + new Vector2(2f * scale), shadowColor, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
            spriteBatch.DrawString(font, text, position, color, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
        }
    }
}

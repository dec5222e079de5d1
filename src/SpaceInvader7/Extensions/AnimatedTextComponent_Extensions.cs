/*
 * Centres a line horizontally in bounds, measuring its trimmed text, and places it at yPos.
 */
using Microsoft.Xna.Framework;
using RenbeTec.Text;

namespace SpaceInvader7.Extensions
{
    public static class AnimatedTextComponent_Extensions
    {
        public static void SetCenteredLine(this AnimatedTextComponent line, BitmapFontComponent font, Rectangle bounds, int yPos)
        {
            line.Location = new Vector2(bounds.Center.X - (font.MeasureText(line.Text.Trim()).X / 2), yPos);
        }
    }
}

/*
 * Draws a white 64x64 quad through each Scanlines2 technique at opacity 0.5 and checks every
 * pixel. Rows, columns, both or neither at odd indices come out darker, depending on the
 * technique.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace SpaceInvader7.Tests
{
    [Collection("Graphics")]
    public class EffectGenTests
    {
        [Theory]
        [InlineData("DotMatrix", true, true)]
        [InlineData("LinesHoriz", true, false)]
        [InlineData("LinesVert", false, true)]
        [InlineData("NoScanlines", false, false)]
        public void Scanlines2TechniqueDarkensEveryOtherRowOrColumn(string technique, bool rows, bool columns)
        {
            var game = new GraphicsTestGame();
            var device = game.GraphicsDevice;
            var effect = game.Content.Load<Effect>("Effects/Scanlines2");
            effect.CurrentTechnique = effect.Techniques[technique];
            effect.Parameters["_opacity"].SetValue(0.5f);
            var white = new Texture2D(device, 1, 1);
            white.SetData(new[] { Color.White });
            var spriteBatch = new SpriteBatch(device);
            Color[] pixels = game.Render(() =>
            {
                // Immediate mode applies the effect to the draw, and opaque blending with point
                // sampling leaves the white texel unchanged.
                spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Opaque, SamplerState.PointClamp, null, null, effect);
                spriteBatch.Draw(white, new Rectangle(0, 0, 64, 64), Color.White);
                spriteBatch.End();
            });
            for (int i = 0; i < pixels.Length; i++)
            {
                // The pixels are read 64 to a row, so i / 64 is the row and i % 2 the column
                // parity; with DotMatrix, i = 65 is on row 1 and column 1 and is dark.
                bool dark = (rows && i / 64 % 2 == 1) || (columns && i % 2 == 1);
                // Opacity 0.5 roughly halves red, to 120–135, and undarkened pixels stay at
                // 250–255.
                Assert.InRange(pixels[i].R, dark ? 120 : 250, dark ? 135 : 255);
            }
        }
    }
}

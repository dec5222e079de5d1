/*
 * Checks that the message display fades a shown message in, holds it at full strength, fades it
 * out and then removes it. The test steps the component with frames of chosen lengths and samples
 * the red of one pixel after each render. FontContent stands in for content loading, so the
 * component draws with the square font made in code.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using RenbeTec;
using Xunit;

namespace SpaceInvader7.Tests
{
    [Collection("Graphics")]
    public class LibraryMessageDisplayTests
    {
        // Gives the component a font made in code whatever name it asks for.
        private class FontContent : ContentManager
        {
            private readonly SpriteFont _font;

            public FontContent(LibraryGame game) : base(game.Services)
            {
                _font = game.MakeFont();
            }

            public override T Load<T>(string assetName)
            {
                // The asset name is ignored, and a T other than SpriteFont makes the cast throw
                // InvalidCastException.
                return (T)(object)_font;
            }
        }

        [Fact]
        public void MessageDisplay_FadesAMessageInAndOutThenRemovesIt()
        {
            using var game = new LibraryGame();
            game.Services.AddService(typeof(ContentManager), new FontContent(game));
            var display = new MessageDisplayComponent(game, "Fonts/MenuFont");
            display.Initialize();
            // The format gives "1 UP". The font knows only '*', which is also its default
            // character, so every character draws as an 8 x 8 square.
            game.Services.GetService<IMessageDisplay>().ShowMessage("{0} UP", 1);

            // The text ends 100 pixels left of the right edge, from 80 pixels down.
            var red = new List<int>();
            // Elapsed time adds up to 0.125, 0.25, 5.25 and 5.5 seconds. The expected reds are
            // about half, full, about half again and none.
            foreach (double seconds in new[] { 0.125, 0.125, 5, 0.25 })
            {
                display.Update(LibraryGame.Frame(seconds));
                // Index 82 * 200 + 98 is column 98, row 82 of the 200-wide target, two pixels
                // inside the text's right end and top edge.
                red.Add(game.Render(200, 100, () => display.Draw(LibraryGame.Frame()))[82 * 200 + 98].R);
            }

            Assert.InRange(red[0], 125, 130);
            Assert.Equal(255, red[1]);
            Assert.InRange(red[2], 125, 130);
            Assert.Equal(0, red[3]);
        }
    }
}

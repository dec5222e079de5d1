/*
 * Tests the bitmap-font text library. BitmapFontComponent is drawn from a generated sheet loaded
 * through the game's ContentManager. AnimatedTextComponent is driven through typing, flashing and
 * an XML round trip. SimpleText is checked for its click and hover drawing. RedRow renders with
 * point sampling into a 16 x 16 target and returns one row's red values, so each character cell
 * can be recognised by its red.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using RenbeTec;
using RenbeTec.Text;
using Xunit;

namespace SpaceInvader7.Tests
{
    [Collection("Graphics")]
    public class LibraryTextTests
    {
        // Loads a 16 x 8 sheet of 4-pixel cells in character order, each cell's red twice its code,
        // through the game's ContentManager as the game's fonts are.
        private static BitmapFontComponent LoadFont(LibraryGame game)
        {
            string root = Path.Combine(Path.GetTempPath(), "LibraryTextTests");
            // Red = (column + row * 16) * 2 with 4-pixel cells, so 'A' (65) reads 130 and 'B' (66)
            // reads 132.
            LibraryGame.SavePng(game.MakeTexture(64, 32, (x, y) => new Color((x / 4 + y / 4 * 16) * 2, 255, 0)), Path.Combine(root, "Textures", "ArcadeFont.png"));
            game.Content.RootDirectory = root;
            // Registering game.Content as the ContentManager service lets the component load its
            // sheet through it.
            game.Services.AddService(typeof(ContentManager), game.Content);
            var font = new BitmapFontComponent(game, "Textures/ArcadeFont", 4);
            font.Initialize();
            return font;
        }

        private static int[] RedRow(LibraryGame game, int row, Action<SpriteBatch> draw)
        {
            var batch = new SpriteBatch(game.GraphicsDevice);
            Color[] pixels = game.Render(16, 16, () =>
            {
                // Point sampling keeps cell edges exact; filtering would blend neighbouring reds.
                batch.Begin(samplerState: SamplerState.PointClamp);
                draw(batch);
                batch.End();
            });
            return pixels.Skip(row * 16).Take(16).Select(c => (int)c.R).ToArray();
        }

        [Fact]
        public void BitmapFont_DrawsEachCharacterFromItsCellAndMeasuresText()
        {
            using var game = new LibraryGame();
            BitmapFontComponent font = LoadFont(game);

            // "AB" drawn at x 1 fills pixels 1..4 with 130 and pixels 5..8 with 132, and the rest
            // stays clear.
            int[] plain = RedRow(game, 0, batch => font.DrawText(batch, "AB", new Vector2(1, 0), Color.White));
            // Scale 2 doubles each 4-pixel cell to 8, so row 8 reads eight 130s and then eight
            // 132s.
            int[] doubled = RedRow(game, 8, batch => font.DrawText(batch, "AB", new Vector2(0, 8), Color.White, 2f));

            Assert.Equal(new[] { 0, 130, 130, 130, 130, 132, 132, 132, 132, 0, 0, 0, 0, 0, 0, 0 }, plain);
            Assert.Equal(Enumerable.Repeat(130, 8).Concat(Enumerable.Repeat(132, 8)), doubled);
            // The width is the character count times CellSize, and the height is one cell.
            Assert.Equal(new Vector2(5 * font.CellSize, font.CellSize), font.MeasureText("HELLO"));
        }

        [Fact]
        public void AnimatedText_TypesItsTextOnItsTimerAndReportsCompletion()
        {
            using var game = new LibraryGame();
            // With a 0.2 s delay per character, one 0.2 s update types "A" at pixels 0..3, and the
            // next adds "B" at 4..7.
            var line = new AnimatedTextComponent(game, LoadFont(game), TimeSpan.FromSeconds(0.2)) { Text = "AB", Color = Color.White };
            int completed = 0;
            line.AnimationComplete += (s, e) => completed++;
            line.Run();

            line.Update(LibraryGame.Frame(0.2));
            int[] typed = RedRow(game, 0, batch => { line.SpriteBatch = batch; line.Draw(LibraryGame.Frame()); });
            line.Update(LibraryGame.Frame(0.2));
            int[] done = RedRow(game, 0, batch => { line.SpriteBatch = batch; line.Draw(LibraryGame.Frame()); });

            Assert.Equal((130, 0), (typed[3], typed[4]));
            Assert.Equal((130, 132), (done[3], done[4]));
            // Completion fires once, and the finished line stays visible but is disabled.
            Assert.Equal((1, true, false), (completed, line.Visible, line.Enabled));
        }

        [Fact]
        public void AnimatedText_FlashesForItsDurationAndEndsVisible()
        {
            using var game = new LibraryGame();
            // The font is null, which is enough because this label is never drawn.
            var label = new AnimatedTextComponent(game, null, TimeSpan.FromSeconds(0.2), AnimatedTextMode.Flash) { Text = "000000" };
            int completed = 0;
            label.AnimationComplete += (s, e) => completed++;
            // Over 1 s with a 0.2 s delay, visibility toggles on each update and ends visible.
            // AnimationComplete fires once and the label is disabled.
            label.Run(TimeSpan.FromSeconds(1));

            var seen = new List<bool>();
            for (int i = 0; i < 5; i++)
            {
                label.Update(LibraryGame.Frame(0.2));
                seen.Add(label.Visible);
            }

            Assert.Equal(new[] { false, true, false, true, true }, seen);
            Assert.Equal((1, false), (completed, label.Enabled));
        }

        [Fact]
        public void AnimatedText_GoesOnTypingAfterAnXmlRoundTrip()
        {
            using var game = new LibraryGame();
            var delay = TimeSpan.FromSeconds(0.2);
            var line = new AnimatedTextComponent(game, null, delay) { Text = "ABC", Location = new Vector2(5, 6), Color = Color.Red };
            line.Run();
            // One 0.2 s update types one of three characters before saving.
            line.Update(LibraryGame.Frame(0.2));
            var xml = new XmlSerializer(typeof(AnimatedTextComponent_Serializable));
            var stream = new MemoryStream();
            xml.Serialize(stream, ((ISerializable)line).Serialize());
            // The XML is kept as a string so it can be deserialized twice, into two components.
            string saved = System.Text.Encoding.UTF8.GetString(stream.ToArray());

            // A copy takes everything; one with static deserialization off keeps its own text.
            var copy = new AnimatedTextComponent(game, null, delay) { Text = "" };
            var kept = new AnimatedTextComponent(game, null, delay) { Text = "XYZ", EnableStaticDeserialization = false };
            ((ISerializable)copy).Deserialize(xml.Deserialize(new StringReader(saved)));
            // With static deserialization off, the component takes the typing state (frame 1,
            // enabled) but keeps "XYZ".
            kept.Deserialize((AnimatedTextComponent_Serializable)xml.Deserialize(new StringReader(saved)));
            int completed = 0;
            copy.AnimationComplete += (s, e) => completed++;
            copy.Update(LibraryGame.Frame(0.2));
            // Two more 0.2 s updates type the remaining two characters, so the copy completes
            // once.
            copy.Update(LibraryGame.Frame(0.2));

            Assert.Equal(("ABC", new Vector2(5, 6), Color.Red, true, 1), (copy.Text, copy.Location, copy.Color, copy.Visible, completed));
            Assert.Equal((1, "XYZ", true), (kept.CurrentFrame, kept.Text, kept.Enabled));
            // Anything but its own data type throws InvalidCastException.
            Assert.Throws<InvalidCastException>(() => ((ISerializable)copy).Deserialize(new object()));
        }

        [Fact]
        public void SimpleText_ReportsAClickOnlyStrictlyInsideItsText()
        {
            using var game = new LibraryGame();
            var batch = new SpriteBatch(game.GraphicsDevice);
            // The square font makes "**" at (10, 10) cover x 10..25 and y 10..17, and pixel (12,
            // 12) lies inside the first square.
            var text = new SimpleText(batch, game.MakeFont()) { Color = Color.Red };
            var results = new List<(bool, Color)>();
            // The pointer y is 15 throughout. x 15 is inside, once clicked and once hovered. x 10
            // is on the left edge and x 26 is past the right end, so neither counts as inside.
            foreach ((int x, bool click) in new[] { (15, true), (15, false), (10, true), (26, true) })
            {
                bool clicked = false;
                Color[] pixels = game.Render(32, 32, () =>
                {
                    batch.Begin();
                    clicked = text.DrawClickText(10, 10, "**", x, 15, click);
                    batch.End();
                });
                results.Add((clicked, pixels[12 * 32 + 12]));
            }

            // Yellow under the pointer, else the caller's colour, which the text keeps
            var yellow = new Color(255, 255, 0);
            Assert.Equal(new[] { (true, yellow), (false, yellow), (false, Color.Red), (false, Color.Red) }, results);
            Assert.Equal(Color.Red, text.Color);
        }
    }
}

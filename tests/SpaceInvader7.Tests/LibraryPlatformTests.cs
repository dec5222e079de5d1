/*
 * Covers three platform helpers on the offscreen device. The Xbox button set draws cells cut from
 * a generated sheet that it loads from disk. The frame-rate helpers fall back to given values when
 * user32 cannot be reached. Sharing saves a texture as a PNG under a Pictures folder and writes a
 * chooser intent to the console, which the test captures and matches. Each test builds its own
 * LibraryGame, and a using declaration disposes it at the end of its scope, or at the end of each
 * loop pass.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using RenbeTec;
using RenbeTec.Components.Buttons;
using RenbeTec.Phone;
using RenbeTec.Sprites;
using Xunit;

namespace SpaceInvader7.Tests
{
    [Collection("Graphics")]
    public class LibraryPlatformTests
    {
        [Fact]
        public void XboxButtonSet_DrawsEnabledButtonsOnOrOffInEachGame()
        {
            // Twice: a later game in the same process must load the sheet anew on its own device.
            string root = Path.Combine(Path.GetTempPath(), "LibraryPlatformTests");
            // Each run shifts every cell's red by 5. A second pass that drew from a sheet cached
            // by the first game would therefore fail the equality check.
            for (int run = 0; run < 2; run++)
            {
                using var game = new LibraryGame();
                // 48-pixel cells, each with its own red: A off, A on, B off, B on, then X and Y.
                Texture2D sheet = game.MakeTexture(192, 96, (x, y) => new Color(10 + run * 5 + x / 48 * 10 + y / 48 * 40, 0, 0));
                LibraryGame.SavePng(sheet, Path.Combine(root, "RenbeTecTextures", "xboxControllerButtonSet.png"));
                // The content root is pointed at the temp folder so the set loads the PNG written
                // just above.
                LibraryContentManager.GetInstance(game.Services).RootDirectory = root;
                var batch = new SpriteBatch(game.GraphicsDevice);
                // The batch is registered as a service and the buttons draw with it, so Begin and
                // End wrap their Draw in the render.
                game.Services.AddService(batch);
                var buttons = new XboxButtonSet(game);
                buttons.Initialize();
                XboxButton[] set = { buttons.ButtonA, buttons.ButtonB, buttons.ButtonX, buttons.ButtonY };
                for (int i = 0; i < 4; i++)
                {
                    set[i].Destination = new Rectangle(i * 8, 0, 8, 8);
                    // The resulting states are: A enabled and on, B enabled and off, X disabled, Y
                    // enabled and on.
                    set[i].IsEnabled = i != 2;
                    set[i].IsOn = i != 1;
                }

                Color[] pixels = game.Render(32, 8, () =>
                {
                    batch.Begin();
                    buttons.Draw(LibraryGame.Frame());
                    batch.End();
                });

                // Pixels 4, 12, 20 and 28 sit inside each 8-pixel destination. Run 0 expects A on
                // = 20, B off = 30, X = 0 because a disabled button leaves the transparent clear,
                // and Y on = 80.
                Assert.Equal(new[] { 20 + run * 5, 30 + run * 5, 0, 80 + run * 5 }, new int[] { pixels[4].R, pixels[12].R, pixels[20].R, pixels[28].R });
            }
        }

        [Fact]
        public void WindowsInterop_FallsBackToTheGivenRatesWithoutUser32()
        {
            using var game = new LibraryGame();
            // Asking for 30 leaves a 1/60 s step, as the assertion shows, while 144 is taken as
            // given and fixed time step stays on.
            WindowsInterop.TrySetTargetFps(game, 30);
            TimeSpan atLeast60 = game.TargetElapsedTime;
            WindowsInterop.TrySetTargetFps(game, 144);

            Assert.Equal(50, WindowsInterop.GetScreenFps(50));
            Assert.Equal((TimeSpan.FromSeconds(1.0 / 60), TimeSpan.FromSeconds(1.0 / 144), true), (atLeast60, game.TargetElapsedTime, game.IsFixedTimeStep));
        }

        [Fact]
        public void Sharing_SavesAPngAndSharesItThroughTheChooser()
        {
            using var game = new LibraryGame();
            Texture2D shot = game.MakeTexture(4, 2, (x, y) => new Color(x * 60, y * 100, 7));
            string path = Sharing.SaveTexture(shot, "LibraryPlatformTests.png");
            Color[] saved = Sprite.GenerateColorData(Texture2D.FromFile(game.GraphicsDevice, path));
            var output = new StringWriter();
            TextWriter console = Console.Out;
            // Console.Out is swapped to capture what ShareImage writes. The finally block puts it
            // back even if ShareImage throws.
            Console.SetOut(output);
            try
            {
                Sharing.ShareImage(path, "Challenge", "High score", "Beat this");
            }
            finally
            {
                Console.SetOut(console);
            }

            Assert.Equal(Sprite.GenerateColorData(shot), saved);
            Assert.Equal("Pictures", Path.GetFileName(Path.GetDirectoryName(path)));
            Assert.Matches("^StartActivity: { action=.*CHOOSER, .*TITLE=Challenge, .*{ action=.*SEND, type=image/\\*, flags=GrantReadUriPermission, "
                + ".*TEXT=Beat this, .*TITLE=High score, .*SUBJECT=High score, .*STREAM=content://.*\\.fileprovider/Pictures/LibraryPlatformTests\\.png }", output.ToString());
        }
    }
}

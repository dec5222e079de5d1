/*
 * Runs GameScreenSerializer and ScreenshotComponent inside a real ScreenManager. ScreenGame is an
 * 800 x 480 game that has the manager as a component and runs one frame as it is built. The
 * serializer test saves a screen of three typing texts, one of them excluded, and deserializes
 * into a new screen before adding it. It then checks which values the components created in
 * LoadContent end up with. The screenshot test scripts F12 through a keyboard-faking InputState
 * and checks the PNGs written to isolated storage.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using RenbeTec;
using RenbeTec.Components;
using RenbeTec.GameState;
using RenbeTec.Text;
using Xunit;

namespace SpaceInvader7.Tests
{
    /// <summary>
    /// The library parts that stand on the screen system: GameScreenSerializer and
    /// ScreenshotComponent.
    /// </summary>
    [Collection("Graphics")]
    public class LibraryScreenTests
    {
        class ScreenGame : Game
        {
            public readonly ScreenManager Screens;

            public ScreenGame()
            {
                // The screenshot test expects a PNG of this size and samples its centre at 400,
                // 240.
                new GraphicsDeviceManager(this) { PreferredBackBufferWidth = 800, PreferredBackBufferHeight = 480 };
                Content.RootDirectory = "Content";
                Screens = new ScreenManager(this);
                Components.Add(Screens);
                // Running one frame in the constructor sets up the graphics device and components
                // before tests add screens or clear the device.
                RunOneFrame();
            }
        }

        /// <summary>
        /// Tells XmlSerializer about the derived text data type, which it meets inside the saved
        /// entity.
        /// </summary>
        [XmlInclude(typeof(AnimatedTextComponent_Serializable))]
        public class TextsData : SerializationEntity
        {
        }

        // A screen of three typing texts, the middle one not serializable.
        class TextsScreen : GameScreen
        {
            public AnimatedTextComponent[] Texts;
            public readonly GameScreenSerializer<TextsData> Serializer;

            public TextsScreen()
            {
                Serializer = new GameScreenSerializer<TextsData>(this);
            }

            public override void LoadContent()
            {
                // The texts are only serialized and restored here, never drawn, so the font asset
                // name is not used.
                var font = new BitmapFontComponent(ScreenManager.Game, "unused", 8);
                Texts = new AnimatedTextComponent[3];
                for (int i = 0; i < Texts.Length; i++)
                {
                    Texts[i] = new AnimatedTextComponent(ScreenManager.Game, font, TimeSpan.FromSeconds(0.1)) { Text = "TEXT" + i };
                    Components.Add(Texts[i]);
                }
                ((ISerializable)Texts[1]).SerializationEnabled = false;
            }
        }

        class KeyInput : InputState
        {
            public KeyboardState Keys;
            /// <summary>
            /// Only the keyboard is scripted; the gamepad and mouse report rest states.
            /// </summary>
            protected override KeyboardState ReadKeyboard() { return Keys; }
            protected override GamePadState ReadGamePad(PlayerIndex playerIndex) { return GamePadState.Default; }
            protected override MouseState ReadMouse() { return new MouseState(); }
        }

        [Fact]
        public void GameScreenSerializerGivesComponentsBackInOrderOnInitialized()
        {
            using var game = new ScreenGame();
            var saved = new TextsScreen();
            game.Screens.AddScreen(saved);
            saved.Texts[0].Location = new Vector2(1, 2);
            saved.Texts[2].Location = new Vector2(5, 6);
            saved.Texts[2].Text = "CHANGED";
            int serializing = 0;
            // Serializing is raised during Serialize, and its component count is kept for the
            // check after it.
            saved.Serializer.Serializing += (s, e) => serializing = e.Data.Components.Count;

            var stream = new MemoryStream();
            saved.Serialize(stream);
            Assert.Equal(2, serializing);

            stream.Position = 0;
            var restored = new TextsScreen();
            // Deserialize runs while Texts is still null. The checks after AddScreen show that the
            // saved values reach the components made in LoadContent in order, skipping Texts[1].
            restored.Deserialize(stream);
            game.Screens.AddScreen(restored);

            Assert.Equal(new Vector2(1, 2), restored.Texts[0].Location);
            Assert.Equal("TEXT1", restored.Texts[1].Text);
            Assert.Equal(Vector2.Zero, restored.Texts[1].Location);
            Assert.Equal("CHANGED", restored.Texts[2].Text);
            Assert.Equal(new Vector2(5, 6), restored.Texts[2].Location);

            // A new screen of the same type added afterwards keeps its own "TEXT2", so the
            // restored data does not carry over to it.
            var fresh = new TextsScreen();
            game.Screens.AddScreen(fresh);
            Assert.Equal("TEXT2", fresh.Texts[2].Text);
        }

        [Fact]
        public void ScreenshotKeyWritesTheBackBufferIntoIsolatedStorage()
        {
            using var game = new ScreenGame();
            var input = new KeyInput();
            var screenshot = new ScreenshotComponent(game, input, "ShotsTest");
            using (IsolatedStorageFile store = GameStorage.GetStore())
            {
                // Earlier shots are cleared so numbering starts at Shot0. The DirectoryExists
                // check avoids listing a folder that is not there.
                foreach (string file in store.DirectoryExists("ShotsTest") ? store.GetFileNames("ShotsTest/*") : new string[0])
                {
                    store.DeleteFile("ShotsTest/" + file);
                }
            }

            // The back buffer is cleared red before the key is pressed, so the saved shot's centre
            // must be red.
            game.GraphicsDevice.Clear(Color.Red);
            input.Keys = new KeyboardState(Keys.F12);
            input.Update();
            screenshot.Update(new GameTime());
            // F12 is still held on this second update, so no second shot is expected.
            input.Update();
            screenshot.Update(new GameTime());
            input.Keys = new KeyboardState();
            input.Update();
            // Release then press between screenshot updates, so the input's previous state is up
            // and the next update sees a fresh press, writing Shot1.
            input.Keys = new KeyboardState(Keys.F12);
            input.Update();
            screenshot.Update(new GameTime());

            using (IsolatedStorageFile store = GameStorage.GetStore())
            {
                Assert.Equal(new[] { "Shot0.png", "Shot1.png" }, store.GetFileNames("ShotsTest/*"));
                using (Stream png = store.OpenFile("ShotsTest/Shot0.png", FileMode.Open))
                {
                    Texture2D shot = Texture2D.FromStream(game.GraphicsDevice, png);
                    var pixel = new Color[1];
                    shot.GetData(0, new Rectangle(400, 240, 1, 1), pixel, 0, 1);
                    Assert.Equal(new Point(800, 480), new Point(shot.Width, shot.Height));
                    Assert.Equal(Color.Red, pixel[0]);
                }
                // The shots are removed so later runs start from an empty folder.
                store.DeleteFile("ShotsTest/Shot0.png");
                store.DeleteFile("ShotsTest/Shot1.png");
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SpaceInvader7.Tests
{
    // A bare game on the offscreen device for driving library components, with a helper that
    // draws into a render target and reads the pixels back.
    internal class LibraryGame : Game
    {
        // A game made after another was disposed crashes the test host now and then (SIGSEGV) once
        // the GL dispatch library has been unloaded and loaded again; holding it loaded avoids that.
        [ModuleInitializer]
        internal static void KeepGlDispatchLoaded()
        {
            NativeLibrary.TryLoad("libGLdispatch.so.0", out _);
        }

        public LibraryGame()
        {
            new GraphicsDeviceManager(this) { PreferredBackBufferWidth = 64, PreferredBackBufferHeight = 64 };
            RunOneFrame();
        }

        public static GameTime Frame(double seconds = 1 / 60.0)
        {
            return new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(seconds));
        }

        public Texture2D MakeTexture(int width, int height, Func<int, int, Color> pixel)
        {
            Color[] data = new Color[width * height];
            for (int i = 0; i < data.Length; i++)
            {
                data[i] = pixel(i % width, i / width);
            }
            Texture2D texture = new Texture2D(GraphicsDevice, width, height);
            texture.SetData(data);
            return texture;
        }

        public static void SavePng(Texture2D texture, string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (FileStream file = File.Create(path))
            {
                texture.SaveAsPng(file, texture.Width, texture.Height);
            }
        }

        // A font whose every character is an 8 x 8 white square.
        public SpriteFont MakeFont()
        {
            var box = new List<Rectangle> { new Rectangle(0, 0, 8, 8) };
            return new SpriteFont(MakeTexture(8, 8, (x, y) => Color.White), box, box, new List<char> { '*' }, 8, 0,
                new List<Vector3> { new Vector3(0, 8, 0) }, '*');
        }

        public Color[] Render(int width, int height, Action draw)
        {
            using (RenderTarget2D target = new RenderTarget2D(GraphicsDevice, width, height))
            {
                GraphicsDevice.SetRenderTarget(target);
                GraphicsDevice.Clear(Color.Transparent);
                draw();
                GraphicsDevice.SetRenderTarget(null);
                return RenbeTec.Sprites.Sprite.GenerateColorData(target);
            }
        }
    }
}

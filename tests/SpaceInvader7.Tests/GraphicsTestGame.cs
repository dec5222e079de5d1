using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SpaceInvader7.Tests
{
    /// <summary>
    /// A game with a real graphics device (offscreen), run for one frame so its device exists.
    /// Games are kept and never disposed: disposing (or finalizing) one quits SDL for every other
    /// game in the process, and the next use of a device then crashes the test host.
    /// </summary>
    public class GraphicsTestGame : Game
    {
        private static readonly List<Game> _games = new List<Game>();

        public GraphicsTestGame()
        {
            _games.Add(this);
            new GraphicsDeviceManager(this) { PreferredBackBufferWidth = 64, PreferredBackBufferHeight = 64 };
            Content.RootDirectory = "Content";
            RunOneFrame();
        }

        /// <summary>
        /// Draws into a 64x64 target with a stencil buffer, cleared to black, and reads it back.
        /// </summary>
        public Color[] Render(System.Action draw)
        {
            var target = new RenderTarget2D(GraphicsDevice, 64, 64, false, SurfaceFormat.Color, DepthFormat.Depth24Stencil8);
            GraphicsDevice.SetRenderTarget(target);
            GraphicsDevice.Clear(Color.Black);
            draw();
            GraphicsDevice.SetRenderTarget(null);
            var pixels = new Color[64 * 64];
            target.GetData(pixels);
            return pixels;
        }
    }
}

/*
 * Exercises the tile map library on a real graphics device: collision with impassable and "BLOCK"
 * cells, world bounds, camera following, a platform carrying an object, spikes, moving tile
 * timing, moving tile codes, animation strips and drawing through the camera. The shared Device
 * fixture creates the game and a four-tile sheet; each test builds a fresh 8x6 Map, places objects
 * and advances them with fixed time steps. Drawing tests render into a 64x64 target and read its
 * pixels back.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using RenbeTec.GridSystems;
using RenbeTec.GridSystems.Sprites;
using Xunit;

namespace SpaceInvader7.Tests
{
    /// <summary>
    /// Shares its collection with the screen tests, so the two never run in parallel.
    /// </summary>
    [Collection("Graphics")]
    public class TileMapTests : IClassFixture<TileMapTests.Device>
    {
        public sealed class Device : IDisposable
        {
            public readonly Game Game = new Game();
            // Four 32x32 tiles, row by row: red, green, blue, yellow.
            public readonly Texture2D Sheet;

            public Device()
            {
                new GraphicsDeviceManager(Game);
                // Creates the graphics device the textures below need.
                Game.RunOneFrame();
                Sheet = Tex(64, 64, (x, y) => y < 32 ? (x < 32 ? Color.Red : Color.Lime) : (x < 32 ? Color.Blue : Color.Yellow));
            }

            public Texture2D Tex(int w, int h, Func<int, int, Color> colorAt)
            {
                var texture = new Texture2D(Game.GraphicsDevice, w, h);
                var data = new Color[w * h];
                // Row-major fill: index i is pixel (i % w, i / w).
                for (int i = 0; i < data.Length; i++) data[i] = colorAt(i % w, i / w);
                texture.SetData(data);
                return texture;
            }

            public void Dispose() { Game.Dispose(); }
        }

        // 8x6 cells of 32 pixels (a 256x192 world) seen through a 64x64 viewport.
        class Map : TileMapBase
        {
            public Map(Texture2D sheet) : base(8, 6, 2, 32, 32, sheet, 64, 64) { }
        }

        class Hero : GameObject
        {
            public Hero(TileMapBase map, int size, Rectangle local) : base(map)
            {
                FrameWidth = FrameHeight = size;
                CollisionRectangleLocal = local;
                SetupScrollAreaRectangle(size, size);
            }
            public string Current { get { return CurrentAnimation; } }
            public Rectangle Frame { get { return Animations[CurrentAnimation].FrameRectangle; } }
            public void Add(AnimationStrip strip) { Animations[strip.Name] = strip; }
        }

        class Content : ContentManager
        {
            private readonly Dictionary<string, Texture2D> _textures;
            public Content(IServiceProvider services, Dictionary<string, Texture2D> textures) : base(services) { _textures = textures; }
            /// <summary>
            /// The cast through object converts to the generic T; an unknown name throws
            /// KeyNotFoundException, and any T but Texture2D fails the cast.
            /// </summary>
            public override T Load<T>(string assetName) { return (T)(object)_textures[assetName]; }
        }

        private readonly Device _device;
        public TileMapTests(Device device) { _device = device; }

        /// <summary>
        /// Total time stays zero; only elapsed time drives the objects.
        /// </summary>
        static GameTime Dt(double seconds) { return new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(seconds)); }

        static void Run(GameObject gameObject, int frames)
        {
            // Each frame is 0.125 s, so 8 frames make a second.
            for (int i = 0; i < frames; i++) gameObject.Update(Dt(0.125));
        }

        Color[] Draw(Action<SpriteBatch> draw)
        {
            GraphicsDevice device = _device.Game.GraphicsDevice;
            using var target = new RenderTarget2D(device, 64, 64);
            using var batch = new SpriteBatch(device);
            device.SetRenderTarget(target);
            // Anything not drawn reads back as Color.Black.
            device.Clear(Color.Black);
            batch.Begin();
            draw(batch);
            batch.End();
            device.SetRenderTarget(null);
            var pixels = new Color[64 * 64];
            target.GetData(pixels);
            return pixels;
        }

        [Fact]
        public void ObjectFallsOntoGroundStopsAtWallsAndBlocksAndStaysInTheWorld()
        {
            var map = new Map(_device.Sheet);
            // Row 5 is the ground and (5, 4) a wall on it; the two "BLOCK" cells stay passable.
            for (int x = 0; x < 8; x++) map.GetMapSquareAtCell(x, 5).Passable = false;
            map.GetMapSquareAtCell(5, 4).Passable = false;
            map.GetMapSquareAtCell(0, 4).CodeValue = "BLOCK";
            map.GetMapSquareAtCell(3, 2).CodeValue = "BLOCK";
            var hero = new Hero(map, 32, new Rectangle(4, 0, 24, 32)) { WorldLocation = new Vector2(32, 0), Velocity = new Vector2(0, 40) };

            // Unobstructed, 30 frames at 40 pixels a second would move 150 pixels.
            Run(hero, 30);
            Assert.Equal(new Vector2(32, 128), hero.WorldLocation); // snapped onto the ground row's top
            Assert.True(hero.OnGround);

            hero.Velocity = new Vector2(80, 0);
            // At 80 pixels a second each frame moves 10 pixels; unobstructed, 20 frames would
            // reach x 232.
            Run(hero, 20);
            Assert.Equal(new Vector2(122, 128), hero.WorldLocation); // the wall cell drops the whole move
            Assert.Equal(0, hero.Velocity.X);

            hero.Velocity = new Vector2(-80, 0);
            Run(hero, 20);
            Assert.Equal(new Vector2(32, 128), hero.WorldLocation); // a passable "BLOCK" cell stops it too

            hero.WorldLocation = new Vector2(96, 0);
            hero.Velocity = new Vector2(0, 40);
            // Unobstructed, 10 frames of 5 pixels would reach y 50.
            Run(hero, 10);
            Assert.Equal(new Vector2(96, 30), hero.WorldLocation); // held above a "BLOCK" cell, not snapped
            Assert.True(hero.OnGround);

            // With map collision off, one frame at 8000 moves 1000 pixels and only the world
            // bounds hold: x clamps to 0..224 (256 less the 32-pixel frame) and y to -32..160.
            hero.CollidesWithTileMap = false;
            hero.Velocity = new Vector2(-8000, -8000);
            Run(hero, 1);
            Assert.Equal(new Vector2(0, -32), hero.WorldLocation);
            hero.Velocity = new Vector2(8000, 8000);
            Run(hero, 1);
            Assert.Equal(new Vector2(224, 160), hero.WorldLocation);
        }

        [Fact]
        public void CameraFollowsObjectAndStaysInsideTheWorld()
        {
            var map = new Map(_device.Sheet);
            var hero = new Hero(map, 16, new Rectangle(0, 0, 16, 16)) { WorldLocation = new Vector2(100, 20) };

            // The hero's right edge, 116, must sit at the area's right edge, 48 into the view: 116
            // - 48 = 68; its top, 20, already lies between 16 and 48, so Y stays 0.
            hero.ScrollCameraTo();
            Assert.Equal(new Vector2(68, 0), map.Camera.Position); // scroll area is (16, 16, 32, 32)

            hero.WorldLocation = new Vector2(240, 176);
            hero.MoveCameraTo();
            // Clamped so the viewport ends at the world's corner: 256 - 64 = 192, 192 - 64 = 128.
            Assert.Equal(new Rectangle(192, 128, 64, 64), map.Camera.ViewPort);

            hero.WorldLocation = Vector2.Zero;
            hero.ScrollCameraTo();
            Assert.Equal(Vector2.Zero, map.Camera.Position);
        }

        [Fact]
        public void PlatformCarriesTheObjectStandingOnIt()
        {
            var map = new Map(_device.Sheet);
            // A static setting, so it outlasts this test.
            Platform.DefaultCollisionRectangleLocal = new Rectangle(0, 0, 32, 8);
            var platform = new Platform(map, 2, 4, new MovingTileParameters("PLATFORM,2,0,1,L,0,0,0"));
            // The hero's 16-pixel height puts its bottom at 129, one pixel into the platform's top
            // at 128.
            var hero = new Hero(map, 16, new Rectangle(0, 0, 16, 16)) { WorldLocation = new Vector2(64, 113) };

            // 32 steps of 1/64 s make half a second; the platform moves, must touch the hero, then
            // the hero updates.
            for (int i = 0; i < 32; i++)
            {
                platform.Update(Dt(1 / 64.0));
                Assert.True(platform.CheckCollisionsWith(hero));
                hero.Update(Dt(1 / 64.0));
            }
            Assert.Equal(96, platform.WorldLocation.X, 3);
            // In half a second the platform moves 32 pixels, from 64 to 96, and the hero goes with
            // it.
            Assert.Equal(96, hero.WorldLocation.X, 3);
            Assert.InRange(hero.WorldLocation.Y, 112, 114);
            Assert.True(hero.OnGround);
        }

        [Fact]
        public void SpikesHurtLivingObjectsOnTheirFlippedSideOnly()
        {
            var map = new Map(_device.Sheet);
            // With cell (1, 1) flipped, the hero at y 36, near the cell's top, is not hurt, while
            // at y 50, reaching past its bottom at 64, it is.
            map.GetMapSquareAtCell(1, 1).Rotations[1] = (int)SpriteEffects.FlipVertically;
            var spikes = new Spikes(map, new Rectangle(0, 0, 32, 8), 1, 1, new MovingTileParameters("SPIKES,0,0,1,L,0,0,0"));
            var hero = new Hero(map, 16, new Rectangle(0, 0, 16, 16)) { WorldLocation = new Vector2(40, 36) };

            Assert.False(spikes.CheckCollisionsWith(hero));
            hero.WorldLocation = new Vector2(40, 50);
            Assert.True(spikes.CheckCollisionsWith(hero));
            Assert.Equal(90, hero.Health);
            hero.Dead = true;
            // A dead object is neither hit nor hurt again.
            Assert.False(spikes.CheckCollisionsWith(hero));
            Assert.Equal(90, hero.Health);
        }

        [Fact]
        public void MovingTileWaitsItsStartDelayThenPausesAtTheStartOfEachLoop()
        {
            var map = new Map(_device.Sheet);
            var tile = new Platform(map, 1, 1, new MovingTileParameters("P,2,0,1,L,0,0.5,0.25"));
            var xs = new List<float>();
            // Trace: the tile holds at 32 for two frames, moves 8 pixels a frame out to 96 and
            // back to 32, then holds four more frames before moving again.
            for (int i = 0; i < 23; i++)
            {
                tile.Update(Dt(0.125));
                xs.Add(tile.WorldLocation.X);
            }
            Assert.Equal(new float[] { 32, 32, 40, 48, 56, 64, 72, 80, 88, 96, 88, 80, 72, 64, 56, 48, 40, 32,
                32, 32, 32, 32, 40 }, xs);
        }

        [Fact]
        public void MovingTileParametersNeedExactlyEightFields()
        {
            var good = new MovingTileParameters("PLATFORM,3,-1,2.5,S,0.25,1,0.5");
            Assert.True(good.Valid);
            // The S in the fifth field is written back as 2.
            Assert.Equal("PLATFORM,3,-1,2.5,2,0.25,1,0.5", good.ToString());
            CultureInfo culture = CultureInfo.CurrentCulture;
            // German culture writes 2.5 as "2,5", which would clash with the comma separator; the
            // round trip must match anyway.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.Equal(good.ToString(), new MovingTileParameters(good.CodeValue).ToString());
            }
            finally
            {
                // Restored even when the assert fails, so later tests keep the original culture.
                CultureInfo.CurrentCulture = culture;
            }

            var bad = new MovingTileParameters("PLATFORM,3,-1");
            Assert.False(bad.Valid);
            // Fewer than eight fields make it invalid and leave every field at its default.
            Assert.Equal(",0,0,1,1,0,0,0", bad.ToString());
        }

        [Fact]
        public void AnimationStripPlaysThroughToItsNextAnimation()
        {
            var hero = new Hero(new Map(_device.Sheet), 32, Rectangle.Empty);
            // On the 64-pixel sheet "die" has frames at X 0 and 32 and "idle" at 0, 16, 32 and 48;
            // each 0.125 s frame passes the 0.1 s delay once.
            hero.Add(new AnimationStrip(_device.Sheet, 32, "die") { LoopAnimation = false, FrameDelay = 0.1f, NextAnimation = "idle" });
            hero.Add(new AnimationStrip(_device.Sheet, 16, "idle") { FrameDelay = 0.1f });
            hero.PlayAnimation("die");

            Run(hero, 1);
            Assert.Equal(32, hero.Frame.X);
            Run(hero, 1);
            Assert.Equal("die", hero.Current); // stays on its last frame for a delay
            Assert.Equal(32, hero.Frame.X);
            Run(hero, 1);
            Assert.Equal("idle", hero.Current);
            Run(hero, 3);
            // Three frames on "idle" go from 0 to 48; the next wraps to 0.
            Assert.Equal(48, hero.Frame.X);
            Run(hero, 1);
            Assert.Equal(0, hero.Frame.X); // looped
        }

        [Fact]
        public void MovingTileAndObjectDrawWhereTheCameraSeesThem()
        {
            var map = new Map(_device.Sheet);
            // Puts tile 2 on layer 1 of cell (2, 1); creating the spikes there clears it from the
            // map, as the last assert checks.
            map.GetMapSquareAtCell(2, 1).LayerTiles[1] = 2;
            var spikes = new Spikes(map, Rectangle.Empty, 2, 1, new MovingTileParameters("S,0,0,1,L,0,0,0"));
            var hero = new Hero(map, 16, Rectangle.Empty) { WorldLocation = new Vector2(40, 0) };
            hero.Add(new AnimationStrip(_device.Tex(32, 16, (x, y) => x < 16 ? Color.White : Color.Magenta), 16, "walk"));
            hero.PlayAnimation("walk");
            // With the camera 32 pixels right, the spikes at world x 64 show at screen x 32 and
            // the hero at world x 40 at screen x 8.
            map.Camera.Move(new Vector2(32, 0));

            Color[] pixels = Draw(batch => { spikes.Draw(batch); hero.Draw(batch); });
            Assert.Equal(Color.Blue, pixels[40 * 64 + 40]); // tile 2 is cut from the sheet's second row
            // The first walk frame is the white half; (45, 5) lies beside the hero and above the
            // spikes, so nothing is drawn there.
            Assert.Equal(Color.White, pixels[5 * 64 + 10]);
            Assert.Equal(Color.Black, pixels[5 * 64 + 45]);
            Assert.Equal(TileMapBase.TransparentTileNumber, map.GetMapSquareAtCell(2, 1).LayerTiles[1]);
        }

        [Fact]
        public void ScrollingLayerDrawsTheImageUnderTheCameraAndTheNextOneWrapped()
        {
            var map = new Map(_device.Sheet);
            var textures = new Dictionary<string, Texture2D>();
            Color[] colors = { Color.Red, Color.Lime, Color.Blue };
            for (int i = 0; i < 3; i++)
            {
                Color color = colors[i];
                textures["hills_" + i] = _device.Tex(64, 64, (x, y) => color);
            }
            // The layer gets its three images from the Content stub, served as hills_0 to hills_2.
            var layer = new ScrollingLayer(map, new Content(_device.Game.Services, textures), "hills", 3, 1f, 0.5f);
            map.Camera.Move(new Vector2(144, 0));

            Color[] pixels = Draw(layer.Draw);
            // At camera x 144 the edge between the last, blue image and the wrapped first, red one
            // falls between screen x 47 and 48.
            Assert.Equal(Color.Blue, pixels[10 * 64 + 47]);
            Assert.Equal(Color.Red, pixels[10 * 64 + 48]);
        }
    }
}

/*
 * Checks single game parts with no Game1 running: sprite ids from the managers, state flag bits,
 * one-frame sprites, timer save and resume, resolution matrices, and trial mode. A shared fixture
 * builds one plain MonoGame Game, runs a frame so a graphics device exists, and loads the sprite
 * sheet and sounds. The "Graphics" collection keeps these tests from running in parallel with the
 * other classes in that collection.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using RenbeTec.Components;
using RenbeTec.Rendering;
using RenbeTec.Sprites;
using SpaceInvader7.Components;
using SpaceInvader7.Screens;
using Xunit;

namespace SpaceInvader7.Tests
{
    [Collection("Graphics")]
    public class BuildMendTests : IClassFixture<BuildMendTests.Device>
    {
        /// <summary>
        /// xUnit creates this fixture once for the class, hands it to each test, and disposes it
        /// when the class is done.
        /// </summary>
        public sealed class Device : IDisposable
        {
            public readonly Game Game = new Game();

            public Device()
            {
                // The manager attaches itself to the game, and RunOneFrame then creates the device
                // that SpriteSheet and SoundManager need to load content.
                new GraphicsDeviceManager(Game);
                Game.Content.RootDirectory = "Content";
                Game.RunOneFrame();
                SpriteSheet.Initialize(Game.Content);
                SoundManager.Initialize(Game.Content);
            }

            public void Dispose() { Game.Dispose(); }
        }

        private readonly Game _game;
        public BuildMendTests(Device device) { _game = device.Game; }

        /// <summary>
        /// Total time stays zero, so only the elapsed seconds drive the update.
        /// </summary>
        static GameTime Dt(double seconds) { return new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(seconds)); }

        [Fact]
        public void SpritesTheManagersCreateCarryTheIdsTheGameReads()
        {
            var sprites = new SpriteManager(_game, null);
            var enemies = new EnemyManager(_game, sprites);
            var player = new PlayerManager(false);
            sprites.Sprites.Add(player.Sprite);
            // Updates in 0.05 s steps until the whole wave of one spawn is on the field.
            enemies.BeginSpawn(1);
            while (!enemies.SpawnComplete) enemies.Update(Dt(0.05));

            var byType = sprites.Sprites.GroupBy(s => (SpriteType)s.SpriteType).ToDictionary(g => g.Key, g => g.Count());
            // One ship plus 55 invaders: 11 of Enemy1, then 22 each of Enemy2 and Enemy3.
            Assert.Equal((1, 11, 22, 22), (byType[SpriteType.Ship], byType[SpriteType.Enemy1], byType[SpriteType.Enemy2], byType[SpriteType.Enemy3]));
            Sprite[] firing = sprites.Sprites.Where(s => s.HasStateFlag((int)StateFlags.BottomSprite)).ToArray();
            // Every one of the 11 sprites flagged BottomSprite must be Enemy3, so the firing row
            // is found by that id.
            Assert.Equal(11, firing.Count(s => s.SpriteType == (int)SpriteType.Enemy3));
            Assert.Equal(SpriteList.EnemyBullet_Straight, (int)SpriteType.StandardBullet);

            // A restored enemy manager picks its invaders and its firing row out of the sprites by those ids.
            var restored = new EnemyManager(_game, sprites);
            restored.Deserialize(enemies.Serialize());
            // All 55 invaders (11 + 22 + 22) are found again from the saved data and the shared
            // sprites.
            Assert.Equal(55, restored.Count);

            var ufo = new UfoManager(sprites, enemies);
            // With a player shot in play, BeginPlayerHit returns 100 and appends a UfoPlayerHit
            // sprite as the last sprite.
            player.FireBullet(sprites);
            Assert.Equal(100, ufo.BeginPlayerHit(player));
            Assert.Equal(SpriteType.UfoPlayerHit, (SpriteType)sprites.Sprites.Last().SpriteType);
        }

        [Fact]
        public void StatesFlagsKeepClearOfTheStateFlags()
        {
            // Combining these four flags must set no Dying or Dead bit while the Alive check still
            // passes; after DyingOrDead is OR-ed in, both Dying and Dead test true and Pushing is
            // kept.
            var sprite = new Sprite { State = SpriteState.FireAuthorized | SpriteState.Immunity | SpriteState.Pushing | (int)StateFlags.CheckGame };
            Assert.True(sprite.HasStateFlag((int)States.Alive));
            Assert.False(sprite.HasStateFlag((int)States.Dying) || sprite.HasStateFlag((int)States.Dead) || sprite.HasStateFlag((int)States.DyingOrDead));
            sprite.State |= (int)States.DyingOrDead;
            Assert.True(sprite.HasStateFlag((int)States.Dying) && sprite.HasStateFlag((int)States.Dead) && sprite.HasStateFlag(SpriteState.Pushing));
        }

        [Fact]
        public void TwoArgumentSpriteIsOneStillFrame()
        {
            // The texture-and-rectangle constructor gives a single 22x16 frame that is still
            // current after a one-second update, with the size taken from it and the sprite alive.
            var frame = new Rectangle(16, 0, 22, 16);
            var sprite = new Sprite(SpriteSheet.Texture, frame);
            sprite.Update(Dt(1));
            Assert.Equal(new[] { frame }, sprite.Frames);
            Assert.Equal((frame, 22, 16, true), (sprite.CurrentFrame, sprite.Width, sprite.Height, sprite.Alive));
        }

        [Fact]
        public void TimerTicksStopsAndResumesFromItsSavedState()
        {
            string log = "";
            // Each timer made here appends every tick's running time in milliseconds, and
            // "stopped", to one shared log.
            TimerComponent Timer(TimeSpan delay)
            {
                var timer = new TimerComponent(_game, delay);
                timer.Tick += (s, e) => log += " " + e.RunningTime.TotalMilliseconds;
                timer.Stopped += (s, e) => log += " stopped";
                return timer;
            }

            TimerComponent first = Timer(TimeSpan.FromSeconds(0.1));
            // A 0.1 s delay and a 0.5 s run; the 0.25 s update logs the first tick at 250.
            first.Run(TimeSpan.FromSeconds(0.5));
            first.Update(Dt(0.25));
            var xml = new XmlSerializer(typeof(TimerComponent_Serializable));
            var saved = new StringWriter();
            xml.Serialize(saved, first.Serialize());
            TimerComponent resumed = Timer(TimeSpan.Zero);
            // The XML round trip checks that the saved form serializes. The resumed timer, built
            // with a zero delay, carries on to the saved 500 ms duration and then stops.
            resumed.Deserialize((TimerComponent_Serializable)xml.Deserialize(new StringReader(saved.ToString())));
            resumed.Update(Dt(0.05));
            resumed.Update(Dt(0.2));
            resumed.Update(Dt(0.2));
            Assert.Equal(" 250 250 300 500 500 stopped", log);

            // A zero duration runs until Stop.
            log = "";
            // With a zero duration, thirty 0.1 s updates still leave the timer enabled; after
            // Stop, one more update logs the last tick and "stopped", 31 log entries in all.
            first.Run(TimeSpan.Zero);
            for (int i = 0; i < 30; i++) first.Update(Dt(0.1));
            Assert.True(first.Enabled);
            first.Stop();
            first.Update(Dt(0.1));
            Assert.EndsWith(" 2900 3000 stopped", log);
            Assert.Equal(31, log.Split(' ', StringSplitOptions.RemoveEmptyEntries).Length);
        }

        [Fact]
        public void ResolutionMatricesStretchFitAndScaleByWholePixels()
        {
            // The window is 1000x700 and the virtual size 800x480.
            ResolutionManager.SetResolution(1000, 700, 800, 480);
            Vector2 Map(Matrix m, float x, float y) { return Vector2.Transform(new Vector2(x, y), m); }
            // Scale stretches each axis on its own, so the 800x480 corner maps to 1000x700.
            Assert.Equal(new Vector2(1000, 700), Map(ResolutionManager.Scale, 800, 480));
            // ScaleFit uses the smaller factor, min(1000/800, 700/480) = 1.25, which gives
            // 1000x600, centred with (700 - 600) / 2 = 50 px bars.
            Assert.Equal((new Vector2(0, 50), new Vector2(1000, 650)), (Map(ResolutionManager.ScaleFit, 0, 0), Map(ResolutionManager.ScaleFit, 800, 480)));
            // ScaleFixed uses a whole factor of 1, so 800x480 is centred at (1000 - 800) / 2 = 100
            // and (700 - 480) / 2 = 110.
            Assert.Equal((new Vector2(100, 110), new Vector2(900, 590)), (Map(ResolutionManager.ScaleFixed, 0, 0), Map(ResolutionManager.ScaleFixed, 800, 480)));
            // ResolutionManager is static, so the 1:1 mapping is restored for the tests that
            // follow.
            ResolutionManager.SetResolution(800, 480, 800, 480);
        }

        [Fact]
        public void CheckTrialModeTurnsTrialOnForTheUnpaidGame()
        {
            Purchasing.CheckTrialMode();
            Assert.True(Purchasing.IsTrialMode);
        }
    }
}

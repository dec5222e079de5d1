/*
 * Tests SpriteManager and Sprite from the sprite library, plus PixelHelper's pixel collision and
 * recolouring. Client records the manager's callbacks and, on each collision, kills whichever
 * sprite Kill picks. The manager tests step whole frames and check the order of hit, dies and
 * draws calls, movement, frame animation, delayed purging of dead sprites, and an XML round trip.
 * Sprites with a null texture are only updated, never drawn.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using RenbeTec;
using RenbeTec.Sprites;
using Xunit;

namespace SpaceInvader7.Tests
{
    [Collection("Graphics")]
    public class LibrarySpriteTests
    {
        // Records the callbacks and, on a collision, kills the sprite the game would.
        private class Client : ISpriteClient
        {
            public readonly List<string> Calls = new List<string>();
            /// <summary>
            /// Chooses which of the colliding pair dies; the default is the second one.
            /// </summary>
            public Func<Sprite, Sprite, Sprite> Kill = (a, b) => b;

            public void SpriteUpdate(Sprite sprite) { }
            public void SpriteCollision(Sprite a, Sprite b)
            {
                Calls.Add("hit " + a.SpriteType + b.SpriteType);
                Kill(a, b).Alive = false;
            }
            public void SpriteDying(Sprite sprite) { Calls.Add("dies " + sprite.SpriteType); }
            public void SpriteDrawing(Sprite sprite) { Calls.Add("draws " + sprite.SpriteType); }
        }

        [Fact]
        public void SpriteManager_MovesCollidesAgesAndDrawsSpritesForItsClient()
        {
            using var game = new LibraryGame();
            // Two frames side by side: red, then green.
            Texture2D sheet = game.MakeTexture(8, 4, (x, y) => x < 4 ? Color.Red : Color.Lime);
            var client = new Client();
            var manager = new SpriteManager(game, client);
            manager.Initialize();
            // The ship moves 60 px/s over three 0.05 s frames, 9 pixels in all. With a 0.1 s frame
            // delay, by 0.15 s it shows frame 1, which is green.
            var ship = new Sprite(sheet, new Rectangle(0, 0, 4, 4), 2, TimeSpan.FromSeconds(0.1)) { SpriteType = 1, Velocity = new Vector2(60, 0) };
            // The bullet's box at x 5 overlaps the ship's, giving "hit 12", and the default Kill
            // marks the bullet dead.
            var bullet = new Sprite(sheet, new Rectangle(0, 0, 4, 4)) { SpriteType = 2, Position = new Vector2(5, 0) };
            // The 0.1 s life span ends within the three frames, giving "dies 3".
            var explosion = new Sprite(sheet, new Rectangle(0, 0, 4, 4)) { SpriteType = 3, Position = new Vector2(20, 0), LifeSpan = TimeSpan.FromSeconds(0.1) };
            manager.AddSingleSprite(ship);
            manager.AddSingleSprite(bullet);
            manager.AddSingleSprite(explosion);

            for (int i = 0; i < 3; i++)
            {
                manager.Update(LibraryGame.Frame(0.05));
            }
            Color[] pixels = game.Render(32, 4, () => manager.Draw(LibraryGame.Frame()));

            Assert.Equal(new[] { "hit 12", "dies 2", "dies 3", "draws 1" }, client.Calls);
            // The count is still 3 because dead sprites stay in the list until they are purged.
            Assert.Equal((new Vector2(9, 0), 3), (ship.Position, manager.Sprites.Count));
            // Only the ship is drawn, green at x 9. The dead bullet at x 5 and the dead explosion
            // at x 20 leave the clear colour.
            Assert.Equal((Color.Lime, Color.Transparent, Color.Transparent), (pixels[9], pixels[5], pixels[20]));
        }

        [Fact]
        public void Sprite_StepsFramesAfterTheDelayMovesItsBoxAndAgesOut()
        {
            var sprite = new Sprite(null, new Rectangle(0, 0, 4, 4), 3, TimeSpan.FromSeconds(0.1))
            {
                Velocity = new Vector2(30, 10),
                LifeSpan = TimeSpan.FromSeconds(0.4)
            };
            var frames = new List<int>();
            for (int i = 0; i < 9; i++)
            {
                Assert.True(sprite.Alive);
                sprite.Update(LibraryGame.Frame(0.05));
                frames.Add(sprite.CurrentFrameIndex);
            }

            // Frames change only once more than the 0.1 s delay has built up since the last step,
            // so with 0.05 s frames each later frame holds for three updates, and index 2 wraps to
            // 0.
            Assert.Equal(new[] { 0, 0, 1, 1, 1, 2, 2, 2, 0 }, frames);
            // Frames are cut side by side from the first box, so frame 2 starts at x 8.
            Assert.Equal(new Rectangle(8, 0, 4, 4), sprite.Frames[2]);
            // 0.45 s at (30, 10) px/s puts the position at (13.5, 4.5). Bounds truncate this to
            // (13, 4), and Center adds half the 4 x 4 size.
            Assert.Equal((new Rectangle(13, 4, 4, 4), new Vector2(15.5f, 6.5f)), (sprite.Bounds, sprite.Center));
            // Alive held through eight updates (0.4 s) and ended on the ninth, which also resets
            // LifeAge to zero.
            Assert.Equal((false, TimeSpan.Zero), (sprite.Alive, sprite.LifeAge));
        }

        [Fact]
        public void SpriteManager_DyingSpriteCollidesOnceAndIsPurgedLater()
        {
            using var game = new LibraryGame();
            // This Kill makes the first sprite of each colliding pair die. All three sprites share
            // the origin, so they all overlap.
            var client = new Client { Kill = (a, b) => a };
            var manager = new SpriteManager(game, client) { PurgeDelaySeconds = 1 };
            for (int type = 1; type <= 3; type++)
            {
                manager.AddSingleSprite(new Sprite(null, new Rectangle(0, 0, 4, 4)) { SpriteType = type });
            }

            // The first update gives "hit 12", killing 1, then "hit 23", killing 2. Dead sprite 1
            // is not tested against 3, and later updates add no calls.
            manager.Update(LibraryGame.Frame(0.5));
            manager.Update(LibraryGame.Frame(0.5));
            // After 1 s, which matches the purge delay and does not exceed it, the dead sprites
            // are still listed. The third update at 1.5 s purges them.
            Assert.Equal(3, manager.Sprites.Count);
            manager.Update(LibraryGame.Frame(0.5));

            Assert.Equal(new[] { "hit 12", "dies 1", "hit 23", "dies 2" }, client.Calls);
            Assert.Equal(3, Assert.Single(manager.Sprites).SpriteType);
        }

        [Fact]
        public void SpriteManager_SerializesLivingSpritesThroughXml()
        {
            using var game = new LibraryGame();
            Texture2D texture = game.MakeTexture(8, 4, (x, y) => new Color(x * 30, y * 60, 200, 100 + x));
            var manager = new SpriteManager(game, new Client());
            var sprite = new Sprite(texture, new Rectangle(0, 0, 4, 4), 2, TimeSpan.FromSeconds(0.1))
            {
                Position = new Vector2(3.5f, 2), Velocity = new Vector2(1, 2), TintColor = Color.Orange,
                State = 6, SpriteType = 50, LifeSpan = TimeSpan.FromSeconds(2), GridPosition = new Point(3, 4)
            };
            sprite.GenerateColorData();
            // A 0.15 s update puts the sprite on frame 1 with a LifeAge of 0.15 s, and both must
            // survive the round trip.
            sprite.Update(LibraryGame.Frame(0.15));
            manager.AddSingleSprite(sprite);
            // The same sprite is added twice, and a dead one is added too. The restored manager
            // holds a single sprite, so neither the duplicate nor the dead sprite comes back.
            manager.AddSingleSprite(sprite);
            manager.AddSingleSprite(new Sprite(texture, new Rectangle(0, 0, 4, 4)) { Alive = false });

            var xml = new XmlSerializer(typeof(SpriteManager_Serializable));
            var stream = new MemoryStream();
            xml.Serialize(stream, manager.Serialize());
            stream.Position = 0;
            var restored = new SpriteManager(game, new Client());
            ((ISerializable)restored).Deserialize(xml.Deserialize(stream));

            Sprite copy = Assert.Single(restored.Sprites);
            Assert.Equal((sprite.Position, sprite.Velocity, Color.Orange, 6, 50, new Point(3, 4), sprite.LifeAge, 1, sprite.Bounds),
                (copy.Position, copy.Velocity, copy.TintColor, copy.State, copy.SpriteType, copy.GridPosition, copy.LifeAge, copy.CurrentFrameIndex, copy.Bounds));
            Assert.Equal(sprite.Frames, copy.Frames);
            // Colour data was generated before saving, and it must come back equal.
            Assert.Equal(sprite.TextureColorData, copy.TextureColorData);
            // Manager data given to a sprite's Deserialize throws InvalidCastException.
            Assert.Throws<InvalidCastException>(() => ((ISerializable)copy).Deserialize(manager.Serialize()));
        }

        [Fact]
        public void PixelHelper_FindsSharedOpaquePixelAndRecoloursSourceColour()
        {
            var a = new Color[16];
            var b = new Color[16];
            // a[15] is local (3, 3) and b[5] is local (1, 1). With b placed at (2, 2), both fall
            // on world (3, 3). With b moved to (3, 3), b's pixel lands on (4, 4) and there is no
            // shared pixel.
            a[15] = b[5] = Color.White;
            Color[] bullet = { Color.Red, Color.Red, Color.Red, Color.Blue };
            Color[] shield = { Color.White, Color.White, Color.White, Color.White };

            Assert.True(PixelHelper.IntersectPixels(new Rectangle(0, 0, 4, 4), a, new Rectangle(2, 2, 4, 4), b, out Rectangle hit));
            Assert.Equal(new Rectangle(3, 3, 1, 1), hit);
            Assert.False(PixelHelper.IntersectPixels(new Rectangle(0, 0, 4, 4), a, new Rectangle(3, 3, 4, 4), b, out hit));
            // The bullet overlaps column 1 of the world. Red at (1, 0) turns shield index 0 black,
            // while blue at (1, 1) leaves shield index 2 white.
            PixelHelper.DrawTransformColor(new Rectangle(0, 0, 2, 2), bullet, new Rectangle(1, 0, 2, 2), shield, Color.Red, Color.Black);
            Assert.Equal(new[] { Color.Black, Color.White, Color.White, Color.White }, shield);
        }
    }
}

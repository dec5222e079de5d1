/*
 * Runs the bonus ufo: decides when to launch it, sends it across its band with a looping sound,
 * and handles its destruction. When it is shot it becomes an explosion that awards points from a
 * fixed table chosen by shot count, and the points are later rendered into a texture shown as a
 * floating sprite. The game calls WakeUp each frame, BeginPlayerHit on a hit and EndPlayerHit once
 * the explosion dies. InPlay stays true from launch until EndPlayerHit or Clear, blocking new
 * launches. State round-trips through UfoManager_Serializable.
 */
namespace SpaceInvader7.Components
{
    using System;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using RenbeTec;
    using RenbeTec.Sprites;
    using RenbeTec.Text;
    using SpaceInvader7.Screens;

    /// <summary>
    /// Field names mirror UfoManager's private fields so Serialize and Deserialize copy them one to
    /// one.
    /// </summary>
    public class UfoManager_Serializable
    {
        public int _lastHitPoints;
        public bool _exploding;
        public bool InPlay;
        public Sprite_Serializable Sprite;
    }

    public class UfoManager : ISerializable
    {
        //  Time to wait between chances for a ufo
        const float WaitDelay = 3f;

        //  A ufo appears when the random number is below ChancePerRandom, out of RandomChance
        const int ChancePerRandom = 1;
        const int RandomChance = 3;

        /// <summary>
        /// Horizontal speed given to the sprite's Velocity on launch; LifeSeconds becomes the
        /// sprite's LifeSpan.
        /// </summary>
        const float Speed = 40f;
        const double LifeSeconds = 6d;
        int _lastHitPoints;
        bool _exploding;

        EnemyManager _enemyManager;
        SpriteManager _spriteManager;
        /// <summary>
        /// Fifteen base scores, each multiplied by 10 on a hit.
        /// </summary>
        int[] _scores;
        const int MAX_SCORE_INDEX = 7;

        /// <summary>
        /// Seconds gathered toward the next launch roll; frozen while a ufo is in play.
        /// </summary>
        float _wait;

        public bool InPlay { get; protected set; }

        public Sprite Sprite { get; set; }

        public UfoManager(SpriteManager spriteManager, EnemyManager enemyManager)
        {
            _spriteManager = spriteManager;
            _enemyManager = enemyManager;

            _scores = new[]
                         {
                             10,5,5,10,15,
                             10,10,30,5,10,
                             10,10,5,15,10
                         };

            // One sprite is reused for every launch; it starts not alive, and SendUfo resets its
            // velocity, X, age and Alive.
            Sprite = new Sprite(SpriteSheet.Texture, SpriteSheet.UfoBounds, 1, TimeSpan.Zero)
            {
                Alive = false,
                SpriteType = (int)SpriteType.Ufo,
                Position = new Vector2(GameRegions.UfoBounds.Left, GameRegions.UfoBounds.Top),
                LifeSpan = TimeSpan.FromSeconds(LifeSeconds)
            };
        }

        //
        //  Called from game loop every frame unless playerHit occurred.
        //  Allows spontaneous ufos based on a 1 in 3 chance and a 3 second delay
        public void WakeUp(float elapsed)
        {
            if (InPlay)
                return;

            _wait += elapsed;

            if (_wait < WaitDelay)
                return;

            // The wait resets whether or not the roll succeeds, so a failed or skipped roll waits
            // another full 3 seconds; without abundant enemies no random number is drawn at all.
            _wait = 0;

            // We only send a ufo when the random engine picks a number below ChancePerRandom out of RandomChance
            if (_enemyManager.HasAbundantEnemies && _enemyManager.Randomizer.Next(RandomChance) < ChancePerRandom)
                SendUfo();
        }

        public void Clear()
        {
            // The launch countdown in _wait is left as is.
            InPlay = _exploding = false;
            _spriteManager.Sprites.Remove(Sprite);

            // Just in case
            SoundManager.StopUfoSound();
        }

        public void PauseSound()
        {
            SoundManager.StopUfoSound();
        }

        public void ResumeSound()
        {
            //  So we don't play it while ufo is exploding, or dead
            if (InPlay && !_exploding)
                SoundManager.PlayUfoSound();
        }

        /// <summary>
        /// Points come from index (ShotsTaken - 1) mod 15, times 10. ShotsTaken 8 gives index 7,
        /// score 30, 300 points; ShotsTaken 23 gives 22 % 15 = 7, again 300. ShotsTaken must be at
        /// least 1, since C#'s % keeps the sign. InPlay stays true so WakeUp stays blocked through
        /// the explosion.
        /// </summary>
        public int BeginPlayerHit(PlayerManager player)
        {
            SoundManager.StopUfoSound();
            _spriteManager.Sprites.Remove(Sprite);
            var explosionSprite = new Sprite(SpriteSheet.Texture, SpriteSheet.UfoExplosionBounds, 2, TimeSpan.FromSeconds(0.3))
            {
                SpriteType = (int)SpriteType.UfoExplosion,
                Position = Sprite.Position,
                LifeSpan = TimeSpan.FromSeconds(0.6),
                Collidable = false,
            };

            _spriteManager.Sprites.Add(explosionSprite);
            SoundManager.PlayUfoHitSound();

            // Keeps ResumeSound silent while the explosion plays.
            _exploding = true;
            var scoreIndex = (player.ShotsTaken - 1) % _scores.Length;
            var scoreHit = _scores[scoreIndex] * 10;
            // Kept for EndPlayerHit, which draws this number.
            _lastHitPoints = scoreHit;
            return scoreHit;
        }

        //  Also called from the game, after the explosion sprite has died
        public void EndPlayerHit(Sprite explosionSprite, GraphicsDevice graphicsDevice, RenderTarget2D targetTexture, SpriteBatch spriteBatch, BitmapFontComponent font)
        {
            _exploding = false;

            // The score text is drawn into the caller's render target cleared to transparent. The
            // device switches back to the back buffer before that texture is used as a sprite.
            graphicsDevice.SetRenderTarget(targetTexture);
            graphicsDevice.Clear(Color.Transparent);

            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointWrap, DepthStencilState.Default, RasterizerState.CullCounterClockwise);

            font.DrawText(spriteBatch, _lastHitPoints.ToString(), Vector2.Zero, Color.White);

            spriteBatch.End();

            graphicsDevice.SetRenderTarget(null);

            // Create another sprite, add to the sprite manager's collection
            var pointSprite = new Sprite(targetTexture, targetTexture.Bounds, 1, TimeSpan.Zero)
            {
                Position = explosionSprite.Center - new Vector2(targetTexture.Width / 2, 0),
                LifeSpan = TimeSpan.FromSeconds(2d),
                Collidable = false,
            };

            _spriteManager.Sprites.Add(pointSprite);

            // Only this or Clear lets WakeUp count toward a new launch again.
            InPlay = false;
        }

        void SendUfo()
        {
            // Next(2) gives 0 or 1, mapped to -1 or +1. Rightward ufos start one width off the
            // left edge; leftward ones start at UfoBounds.Right.
            var dir = _enemyManager.Randomizer.Next(2) * 2 - 1;
            Sprite.Velocity = new Vector2(dir * Speed, 0);
            Sprite.Position.X = dir > 0 ? -Sprite.Bounds.Width : GameRegions.UfoBounds.Right;
            Sprite.LifeAge = TimeSpan.Zero;
            Sprite.Alive = true;
            InPlay = true;
            _spriteManager.AddSingleSprite(Sprite);
            SoundManager.PlayUfoSound();
        }

        public UfoManager_Serializable Serialize()
        {
            return new UfoManager_Serializable
            {
                _exploding = _exploding,
                _lastHitPoints = _lastHitPoints,
                InPlay = InPlay,
                Sprite = Sprite.Serialize()
            };
        }

        public void Deserialize(UfoManager_Serializable serialized)
        {
            _exploding = serialized._exploding;
            _lastHitPoints = serialized._lastHitPoints;
            InPlay = serialized.InPlay;
            // The existing sprite object is kept and given the saved sprite data.
            Sprite.Deserialize(serialized.Sprite);
        }

        object ISerializable.Serialize()
        {
            return Serialize();
        }

        public void Deserialize(object serialized)
        {
            // Any other object, including null, throws before any field is touched.
            if (!(serialized is UfoManager_Serializable))
                throw new InvalidCastException("serialized is not UfoManager_Serializable");
            Deserialize((UfoManager_Serializable)serialized);
        }

        /// <summary>
        /// Defaults to true.
        /// </summary>
        private bool _serializationEnabled = true;

        public bool SerializationEnabled { get { return _serializationEnabled; } set { _serializationEnabled = value; } }
    }
}

/*
 * Tracks one player's score, lives, level, shot cooldown and ship sprite, and converts that state
 * to and from a flat serializable copy. Update advances a timer that ShotInPlay uses to hold back
 * the next shot until Timers.PlayerShotDelay has passed after the previous shot ends. FireBullet
 * adds the bullet sprite to the shared SpriteManager. Each 1500 points of score grants an extra
 * life, except for a robot player, whose score never changes.
 */
using Microsoft.Xna.Framework;
using System;
using RenbeTec.Sprites;
using SpaceInvader7.Screens;

namespace SpaceInvader7
{
    /// <summary>
    /// Plain property bag with public getters and setters that mirror PlayerManager's state;
    /// Serialize fills it and Deserialize reads it back. The shot timer is not included.
    /// </summary>
    public class PlayerManager_Serializable
    {
        public Sprite_Serializable Sprite { get; set; }

        public int _score { get; set; }
        public int _scoreExtra { get; set; }
        public bool IsRobot { get; set; }
        public bool _shotInPlay { get; set; }
        public int CurrentLevel { get; set; }
        public int LivesRemaining { get; set; }
        public int _shotsTaken { get; set; }
    }

    public class PlayerManager
    {
        /// <summary>
        /// _scoreExtra counts points toward the next extra life, and any remainder carries over.
        /// </summary>
        private const int ExtraLifeScore = 1500;

        private int _score;
        private int _scoreExtra;
        private int _shotsTaken;
        private int _currentLevel;
        private bool _shotInPlay;

        private float _shotTimer;

        public bool IsRobot { get; private set; }
        public readonly float Speed = 60.0f;
        public readonly float BulletSpeed = 220.0f;

        public int Score
        {
            get
            {
                return _score;
            }
        }

        public int ShotsTaken
        {
            get
            {
                return _shotsTaken;
            }
        }

        public Sprite Sprite { get; set; }

        public bool ShotInPlay
        {
            get
            {
                // Reads false only when no shot is flagged and the cooldown has run out, so firing
                // stays blocked for PlayerShotDelay after a shot ends.
                if (!_shotInPlay && _shotTimer >= Timers.PlayerShotDelay)
                {
                    return false;
                }

                return true;
            }
            set
            {
                // Restarts the cooldown whenever the flag was already set, so clearing it when a
                // bullet ends starts the delay from that moment; setting it from false, as
                // FireBullet does, leaves the timer alone.
                if (_shotInPlay)
                {
                    _shotTimer = 0;
                }
                _shotInPlay = value;
            }
        }

        public int CurrentLevel
        {
            get
            {
                return _currentLevel;
            }
            set
            {
                _currentLevel = value;
                // Each level assignment resets the shot count.
                _shotsTaken = 0;
            }
        }

        public int LivesRemaining = 3;

        public PlayerManager(bool robot)
        {
            IsRobot = robot;

            // The ship starts hidden at the top-left of PlayerBounds, (16, 216).
            Sprite = new Sprite(SpriteSheet.Texture, SpriteSheet.PlayerBounds, 1, TimeSpan.Zero)
            {
                SpriteType = (int)SpriteType.Ship,
                Position = new Vector2(GameRegions.PlayerBounds.Left, GameRegions.PlayerBounds.Top),
                Alive = false
            };
        }

        public void Update(float elapsed)
        {
            _shotTimer += elapsed;
        }

        /// <summary>
        /// Example: with 1400 toward the next life, a 200-point hit raises it to 1600, grants one
        /// life and leaves 100. At most one life is granted per call; a larger excess stays in
        /// _scoreExtra and pays out on a later call.
        /// </summary>
        public void BumpScore(int value)
        {
            if (IsRobot)
            {
                return;
            }

            _score += value;
            _scoreExtra += value;

            if (_scoreExtra >= ExtraLifeScore)
            {
                _scoreExtra -= ExtraLifeScore;
                BumpLivesRemaining(1);
            }
        }

        public void BumpLivesRemaining(int lives)
        {
            LivesRemaining += lives;
            // The sound plays on every bump, whoever the caller is.
            SoundManager.PlayExtraLifeSound();
        }

        public void FireBullet(SpriteManager spriteManager)
        {
            ShotInPlay = true;
            SoundManager.PlayPlayerShot();
            // The bullet starts at the ship's horizontal centre and top edge and moves up, because
            // screen y grows downward.
            spriteManager.Sprites.Add(new Sprite(SpriteSheet.Texture, SpriteSheet.PlayerBulletBounds, 1, TimeSpan.Zero)
            {
                SpriteType = (int)SpriteType.Bullet,
                Position = new Vector2(Sprite.Center.X, Sprite.Position.Y),
                Velocity = new Vector2(0, -BulletSpeed)
            });

            _shotsTaken++;
        }

        public PlayerManager_Serializable Serialize()
        {
            return new PlayerManager_Serializable
            {
                _score = _score,
                _scoreExtra = _scoreExtra,
                CurrentLevel = CurrentLevel,
                IsRobot = IsRobot,
                LivesRemaining = LivesRemaining,
                _shotInPlay = _shotInPlay,
                Sprite = Sprite.Serialize(),
                _shotsTaken = _shotsTaken
            };
        }

        /// <summary>
        /// CurrentLevel goes through its setter, which zeroes _shotsTaken, so the shot count must
        /// be restored after it. _shotInPlay is written directly and skips the setter's cooldown
        /// reset, and _shotTimer keeps its current value.
        /// </summary>
        public void Deserialize(PlayerManager_Serializable serialized)
        {
            _score = serialized._score;
            _scoreExtra = serialized._scoreExtra;
            CurrentLevel = serialized.CurrentLevel;
            IsRobot = serialized.IsRobot;
            LivesRemaining = serialized.LivesRemaining;
            _shotInPlay = serialized._shotInPlay;
            // Restores into the sprite the constructor created rather than making a new one.
            Sprite.Deserialize(serialized.Sprite);
            _shotsTaken = serialized._shotsTaken;
        }
    }
}

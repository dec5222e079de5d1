/*
 * Defines game-wide enums and timing values: game phases, sprite type ids grouped in numeric
 * ranges, two flag sets and delay constants.
 */
using System;
using Microsoft.Xna.Framework;

namespace SpaceInvader7.Screens
{
    public enum GameState
    {
        AttractMode,
        Messaging,
        PlayerSwapping,
        EnemySpawning,
        PlayerSpawning,
        Playing,
        PlayerDead,
        GameOver
    }

    public enum SpriteType
    {
        Ship = 1,

        /// <summary>
        /// ENEMY_MIN is 9, so Enemy1 to Enemy3 are 10 to 12, ENEMY_MAX is 13, and Ufo, UfoExplosion
        /// and Explosion are 14 to 16.
        /// </summary>
        ENEMY_MIN = 2 + 7,
        Enemy1,
        Enemy2,
        Enemy3,
        ENEMY_MAX,

        Ufo,
        UfoExplosion,
        Explosion,
        /// <summary>
        /// These aliases reuse 15 and 16, so at runtime they can't be told apart from UfoExplosion
        /// and Explosion.
        /// </summary>
        UfoPlayerHit = UfoExplosion,
        ExplosionEnemy = Explosion,

        /// <summary>
        /// Bullet to BulletCross run from 50 to 53 and BULLET_MAX is 54; StandardBullet equals 52.
        /// </summary>
        BULLET_MIN = 49,
        Bullet,
        BulletWriggle,
        BulletStraight,
        BulletCross,
        BULLET_MAX,
        StandardBullet = BulletStraight,

        Shield = 100,
        Ground
    }

    [Flags]
    public enum StateFlags
    {
        None = 0,
        BottomSprite = 1,
        CheckGame = 2,
        NagoyaBullet = 4,
        EnemyMoved = 8
    }

    /// <summary>
    /// 16 and 32 lie above every StateFlags bit, so ORing the two sets loses nothing. DyingOrDead
    /// is 48.
    /// </summary>
    [Flags]
    public enum States
    {
        Alive = 0,
        Dying = 16,
        Dead = 32,
        DyingOrDead = Dying | Dead
    }

    public struct Timers
    {
        public const float PlayerDeadDelay = 2f;
        public const float PlayerSpawnDelay = 1f;
        public const float EnemySpawnDelay = 0.03f;
        public const float EnemyAliveDelay = 1.5f;
        public const float PlayerSwapDelay = 4f;
        public const float PlayerShotDelay = 0.2f;
        public const float SnitchOnPlayerDelay = 1f;
        public const float AuxContentLoadDelay = 1f;
        /// <summary>
        /// The only mutable, shared static; the others are compile-time constants.
        /// </summary>
        public static float Wait;
    }
}

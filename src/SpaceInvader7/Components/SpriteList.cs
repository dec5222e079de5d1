/*
 * Gives game-specific names to SpriteType and StateFlags values as int constants, so that other
 * code can use them as plain integers.
 */
using SpaceInvader7.Screens;

namespace SpaceInvader7.Components
{
    public static class SpriteList
    {
        /// <summary>
        /// PlayerDead and SpriteLimit take the bounds of the enemy range, while the three enemy
        /// names take its members.
        /// </summary>
        public const int PlayerDead = (int)SpriteType.ENEMY_MIN;
        public const int Hollow_Enemy = (int)SpriteType.Enemy1;
        public const int Tumbling_Enemy = (int)SpriteType.Enemy2;
        public const int Wriggly_Enemy = (int)SpriteType.Enemy3;
        public const int SpriteLimit = (int)SpriteType.ENEMY_MAX;
        public const int EnemyBullet_Wriggly = (int)SpriteType.BulletWriggle;
        public const int EnemyBullet_Straight = (int)SpriteType.BulletStraight;
        public const int EnemyBullet_Cross = (int)SpriteType.BulletCross;
    }

    public static class SpriteState
    {
        public const int FireAuthorized = (int)StateFlags.BottomSprite;
        public const int Immunity = (int)StateFlags.EnemyMoved;
        public const int Pushing = (int)StateFlags.NagoyaBullet;
    }
}

/*
 * Field-only snapshot of EnemyManager's scalar state; EnemyManager.Serialize fills it and
 * Deserialize reads it back, while the sprites are rebuilt from the sprite manager.
 */
namespace SpaceInvader7.Components
{
    public class EnemyManager_Serializable
    {
        public bool UseSpriteUpdate;

        public int CurrentSpriteIndex;
        public float _currentDirection;
        public int _currentLevel;

        public float _updateDelay;
        public float _dumUpdateDelay;
        public bool _spawning;
        public bool FiringEnabled;
        public bool Enabled;
        public bool Landed;

        public bool _unMovePreviousRow;
        public int _currentRow;
        public bool _dropDown;
        public float _firingPercentage;
        public float _aliveTimer;


    }
}

/*
 * Spawns a wave of 55 invaders (11 columns by 5 rows), marches them across the play area, drops
 * them at the edges and lets the lowest invader in each column shoot at the player. BeginSpawn
 * sets up the grid; Update then places one invader per spawn delay and afterwards, on each tick,
 * rolls for shots, plays the march sound and moves one invader, or one row when UseSpriteUpdate is
 * false. Spawn, Kill and Deserialize keep _activeSprites, _activeRows and _bottomRowSprites in
 * step, and SetSpeed retunes timing whenever the count changes. Kill must be called for each
 * invader hit so that the lists and the shooters stay consistent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using RenbeTec.Sprites;
using SpaceInvader7.Screens;
using RenbeTec;

namespace SpaceInvader7.Components
{
    public class EnemyManager : GameComponent
    {
        /// <summary>
        /// Picks the movement scheme: true moves one invader per step through _activeSprites, false
        /// moves a whole row per step. It also decides SetSpeed's timing and the sort order
        /// Deserialize uses.
        /// </summary>
        private static bool UseSpriteUpdate = true;

        #region Constants
        /// <summary>
        /// Count starts at 0, so we have five total enemy rows.
        /// </summary>
        private const int MaxRowIndex = 4;

        /// <summary>
        /// Each shot check fires only if Randomizer.Next(RandomShotChance) &lt; _firingPercentage.
        /// At 1.0 only a roll of 0 passes (1 in 111); at the 10.0 cap rolls 0 to 9 pass (10 in
        /// 111). IncreaseFiring adds 1.0 per call.
        /// </summary>
        private const float InitialFiringPercentage = 1.0f;
        private const float MaxFiringPercentage = 10.0f;
        private const float FiringPercentageIncrease = 1.0f;
        private const int RandomShotChance = 111;
        private const float ShotVelocity = 60f;

        /// <summary>
        /// For higher levels the invaders occur to appear lower down
        /// </summary>
        public int[] LevelOffsets = new[] { 2, 3, 5, 6, 6, 6, 7, 7, 7 };

        #endregion Constants

        SpriteManager _spriteManager;

        #region Members

        private const int LevelOffsetMultiplier = 8;
        /// <summary>
        /// Lowest shot-check interval, reached at 3000 points; UpdatePlayerData compares against it
        /// to skip recomputing.
        /// </summary>
        private const float MIN_SHOT_DELAY = 0.028f;

        /// <summary>
        /// Seconds between placing two invaders while _spawning is set.
        /// </summary>
        float _spawnDelay = Timers.EnemySpawnDelay;
        /// <summary>
        /// Seconds between firing checks, set from the player's score; _shotWait accumulates time
        /// toward it.
        /// </summary>
        float _shotDelay;
        float _shotWait;
        /// <summary>
        /// _updateCount and _dumUpdateCount collect elapsed seconds toward _updateDelay (movement
        /// step) and _dumUpdateDelay (march sound). Each is set back to zero when its step runs,
        /// and Kill may set _updateCount negative to hold the invaders still briefly.
        /// </summary>
        float _updateCount;
        float _dumUpdateCount;
        /// <summary>
        /// The sign gives the horizontal direction and twice the magnitude gives pixels per step;
        /// SetSpeed sets it to 1.5 or -1 when one invader is left.
        /// </summary>
        float _currentDirection = 1;
        int _currentSpriteIndex;
        /// <summary>
        /// Rows still holding invaders, used as the divisor of the row-mode step delay. Clear sets
        /// it to 5, and Kill lowers it when a row empties.
        /// </summary>
        int _activeRowCount;
        float _updateDelay;
        float _dumUpdateDelay;
        int _currentLevel;

        /// <summary>
        /// True from BeginSpawn until Spawn places the 55th invader; while it is set, Update only
        /// spawns and neither moves nor fires.
        /// </summary>
        private bool _spawning;

        private float _spawnCounter;

        /// <summary>
        /// CurrentSpriteIndex, to be used only with UpdateCurrentSprite. It incrementally loops around each of the sprites in the orderd list that
        /// total the enemies.
        /// </summary>
        private int CurrentSpriteIndex
        {
            // Wraps the stored index by the current count, so it stays inside the list after kills
            // shrink it; an empty list reads as 0.
            get
            {
                if (_activeSprites.Count > 0)
                {
                    return Math.Max(_currentSpriteIndex % _activeSprites.Count, 0);
                }
                return 0;
            }

            // Negative values clamp to 0 and others wrap. For example, with 55 invaders, setting
            // 55 stores 0, which is how UpdateCurrentSprite starts a new sweep.
            set
            {
                value = Math.Max(value, 0);
                if (_activeSprites.Count > 0)
                {
                    _currentSpriteIndex = value % _activeSprites.Count;
                }
                else
                {
                    _currentSpriteIndex = 0;
                }
            }

        }

        /// <summary>
        /// Whether more than eight enemies remain on screen.
        /// </summary>
        public bool HasAbundantEnemies
        {
            get { return _activeSprites.Count > 8; }
        }

        /// <summary>
        /// Seconds since the last kill; Alive stays true until this reaches Timers.EnemyAliveDelay
        /// after the last invader is gone.
        /// </summary>
        private float _aliveTimer;
        /// <summary>
        /// Set at the start of a sweep when an invader touches the edge it is moving toward; every
        /// invader moved during that sweep also moves down 8 px.
        /// </summary>
        private bool _dropDown;
        /// <summary>
        /// Row mode only: tells the next Update to clear the Immunity flags left by the previous
        /// row step.
        /// </summary>
        private bool _unMovePreviousRow;
        /// <summary>
        /// Row mode: the row to move next, counted from MaxRowIndex down to 0 and then wrapping.
        /// </summary>
        private int _currentRow;

        private float _firingPercentage = InitialFiringPercentage;

        /// <summary>
        /// Living invaders in spawn order: the bottom row first, left to right, then each row
        /// above. Sprite-mode movement walks this order through CurrentSpriteIndex.
        /// </summary>
        private List<Sprite> _activeSprites = new List<Sprite>();

        /// <summary>
        /// Represents all the active rows of enemies on screen, the index corresponds with Enemy.
        /// </summary>
        private Dictionary<int, List<Sprite>> _activeRows = new Dictionary<int, List<Sprite>>();

        /// <summary>
        /// Invaders allowed to shoot: the lowest living one in each column, each carrying
        /// SpriteState.FireAuthorized.
        /// </summary>
        private List<Sprite> _bottomRowSprites = new List<Sprite>();

        /// <summary>
        /// Shared by the firing rolls, the bullet kind and the bullet speed choices.
        /// </summary>
        public Random Randomizer = new Random();

        /// <summary>
        /// Top pixel row of the formation: 64 plus 8 px per offset step. For example, level 2 gives
        /// 64 + 3 * 8 = 88.
        /// </summary>
        private int StartY
        {
            get
            {
                return 64 + (GetLevelOffset(_currentLevel) * LevelOffsetMultiplier);
            }
        }

        /// <summary>
        /// The X index, and Y index for enemies. Y begins at 4
        /// </summary>
        Point _currentGridPosition = Point.Zero;

        #endregion Members

        /// <summary>
        /// Level 1 uses no offset; later levels cycle through LevelOffsets starting at its second
        /// entry. Level 2 maps to index 1 (3), level 10 to index 0 (2) and level 11 to index 1
        /// again. Levels are expected to start at 1.
        /// </summary>
        public int GetLevelOffset(int currentLevel)
        {
            if (currentLevel == 1)
                return 0;

            var offset = (currentLevel - 1) % LevelOffsets.Length;

            return LevelOffsets[offset];
        }

        #region Constructors

        /// <summary>
        /// Creates the five row lists once; Clear only empties them, so _activeRows always has keys
        /// 0 to MaxRowIndex.
        /// </summary>
        public EnemyManager(Game game, SpriteManager spriteManager) : base(game)
        {
            _spriteManager = spriteManager;

            this.FiringEnabled = false;

            for (int i = 0; i <= MaxRowIndex; ++i)
            {
                _activeRows.Add(i, new List<Sprite>());
            }
        }

        #endregion Constructors

        /// <summary>
        /// Starting _aliveTimer at the full delay makes Alive report false at once while no
        /// invaders exist, with no after-kill grace period.
        /// </summary>
        public void NewGame()
        {
            _firingPercentage = InitialFiringPercentage;
            _aliveTimer = Timers.EnemyAliveDelay;
        }

        public int AimingPoint;
        /// <summary>
        /// Records the player's center X for aimed shots and sets the shot-check interval from the
        /// score: 0.08 s below 200, 0.06 s below 1000, 0.04 s below 2000, 0.03 s below 3000,
        /// otherwise MIN_SHOT_DELAY.
        /// </summary>
        public void UpdatePlayerData(PlayerManager currentPlayer)
        {
            AimingPoint = currentPlayer.Sprite.Bounds.Center.X;


            // Once the minimum is in place at 3000 points or more, the table below would not
            // change it, so it is skipped. The exact float comparison holds because the same
            // constant was stored.
            if (_shotDelay == MIN_SHOT_DELAY && currentPlayer.Score >= 3000) return;


            if (currentPlayer.Score < 200)
                _shotDelay = 0.08f;
            else if (currentPlayer.Score < 1000)
                _shotDelay = 0.06f;
            else if (currentPlayer.Score < 2000)
                _shotDelay = 0.04f;
            else if (currentPlayer.Score < 3000)
                _shotDelay = 0.03f;
            else
                _shotDelay = MIN_SHOT_DELAY;
        }

        public void IncreaseFiring()
        {
            _firingPercentage = MathHelper.Min(_firingPercentage + FiringPercentageIncrease, MaxFiringPercentage);
        }

        /// <summary>
        /// Remove the enemy from the panel, each enemy instance can only be killed one time.
        /// </summary>
        public void Kill(Sprite enemy)
        {
            // Resetting the timer restarts the grace period before Alive can turn false.
            _aliveTimer = 0f;
            // A negative count makes the next movement step wait 0.12 s longer than _updateDelay.
            if (GameOptions.Instance.InvadersGetSpooked)
                _updateCount = -.12f;

            //Remove the enemy from the row where it's contained
            for (int i = 0; i <= MaxRowIndex; ++i)
            {
                if (_activeRows[i].Contains(enemy))
                {
                    _activeRows[i].Remove(enemy);
                    // A row empties only once, so _activeRowCount drops by one only on the kill
                    // that removes that row's last invader.
                    if (_activeRows[i].Count == 0)
                        _activeRowCount--;
                }
            }

            // This runs before the removal. When the killed sprite sits before the cursor, the
            // list shifts down by one, so lowering the index keeps the same sprite next. For
            // example, a cursor at 5 and a kill at 2 give 4, where the former sprite 5 now sits.
            if (UseSpriteUpdate)
            {
                //Modify current sprite index if the current sprite is above us in the list
                if (_activeSprites.IndexOf(enemy) < CurrentSpriteIndex)
                    CurrentSpriteIndex--;
            }

            _activeSprites.Remove(enemy);
            _bottomRowSprites.Remove(enemy);

            // Re-elects the shooter for the killed invader's column. Every living invader within 8
            // px of its X (half Spawn's 16 px column spacing) loses FireAuthorized, and the one
            // with the largest Y, lowest on screen, gets it back. If the killed one was not the
            // shooter, the same shooter is chosen again; if the column is now empty, none is.
            Sprite newFireAuth = null;
            //Add to fire-able row if it is the bottom-most sprite in the column
            for (int i = 0; i < _activeSprites.Count; i++)
            {
                var active = _activeSprites[i];

                if(active.Alive && 
                    active.Position.X >= enemy.Position.X - 8 &&
                    active.Position.X <= enemy.Position.X + 8)
                {
                    active.State &= ~SpriteState.FireAuthorized;
                    if (newFireAuth == null)
                        newFireAuth = active;
                    else
                    {
                        if (active.Position.Y > newFireAuth.Position.Y)
                            newFireAuth = active;
                    }
                }
            }

            if (newFireAuth != null)
            {
                newFireAuth.State |= SpriteState.FireAuthorized;
                if (!_bottomRowSprites.Contains(newFireAuth))
                    _bottomRowSprites.Add(newFireAuth);
            }

            // A smaller count speeds up the march sound and, in row mode, the step delay.
            SetSpeed();
        }

        #region Behavior

        /// <summary>
        /// Restores the enemy manager to a cleared slate. This removes all enemies from the screen and resets all lists to factory defaults.
        /// </summary>
        public void Clear()
        {
            // Empties only this manager's lists; the sprites stay in the sprite manager, which
            // Deserialize relies on to rebuild from them. _activeRowCount is set to 5, the number
            // of row lists.
            _currentDirection = 1;
            _activeSprites.Clear();

            for (int i = 0; i <= MaxRowIndex; ++i)
            {
                _activeRows[i].Clear();
            }
            _activeRowCount = _activeRows.Count;
            _bottomRowSprites.Clear();

            this.FiringEnabled = false;
            _spawning = false;
        }

        /// <summary>
        /// Starts filling the grid from the bottom row's leftmost cell; Update then calls Spawn
        /// once per _spawnDelay until every row is placed. Firing stays off until FiringEnabled is
        /// set.
        /// </summary>
        public void BeginSpawn(int currentLevel)
        {
            Clear();
            this.Enabled = true;
            this.FiringEnabled = false;
            this.Landed = false;

            _spawning = true;
            _currentLevel = currentLevel;
            _currentGridPosition.Y = MaxRowIndex;
            _currentGridPosition.X = 0;
            _currentRow = MaxRowIndex;
            CurrentSpriteIndex = 0;
        }

        /// <summary>
        /// Recomputes step and sound timing from the invader count. Row mode spreads a sweep over
        /// the rows: 55 invaders in 5 rows give 55 * 0.01666 / 5 = 0.183 s per row. Sprite mode
        /// moves one invader every 0.01666 s, so a sweep shortens as the count falls. The march
        /// interval is (count + 1) * 0.024 s with a 0.15 s floor: 55 invaders give 1.344 s and 5
        /// give 0.15 s.
        /// </summary>
        private void SetSpeed()
        {
            float baseline = 0.01666f;

            if (!UseSpriteUpdate)
            {
                //Speed of all rows should be the same
                _updateDelay = _activeSprites.Count * baseline;
                _updateDelay /= _activeRowCount;
            }
            else
            {
                //We're going at full speed for each row. We'll violently move each row
                _updateDelay = baseline;
            }


            _dumUpdateDelay = (_activeSprites.Count + 1) * 0.024f;
            _dumUpdateDelay = Math.Max(_dumUpdateDelay, 0.15f);


            // The last invader steps 3 px to the right (1.5 * 2) or 2 px to the left, and the
            // march sound plays every 0.1 s.
            if (_activeSprites.Count == 1)
            {
                if (_currentDirection > 0)
                    _currentDirection = 1.5f;
                else
                    _currentDirection = -1;

                _dumUpdateDelay = 0.1f;
            }
        }

        /// <summary>
        /// Places one invader in the grid cell held by _currentGridPosition, then advances the
        /// cell; 11 columns by 5 rows takes 55 calls per wave.
        /// </summary>
        private void Spawn()
        {
            Sprite sprite = new Sprite(SpriteSheet.Texture, SpriteSheet.EnemyInitialBounds[_currentGridPosition.Y], 2, TimeSpan.FromSeconds(-1));

            // Row 0 (top) is Hollow, rows 1 and 2 are Tumbling and rows 3 and 4 are Wriggly; the
            // source rectangle also comes from the row.
            if (_currentGridPosition.Y == 0)
            {
                sprite.SpriteType = SpriteList.Hollow_Enemy;
            }
            else if (_currentGridPosition.Y < 3)
            {
                sprite.SpriteType = SpriteList.Tumbling_Enemy;
            }
            else
            {
                sprite.SpriteType = SpriteList.Wriggly_Enemy;
            }

            // Centers each sprite on x = 30 + 16 * column, so a 12 px wide sprite in column 0 sits
            // at 24. Rows are 16 px apart below StartY, so on level 1 the bottom row is at 64 + 64
            // = 128.
            sprite.Position = new Vector2(
                24 + 16 * _currentGridPosition.X + 6 - sprite.Bounds.Width / 2,
                StartY + 16 * _currentGridPosition.Y);

            // Spawning starts at the bottom row, so each of the first 11 invaders is its column's
            // shooter.
            if (_currentGridPosition.Y == MaxRowIndex)
            {
                sprite.State |= SpriteState.FireAuthorized;
                _bottomRowSprites.Add(sprite);
            }

            _activeRows[_currentGridPosition.Y].Add(sprite);
            _activeSprites.Add(sprite);
            _spriteManager.Sprites.Add(sprite);

            _currentGridPosition.X++;

            if (_currentGridPosition.X == 11)
            {
                _currentGridPosition.X = 0;
                // Rows fill upward. After row 0 the wave is complete, timing is set for the full
                // count and spawning stops.
                if (--_currentGridPosition.Y == -1)
                {
                    _currentGridPosition.Y = MaxRowIndex;
                    SetSpeed();
                    _spawning = false;
                }
            }
        }

        /// <summary>
        /// Builds an enemy bullet of the given kind falling at ShotVelocity. With eight or fewer
        /// invaders left, Next(2) picks 0 or 1, so the speed is either 60 or 60 * 1.58 = 94.8.
        /// </summary>
        private Sprite CreateBullet(BulletTypes bulletType)
        {
            Sprite sprite = null;

            switch (bulletType)
            {
                case BulletTypes.Cross:
                    sprite = new Sprite(SpriteSheet.Texture, SpriteSheet.EnemyBulletCrossBounds, 2, TimeSpan.FromSeconds(0.3))
                             {
                                 SpriteType = SpriteList.EnemyBullet_Cross,
                             };
                    break;
                case BulletTypes.Straight:
                    sprite = new Sprite(SpriteSheet.Texture, SpriteSheet.EnemyBulletStraightBounds, 2, TimeSpan.FromSeconds(0.1))
                             {
                                 SpriteType = SpriteList.EnemyBullet_Straight,
                             };
                    break;
                case BulletTypes.Wriggly:
                    sprite = new Sprite(SpriteSheet.Texture, SpriteSheet.EnemyBulletWriggleBounds, 2, TimeSpan.FromSeconds(0.05))
                             {
                                 SpriteType = SpriteList.EnemyBullet_Wriggly,
                             };
                    break;
            }

            sprite.Velocity = new Vector2(0, ShotVelocity);

            if (!HasAbundantEnemies)
            {
                //Whenever there is a small amount of enemies remaining, we always try and use some stealth tactics to make it harder on the player
                sprite.Velocity.Y *= 1 + (0.58f * Randomizer.Next(2));
            }
            return sprite;
        }

        /// <summary>
        /// Fires from one of the shooters in _bottomRowSprites and does nothing when there are
        /// none.
        /// </summary>
        private void FireBullet()
        {
            if (_bottomRowSprites.Count > 0)
            {
                // Next(shotType) draws a kind from 0 up to BulletTypes.Count - 1; with fewer than
                // two invaders left, the highest-numbered kind is left out.
                int shotType = (int)BulletTypes.Count; //Only three kind of bullets left
                if (Count < 2)
                    shotType--; //we got to have at least some excitement in the end

                var bulletType = (BulletTypes)Randomizer.Next(shotType);
                Sprite enemy = null;
                
                // Straight shots come from the shooter horizontally closest to AimingPoint, the
                // player's center; other kinds come from a random shooter.
                if (bulletType == BulletTypes.Straight)
                {
                    enemy = _bottomRowSprites.OrderBy(s => Math.Abs(this.AimingPoint - s.Bounds.Center.X)).First();
                }
                else
                {
                    int shotIndex = Randomizer.Next(_bottomRowSprites.Count);
                    enemy = _bottomRowSprites[shotIndex];
                }

                // Once the shooter's bottom is 16 px or less above the first shield's Y, Cross
                // shots are swapped for Wriggly.
                if (enemy.Bounds.Bottom >= GameRegions.ShieldPosition1.Y - 16 && bulletType == BulletTypes.Cross)
                    bulletType = BulletTypes.Wriggly;

                var bullet = CreateBullet(bulletType);
                // The bullet is centered under the shooter and starts at its bottom edge.
                bullet.Position = new Vector2(
                    enemy.Center.X - bullet.Bounds.Width / 2,
                    enemy.Bounds.Bottom);
                
                // Pushing is set only when the shooter's bottom exactly meets the top of the
                // player area.
                if (enemy.Bounds.Bottom == GameRegions.PlayerBounds.Top) bullet.State |= SpriteState.Pushing;
                _spriteManager.Sprites.Add(bullet);
                
            }
        }

        /// <summary>
        /// Checks only the edge ahead: when moving right, any invader whose right side reaches
        /// EnemyBounds.Right; when moving left, any invader at or past EnemyBounds.Left.
        /// </summary>
        private bool ShouldDropDown()
        {
            if (_currentDirection > 0)
            {
                for (int i = 0; i < _activeSprites.Count; i++)
                {
                    if ((_activeSprites[i].Position.X + _activeSprites[i].Width) >= GameRegions.EnemyBounds.Right)
                        return true;
                }
            }
            else
            {
                for (int i = 0; i < _activeSprites.Count; i++)
                {
                    if (_activeSprites[i].Position.X <= GameRegions.EnemyBounds.Left)
                        return true;
                }
            }
            return false;
        }

        #endregion Behavior

        #region Overrides

        public override void Update(GameTime gameTime)
        {
            // Every timer here runs on elapsed seconds. Spawning runs alone until the wave is
            // placed; after that, each tick may clear row-mode Immunity, roll a shot, play the
            // next march sound and take one movement step, each on its own accumulator.
            float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;
            _updateCount += elapsed;
            _dumUpdateCount += elapsed;
            _aliveTimer += elapsed;

            if (_spawning)
            {
                _spawnCounter += elapsed;
                if (_spawnCounter > _spawnDelay)
                {
                    _spawnCounter = 0;
                    Spawn();
                }
            }
            else
            {
                if (_activeSprites.Count > 0)
                {
                    //Move change in to effect. It was queued on the previous update
                    if (_unMovePreviousRow)
                    {
                        // Clears Immunity from the invaders left flagged by the previous row step.
                        _unMovePreviousRow = false;
                        //We don't want to attack our own sprites
                        var prev = (_currentRow + 1) % 4;
                        for (int i = 0; i < _activeRows[prev].Count; i++)
                            _activeRows[prev][i].State &= ~SpriteState.Immunity;
                    }

                    //Let the enemies fire at the player and player shields
                    if (FiringEnabled)
                    {
                        // A check happens every _shotDelay seconds, but a bullet only comes when
                        // the roll passes. For example, at 1500 points with the initial rate there
                        // is a 1 in 111 chance every 0.04 s.
                        _shotWait += elapsed;
                        if (_shotWait > _shotDelay)
                        {
                            _shotWait = 0f;
                            if (Randomizer.Next(RandomShotChance) < _firingPercentage)
                                FireBullet();
                        }
                    }

                    //The dum dums
                    if (_dumUpdateCount > _dumUpdateDelay)
                    {
                        _dumUpdateCount = 0f;
                        SoundManager.PlayNextDum();
                    }

                    //Time to update the sprite
                    if (_updateCount > _updateDelay)
                    {
                        _updateCount = 0f;
                        if (!UseSpriteUpdate)
                        {
                            UpdateCurrentRow();
                            _unMovePreviousRow = true;
                        }
                        else
                        {
                            UpdateCurrentSprite();
                        }
                    }
                }
            }


            base.Update(gameTime);
        }

        /// <summary>
        /// Moves one invader per call, walking _activeSprites from the cursor and wrapping. The
        /// edge test runs only when the cursor is at 0, so a drop and a direction change apply to a
        /// whole sweep: every invader moved in that sweep goes 2 px sideways and 8 px down. Update
        /// calls this only while invaders remain.
        /// </summary>
        private void UpdateCurrentSprite()
        {
            if (CurrentSpriteIndex == 0)
            {
                _dropDown = ShouldDropDown();
                if (_dropDown)
                {
                    _currentDirection *= -1;
                    SetSpeed();
                }
            }

            // Index of the invader moved last, wrapping from 0 to the end; for example, cursor 0
            // with 20 invaders gives 19. Its Immunity is cleared so that only the invader being
            // moved holds the flag.
            var previousIndex = ((CurrentSpriteIndex + _activeSprites.Count - 1) % _activeSprites.Count);

            //Unmove the last
            _activeSprites[previousIndex].State &= ~SpriteState.Immunity;

            var currentSprite = _activeSprites[CurrentSpriteIndex];


            currentSprite.State |= SpriteState.Immunity;
            currentSprite.Position.X += _currentDirection * 2;
            currentSprite.CurrentFrameIndex++;


            if (_dropDown)
            {
                currentSprite.Position.Y += 8f;
                // Landing is detected only by exact equality of the two bottom edges.
                if (currentSprite.Bounds.Bottom == GameRegions.EnemyBounds.Bottom)
                {
                    this.Landed = true;
                }
            }

            // The setter wraps this back to 0 after the last invader, which starts the next sweep.
            CurrentSpriteIndex++;

        }

        /// <summary>
        /// Row-mode step: moves every living invader in _currentRow, then moves on to the row
        /// above. Rows with nothing alive are passed over in the same call until one moves. The
        /// edge test runs when the bottom row comes up, and if a drop is under way when the sweep
        /// wraps after row 0, SetSpeed runs.
        /// </summary>
        private void UpdateCurrentRow()
        {
            bool movedRow = false;


            do
            {
                if (_currentRow == MaxRowIndex)
                {
                    _dropDown = ShouldDropDown();
                    if (_dropDown)
                    {
                        _currentDirection *= -1;
                    }
                }

                for (int i = 0; i < _activeRows[_currentRow].Count; i++)
                {
                    var sprite = _activeRows[_currentRow][i];

                    if (sprite.Alive)
                    {
                        sprite.State |= SpriteState.Immunity;
                        sprite.Position.X += _currentDirection * 2;
                        sprite.CurrentFrameIndex++;

                        if (_dropDown)
                        {
                            sprite.Position.Y += 8f;
                            if (sprite.Bounds.Bottom == GameRegions.EnemyBounds.Bottom)
                            {
                                this.Landed = true;
                            }
                        }

                        movedRow = true;

                    }
                }

                _currentRow--;

                if (_currentRow == -1)
                {
                    _currentRow = MaxRowIndex;
                    if (_dropDown) SetSpeed();
                }
            }
            while (!movedRow);
        }

        #endregion Overrides

        public bool SpawnComplete
        {
            get { return !_spawning; }
        }

        /// <summary>
        /// False only once no invaders remain and EnemyAliveDelay has passed since the last kill or
        /// since NewGame.
        /// </summary>
        public bool Alive
        {
            get
            {
                if (_activeSprites.Count == 0 && _aliveTimer >= Timers.EnemyAliveDelay)
                {
                    return false;
                }
                return true;
            }
        }

        public int Count
        {
            get { return _activeSprites.Count; }
        }

        public bool FiringEnabled { get; set; }

        /// <summary>
        /// True once IncreaseFiring has reached the 10.0 cap.
        /// </summary>
        public bool IsMaximumFiring
        {
            get { return _firingPercentage >= MaxFiringPercentage; }
        }

        public bool Landed { get; private set; }

        /// <summary>
        /// Snapshots scalar state only; the sprites stay in the sprite manager, and Deserialize
        /// rebuilds the lists from there.
        /// </summary>
        public EnemyManager_Serializable Serialize()
        {
            return new EnemyManager_Serializable()
            {
                CurrentSpriteIndex = CurrentSpriteIndex,
                _currentDirection = _currentDirection,
                _currentLevel = _currentLevel,
                _dumUpdateDelay = _dumUpdateDelay,
                _spawning = _spawning,
                _updateDelay = _updateDelay,
                Enabled = this.Enabled,
                FiringEnabled = this.FiringEnabled,                  
                Landed = this.Landed,

                _currentRow = _currentRow,
                _dropDown = _dropDown,
                _firingPercentage = _firingPercentage,
                _unMovePreviousRow = _unMovePreviousRow,
                _aliveTimer = _aliveTimer,
            };

        }

        /// <summary>
        /// Must run after the sprite manager holds the restored sprites. Scalars are restored
        /// first, then invaders are found by a SpriteType strictly between PlayerDead and
        /// SpriteLimit.
        /// </summary>
        public void Deserialize(EnemyManager_Serializable serialized)
        {
            Clear();

            _currentDirection = serialized._currentDirection;
            _currentLevel = serialized._currentLevel;
            _dumUpdateDelay = serialized._dumUpdateDelay;
            _spawning = serialized._spawning;
            _updateDelay = serialized._updateDelay;
            this.Enabled = serialized.Enabled;
            this.FiringEnabled = serialized.FiringEnabled;          
            this.Landed = serialized.Landed;

            _currentRow = serialized._currentRow;
            _dropDown = serialized._dropDown;
            _firingPercentage = serialized._firingPercentage;
            _unMovePreviousRow = serialized._unMovePreviousRow;
            _aliveTimer = serialized._aliveTimer;

            Sprite[] sprites;
            // Sprite mode sorts the bottom row first, left to right, matching Spawn's order, so
            // the saved CurrentSpriteIndex points at the same invader.
            if (UseSpriteUpdate)
                sprites = _spriteManager.Sprites
               .Where(sprite => sprite.SpriteType > SpriteList.PlayerDead && sprite.SpriteType < SpriteList.SpriteLimit)
               .OrderByDescending(sprite => sprite.Position.Y)
               .ThenBy(sprite => sprite.Position.X)
               .ToArray();
            else
                sprites = _spriteManager.Sprites
               .Where(sprite => sprite.SpriteType > SpriteList.PlayerDead && sprite.SpriteType < SpriteList.SpriteLimit)
               .OrderBy(sprite => sprite.Position.Y)
               .ToArray();

            // A wave saved mid-spawn is removed and started again at the saved level.
            if (_spawning)
            {
                foreach (var sprite in sprites) _spriteManager.Sprites.Remove(sprite);
                this.BeginSpawn(_currentLevel);
                return;
            }

            // Dead sprites are skipped. A new row index starts each time an invader's Y exceeds
            // the largest Y seen so far, capped at MaxRowIndex; with the ascending sort, Y values
            // 88, 104 and 120 go to rows 0, 1 and 2.
            int y = 0;
            int rowIndex = -1;
            foreach (var enemy in sprites)
            {
                if (enemy.Alive)
                {
                    _activeSprites.Add(enemy);

                    if (enemy.Position.Y > y)
                    {
                        y = (int)enemy.Position.Y;
                        rowIndex = Math.Min(rowIndex + 1, MaxRowIndex);
                    }

                    _activeRows[rowIndex].Add(enemy);

                    if (enemy.HasStateFlag(SpriteState.FireAuthorized))
                        _bottomRowSprites.Add(enemy);
                }
            }


            // Restored only after the list is filled, because the setter wraps by the current
            // count and would store 0 on an empty list.
            if (_activeSprites.Count > 0)
                CurrentSpriteIndex = serialized.CurrentSpriteIndex;
        }

    }
}

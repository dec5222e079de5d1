/*
 * Loads the game's sound effects once and plays them on request through static methods. It keeps
 * small pools of instances so that repeated sounds can overlap, and the invader march cycles
 * through four tones. Initialize must run before any play call; if any load throws, the manager
 * marks itself crashed and every method does nothing. Gameplay sounds also require Enabled, which
 * starts false, while the begin-play, expired and coin sounds and StopUfoSound ignore Enabled and
 * check only the crash flag.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;

namespace SpaceInvader7
{
    public static class SoundManager
    {
        private static int _currentShot;
        private static int _currentEnemyKilled;
        /// <summary>
        /// The four march tones, which PlayNextDum plays in order.
        /// </summary>
        private static List<SoundEffectInstance> _dumDums = new List<SoundEffectInstance>();
        private static int _currentDum = 0;
        /// <summary>
        /// Set only by a failed Initialize and never cleared; once set, it also keeps Enabled
        /// false.
        /// </summary>
        private static bool _crashed = false;
        private static SoundEffectInstance _beginPlay;
        private static SoundEffectInstance[] _playerShot;
        private static SoundEffectInstance[] _enemyKilled;
        private static SoundEffectInstance _playerKilled;
        private static SoundEffectInstance _ufoHitSound;
        private static SoundEffectInstance _ufoSound;
        private static SoundEffectInstance _extraLife;
        private static SoundEffectInstance _expired;
        private static SoundEffectInstance _coinInserted;

        private static bool _enabled = false;
        public static bool Enabled
        {
            get => _enabled;
            set
            {
                // Ignored after a crash, so sounds that were never loaded cannot be switched on.
                if (!_crashed)
                {
                    _enabled = value;
                }
            }
        }



        public static void Initialize(ContentManager content)
        {
            try
            {
                // Reading GameOptions.Instance here loads the saved settings if they are not
                // loaded yet, then copies their volume into the global SoundEffect volume.
                SoundEffect.MasterVolume = GameOptions.Instance.MasterVolume;

                _beginPlay = content.Load<SoundEffect>("Sounds/beginplay").CreateInstance();
                _playerKilled = content.Load<SoundEffect>("Sounds/explosion").CreateInstance();
                _ufoSound = content.Load<SoundEffect>("Sounds/ufo_highpitch").CreateInstance();
                // Looped, so the UFO sound keeps playing until StopUfoSound is called.
                _ufoSound.IsLooped = true;
                _ufoHitSound = content.Load<SoundEffect>("Sounds/ufo_lowpitch").CreateInstance();
                _extraLife = content.Load<SoundEffect>("Sounds/Extra").CreateInstance();
                _expired = content.Load<SoundEffect>("Sounds/Expired").CreateInstance();
                _coinInserted = content.Load<SoundEffect>("Sounds/coin").CreateInstance();

                // Loads fastinvader1 through fastinvader4; i starts at 1 to match those names.
                for (int i = 1; i < 5; i++)
                {
                    var sound = content.Load<SoundEffect>("Sounds/fastinvader" + i);
                    _dumDums.Add(sound.CreateInstance());
                }

                // Five instances of the same shot sound, so up to five shots can sound at once
                // instead of sharing one instance.
                _playerShot = new SoundEffectInstance[5];

                for (int i = 0; i < _playerShot.Length; i++)
                {
                    _playerShot[i] = content.Load<SoundEffect>("Sounds/shoot").CreateInstance();
                }

                _enemyKilled = new SoundEffectInstance[3];

                // Three instances, so several invader deaths can overlap.
                for (int i = 0; i < _enemyKilled.Length; i++)
                    _enemyKilled[i] = content.Load<SoundEffect>("Sounds/invaderkilled").CreateInstance();
            }
            catch (Exception)
            {
                // Sounds loaded before the failure stay assigned but are never played, because
                // every method checks the crash flag directly or through Enabled.
                _crashed = true;
                _enabled = false;
            }
        }

        /// <summary>
        /// Plays whenever loading succeeded, even while Enabled is false.
        /// </summary>
        public static void PlayBeginPlaySound()
        {
            if (_crashed)
            {
                return;
            }

            _beginPlay.Play();
        }

        public static void PlayExpiredSound()
        {
            if (_crashed)
            {
                return;
            }

            _expired.Play();
        }

        public static void PlayCoinInsertedSound()
        {
            if (_crashed)
            {
                return;
            }

            _coinInserted.Play();
        }

        public static void PlayExtraLifeSound()
        {
            if (!Enabled)
            {
                return;
            }

            _extraLife.Play();
        }

        public static void PlayUfoSound()
        {
            if (!Enabled)
            {
                return;
            }

            _ufoSound.Play();
        }

        public static void StopUfoSound()
        {
            if (_crashed)
            {
                return;
            }

            // Not gated by Enabled, so the looping UFO sound can still be stopped after sound has
            // been disabled.
            _ufoSound.Stop();
        }

        public static void PlayUfoHitSound()
        {
            if (!Enabled)
            {
                return;
            }

            _ufoHitSound.Play();
        }

        public static void PlayNextDum()
        {
            if (!Enabled)
            {
                return;
            }

            _dumDums[_currentDum].Play();
            // Wraps around, so index 3 is followed by 0.
            _currentDum = (_currentDum + 1) % _dumDums.Count;
        }

        public static void PlayPlayerKilled()
        {
            if (!Enabled)
            {
                return;
            }

            _playerKilled.Play();
        }

        public static void PlayPlayerShot()
        {
            if (!Enabled)
            {
                return;
            }

            _playerShot[_currentShot].Play();
            // Round-robin over the five instances: 0, 1, 2, 3, 4, then 0 again.
            _currentShot = (_currentShot + 1) % _playerShot.Length;
        }

        public static void PlayInvaderKilled()
        {
            if (!Enabled)
            {
                return;
            }

            _enemyKilled[_currentEnemyKilled].Play();
            // Same round-robin, over three instances.
            _currentEnemyKilled = (_currentEnemyKilled + 1) % _enemyKilled.Length;
        }
    }
}

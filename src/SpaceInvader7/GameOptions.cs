/*
 * Holds the player's persistent settings as one lazily created instance that is read from and
 * written to isolated storage as XML. The first read of Instance runs Load, which deserializes the
 * stored file or falls back to a fresh object with its field defaults. Save writes that same
 * instance back and then raises Saved. Setting MasterVolume or JoystickIsDigital, including during
 * deserialization, pushes the value straight into the global audio volume and joystick settings. A
 * bool array indexed by position records which release's change notes have been shown, and its
 * last entry stands for the current release.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Xml.Serialization;
using RenbeTec;
using RenbeTec.Rendering;

namespace SpaceInvader7
{
    public class GameOptions
    {
        private const string FILE_NAME = "GameOptions";
        /// <summary>
        /// Public fields are serialized too, but Load forces this to false, so it reads true only
        /// when no settings file was loaded.
        /// </summary>
        public bool IsAppFirstLoad = true;
        /// <summary>
        /// Load clears this when the stored ShowChangesDialog array is at least as long as the
        /// default; otherwise it keeps its loaded or initial value.
        /// </summary>
        public bool IsAppUpdated = true;

        /// <summary>
        /// Backing field for Instance; it stays null until Instance is first read.
        /// </summary>
        private static GameOptions _instance;
        /// <summary>
        /// This initial volume reaches SoundEffect.MasterVolume only through the property setter or
        /// when SoundManager.Initialize copies it.
        /// </summary>
        private float _masterVolume = 0.1f;
        private bool _joystickIsDigital = true;

        public EffectSettings EffectSettings { get; set; } = new EffectSettings();
        public Unlocks Unlocks { get; set; } = new Unlocks();
        public int TargetRefreshRate { get; set; } = 60;
        public int TargetRefreshRateDefault { get; set; } = 60;
        public AspectRatio AspectRatio { get; set; } = AspectRatio.Fit;
        public bool ShowBackground { get; set; } = true;
        public bool ShowCabinet { get; set; } = true;
        public bool HasColor { get; set; } = true;
        public TVMode TVMode { get; set; }
        public int HiScore;

        /// <summary>
        /// One flag per release, written as a single XML attribute. Position matters: the last
        /// entry is read as the current release, and InjectDefaultShowChangesDialog compares the
        /// stored length with this 8-entry default.
        /// </summary>
        [XmlAttribute]
        public bool[] ShowChangesDialog =
        {
            false, false, false, false, false, false, false, true
        };

        /// <summary>
        /// Excluded from the XML, so it always comes from code and never from the saved file.
        /// </summary>
        [XmlIgnore]
        public string ShowChangesText =
            "- Trial Mode Improved.                    \n" +
            "- Game Enhancements\n" +
            "- Trial mode time extended.";

        public event EventHandler Saved;

        /// <summary>
        /// Changes only the in-memory settings; call Save to persist them.
        /// </summary>
        public void SetupDotMatrixMode()
        {
            EffectSettings.IsEffectsEnabled = true;
            EffectSettings.TVBurnColor = new Microsoft.Xna.Framework.Color(25, 25, 25, 255);
            EffectSettings.EffectType = EffectType.DotMatrix;
            ShowBackground = false;
        }

        protected virtual void OnSaved()
        {
            Saved?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Always records the platform default, but overwrites TargetRefreshRate only on the first
        /// call ever, because the flag is persisted. Example: a first call with 60 sets both values
        /// to 60; if the user then picks 30 and a later run calls with 120, the default becomes 120
        /// and the chosen 30 stays.
        /// </summary>
        public void SetOneTimeTargetRefreshRate(int defaultFps)
        {
            TargetRefreshRateDefault = defaultFps;

            if (TargetRefreshRateOneTimeSet)
            {
                return;
            }

            TargetRefreshRate = defaultFps;
            TargetRefreshRateOneTimeSet = true;
        }

        /// <summary>
        /// Persisted so that the one-time override in SetOneTimeTargetRefreshRate survives
        /// restarts.
        /// </summary>
        public bool TargetRefreshRateOneTimeSet { get; set; }
        public bool InvadersGetSpooked { get; set; }

        public float MasterVolume
        {
            get => _masterVolume;
            set
            {
                // Also applied to the global sound volume, so a deserialized value takes effect as
                // soon as Load assigns it.
                _masterVolume = value;
                Microsoft.Xna.Framework.Audio.SoundEffect.MasterVolume = value;
            }
        }

        public bool JoystickIsDigital
        {
            get => _joystickIsDigital;
            set
            {
                // Mirrored into the joystick component on every set, deserialization included.
                _joystickIsDigital = value;
                Components.Joystick.IsDigital = value;
            }
        }

        /// <summary>
        /// Loads on first access, and later reads return the same object, so callers change it in
        /// place and then call Save.
        /// </summary>
        public static GameOptions Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = Load();
                }

                return _instance;
            }
        }

        /// <summary>
        /// Returns the stored settings, or a new default instance when the file is missing or
        /// unreadable, or when any step throws, because every exception is swallowed.
        /// </summary>
        protected static GameOptions Load()
        {
            GameOptions options = null;
            try
            {
                using (IsolatedStorageFile storage = GameStorage.GetStore())
                {
                    if (storage.FileExists(FILE_NAME))
                    {
                        using (IsolatedStorageFileStream isoStream =
                            storage.OpenFile(FILE_NAME, FileMode.Open, FileAccess.Read))
                        {
                            // XmlSerializer builds the object through the parameterless
                            // constructor, so field initializers run first and the stored values
                            // overwrite them; members absent from the file keep their defaults.
                            XmlSerializer serializer = new XmlSerializer(typeof(GameOptions));
                            options = serializer.Deserialize(isoStream) as GameOptions;
                            options.InjectDefaultShowChangesDialog();
                            options.IsAppFirstLoad = false;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return options ?? new GameOptions();
        }

        /// <summary>
        /// A stored array shorter than a fresh default came from an older release, so it is
        /// replaced wholesale and its last (current-release) entry becomes true. Example: a stored
        /// 7-entry array is swapped for the 8-entry default, while a stored 8-entry array is kept
        /// and IsAppUpdated is cleared.
        /// </summary>
        protected void InjectDefaultShowChangesDialog()
        {
            var defaultOptions = new GameOptions();
            if (ShowChangesDialog.Length < defaultOptions.ShowChangesDialog.Length)
            {
                ShowChangesDialog = defaultOptions.ShowChangesDialog;
            }
            else
            {
                IsAppUpdated = false;
            }
        }

        /// <summary>
        /// Writes the singleton, loading it first if needed, and replaces any previous file through
        /// FileMode.Create. Saved fires only after the stream closes without an exception; failures
        /// are swallowed and raise nothing.
        /// </summary>
        public static void Save()
        {
            GameOptions options = Instance;
            try
            {
                using (IsolatedStorageFile storage = GameStorage.GetStore())
                {
                    using (IsolatedStorageFileStream isoStream =
                        storage.OpenFile(FILE_NAME, FileMode.Create, FileAccess.Write))
                    {
                        XmlSerializer serializer = new XmlSerializer(typeof(GameOptions));
                        serializer.Serialize(isoStream, options);
                    }

                    Instance.OnSaved();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Reads the last entry, which stands for the current release; Load keeps the array at
        /// least as long as the default.
        /// </summary>
        public bool GetShowChangesDialogForCurrentVersion()
        {
            return ShowChangesDialog[ShowChangesDialog.Length - 1];
        }

        public void SetShowChangesDialogForCurrentVersion(bool value)
        {
            ShowChangesDialog[ShowChangesDialog.Length - 1] = value;
        }
    }
}

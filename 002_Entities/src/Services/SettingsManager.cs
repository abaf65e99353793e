/*
 * Loads user settings from a JSON file in the persistent data folder, or uses defaults when the
 * file is absent, and exposes them through a lazily created shared instance. Setters change only
 * the in-memory values; nothing reaches disk until Save rewrites the whole file. Volume and scroll
 * settings are kept in 0 to 1, then turned into engine-scale values by multiplying by a fixed
 * reference and by 2.
 */
using System;
using System.IO;
using UnityEngine;

namespace Services
{
    /// <summary>
    /// JsonUtility serializes these public fields; their initializers are the values used when no
    /// file exists.
    /// </summary>
    [Serializable]
    public class Settings
    {
        public GameDifficulty GameDifficulty = GameDifficulty.Normal;
        public bool ShowHealthbars = true;
        public bool MusicEnabled = true;
        public float ScrollSpeed = 0.5f;
        public int ViewSize = 30;
        public float GameSpeed = 1;
        public float MusicVolume = 0.5f;
        public float SfxVolume = 0.5f;
        public float VoiceVolume = 0.5f;
    }

    public class SettingsManager
    {
        /// <summary>
        /// Each reference is the output at the default setting of 0.5, because every Customized
        /// value is reference × setting × 2.
        /// </summary>
        private const float ReferenceMusicVolume = 0.2f;
        private const float ReferenceAttackVolume = 0.18f;
        private const float ReferenceImpactVolume = 0.26f;
        private const float ReferenceVoiceVolume = 1f;
        private const float ReferenceScrollSpeed = 25f;

        private static volatile SettingsManager _defaultSettingsManager;
        private static readonly object GlobalLock = new object();

        private readonly Settings _settings;

        private readonly string _settingsPath = Application.persistentDataPath + Path.DirectorySeparatorChar + "GameSettings.json";

        private SettingsManager()
        {
            bool isExisting = File.Exists(_settingsPath);
            // Loaded values bypass the clamping setters, so a hand-edited file can hold volumes
            // outside 0 to 1.
            _settings = isExisting ? JsonUtility.FromJson<Settings>(File.ReadAllText(_settingsPath)) : new Settings();
        }

        public GameDifficulty GameDifficulty
        {
            get => _settings.GameDifficulty;
            set => _settings.GameDifficulty = value;
        }

        public bool ShowHealthbars
        {
            get => _settings.ShowHealthbars;
            set => _settings.ShowHealthbars = value;
        }

        public float ScrollSpeed
        {
            get => _settings.ScrollSpeed;
            // Clamped: for example, 1.4 is stored as 1.
            set => _settings.ScrollSpeed = Mathf.Clamp(value, 0f, 1f);
        }

        public int ViewSize
        {
            get => _settings.ViewSize;
            // ViewSize and GameSpeed are stored without any range check.
            set => _settings.ViewSize = value;
        }

        public float GameSpeed
        {
            get => _settings.GameSpeed;
            set => _settings.GameSpeed = value;
        }

        /// <summary>
        /// Example: the default 0.5 gives 25 × 0.5 × 2 = 25, and the full setting of 1 gives 50.
        /// </summary>
        public float CustomizedScrollSpeed => ReferenceScrollSpeed * ScrollSpeed * 2f;

        public bool MusicEnabled
        {
            get => _settings.MusicEnabled;
            set => _settings.MusicEnabled = value;
        }

        public float MusicVolume
        {
            get => _settings.MusicVolume;
            set => _settings.MusicVolume = Mathf.Clamp(value, 0f, 1f);
        }

        /// <summary>
        /// Example: volume 1 gives 0.2 × 1 × 2 = 0.4, twice the reference.
        /// </summary>
        public float CustomizedMusicVolume => ReferenceMusicVolume * MusicVolume * 2f;

        public float SfxVolume
        {
            get => _settings.SfxVolume;
            set => _settings.SfxVolume = Mathf.Clamp(value, 0f, 1f);
        }

        public float CustomizedSfxAttackVolume => ReferenceAttackVolume * SfxVolume * 2f;

        public float CustomizedSfxImpactVolume => ReferenceImpactVolume * SfxVolume * 2f;

        public float VoiceVolume
        {
            get => _settings.VoiceVolume;
            set => _settings.VoiceVolume = Mathf.Clamp(value, 0f, 1f);
        }

        public float CustomizedVoiceVolume => ReferenceVoiceVolume * VoiceVolume * 2f;

        public static SettingsManager Default
        {
            get
            {
                if (_defaultSettingsManager != null)
                {
                    return _defaultSettingsManager;
                }
                lock (GlobalLock)
                {
                    if (_defaultSettingsManager == null)
                    {
                        _defaultSettingsManager = new SettingsManager();
                    }
                }
                return _defaultSettingsManager;
            }
        }

        public void Save()
        {
            string json = JsonUtility.ToJson(_settings, true);
            // Overwrites the whole file with indented JSON of every setting.
            File.WriteAllText(_settingsPath, json);
        }
    }
}

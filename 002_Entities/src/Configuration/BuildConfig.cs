/*
 * ScriptableObject holding build switches for the Steam manager, console, cinematic mode and
 * workshop, plus the Steam app identifier. Unity serializes the values from private fields. They
 * are read through getter-only properties and changed only through the Set methods, which write
 * the field directly without validation.
 */
using UnityEngine;

namespace Configuration
{
    [CreateAssetMenu(menuName = "Build Config")]
    public class BuildConfig : ScriptableObject
    {
        [SerializeField]
        private bool _steamManagerEnabled;

        [SerializeField]
        private bool _consoleEnabled;

        [SerializeField]
        private bool _cinematicModeEnabled;

        /// <summary>
        /// Unsigned, so a negative identifier cannot be stored.
        /// </summary>
        [SerializeField]
        private uint _steamAppIdentifier;

        [SerializeField]
        private bool _workshopEnabled;

        public bool SteamManagerEnabled => _steamManagerEnabled;

        public bool ConsoleEnabled => _consoleEnabled;

        public bool CinematicModeEnabled => _cinematicModeEnabled;

        public uint SteamAppIdentifier => _steamAppIdentifier;

        public bool WorkshopEnabled => _workshopEnabled;

        /// <summary>
        /// Each setter changes this asset instance in memory; every holder of the same asset sees
        /// the new value.
        /// </summary>
        public void SetSteamManagerEnabled(bool newEnabled)
        {
            _steamManagerEnabled = newEnabled;
        }

        public void SetConsoleEnabled(bool newEnabled)
        {
            _consoleEnabled = newEnabled;
        }

        public void SetCinematicModeEnabled(bool newEnabled)
        {
            _cinematicModeEnabled = newEnabled;
        }

        public void SetWorkshopEnabled(bool newEnabled)
        {
            _workshopEnabled = newEnabled;
        }

        public void SetSteamAppIdentifier(uint newIdentifier)
        {
            _steamAppIdentifier = newIdentifier;
        }
    }
}

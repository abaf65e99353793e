using UnityEngine;

namespace UI.GameMenu.Components
{
    /// <summary>
    /// Setup class for skirmish player.
    /// </summary>
    [System.Serializable]
    public struct SkirmishPlayer
    {
        /// <summary>
        /// Intelligence is an integer AI level; players on the same Team are allies.
        /// </summary>
        public int Intelligence;
        public string ColorName;
        public Assemblies.Common.Enums.Race Race;
        public int Team;
        /// <summary>
        /// When true, the start position cannot be changed.
        /// </summary>
        public bool PositionLocked;
    }
}

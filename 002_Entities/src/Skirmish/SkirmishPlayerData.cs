using Assemblies.Common;
using UnityEngine;

namespace Skirmish
{
    /// <summary>
    /// A component onto the players, which identifies them as part of a Skrimish Match
    /// </summary>
    public class SkirmishPlayerData : MonoBehaviour
    {
        /// <summary>
        /// The placement of the player on the map
        /// </summary>
        [SerializeField]
        public Assemblies.Common.SkirmishPlacement SkirmishPlacement;
    }
}

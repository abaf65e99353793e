/*
 * Holds a list of creep groups and picks one at random from those near a position that are no
 * stronger than a given limit. Default caches the first instance found in the scene.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Skirmish
{
    /// <summary>
    /// A Graph Holding all Neutral Spots for the Skirmish Mode
    /// </summary>
    public class SkirmishGraph : MonoBehaviour
    {
        private static SkirmishGraph _default;

        /// <summary>
        /// The neutral spots for the Skirmish Mode
        /// </summary>
        public List<CreepGroup> Groups = new List<CreepGroup>();

        public static SkirmishGraph Default
        {
            get
            {
                if (_default == null)
                {
                    _default = FindObjectOfType<SkirmishGraph>();
                }

                return _default;
            }
        }

        public CreepGroup GetSuitableCreepGroup(Vector3 position, CreepStrength maxStrength, float distance = 45.0f)
        {
            // Destroyed groups are dropped from Groups itself before filtering.
            Groups.RemoveAll((group) => group == null);
            // Distance is measured in 2D, so z is ignored, and must be strictly below the distance
            // given; groups whose Strength compares above maxStrength are left out, and null is
            // returned when none qualify.
            var suitableGroups = Groups.Where(group => Vector2.Distance(group.transform.position, position) < distance && !(group.Strength > maxStrength)).ToList();            
            return suitableGroups.Any() ? suitableGroups[Random.Range(0, suitableGroups.Count)] : null;
        }
    }
}

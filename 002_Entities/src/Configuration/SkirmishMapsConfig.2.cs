/*
 * Asset holding the skirmish map entries, created from the asset menu.
 */
using UnityEngine;

namespace Configuration
{
    [CreateAssetMenu(menuName = "SkirmishMapsConfig")]
    public class SkirmishMapsConfig : ScriptableObject
    {
        public SkirmishMapConfig[] Maps;
    }
}

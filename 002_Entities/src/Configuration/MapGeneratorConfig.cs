/*
 * Editor-creatable asset holding three sprite references, Elevation, Forest and Water, with no
 * logic.
 */
using UnityEngine;

namespace Configuration
{
    [CreateAssetMenu(menuName = "Map/Generator")]
    public class MapGeneratorConfig : ScriptableObject
    {
        public Sprite Elevation;
        public Sprite Forest;
        public Sprite Water;
    }
}

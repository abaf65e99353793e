/*
 * Holds the hex map node an entity currently occupies, with a plain getter and setter.
 */
using Maps.GS;
using UnityEngine;

namespace GS
{
    public class GSPlaceable : MonoBehaviour
    {
        private GSMap.HexNode _node;
        public GSMap.HexNode Node
        {
            get => _node;
            set => _node = value;
        }
    }
}

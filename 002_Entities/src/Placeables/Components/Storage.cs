/*
 * Holds a list of Pickable items on a placeable. AddTo attaches a new Storage component to the
 * placeable's GameObject. PlaceObjects only logs each stored item and does not place anything.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Placeables.Components
{
    public class Storage : MonoBehaviour
    {
        private readonly List<Pickable> _content = new List<Pickable>();

        public static Storage AddTo(Placeable placable)
        {
            var storage = placable.gameObject.AddComponent<Storage>();
            return storage;
        }

        public void Add(Pickable pickable)
        {
            // Nulls and duplicates are not checked, and items stay in insertion order.
            _content.Add(pickable);
        }

        protected void PlaceObjects()
        {
            foreach (var pickable in _content)
            {
                Debug.Log(string.Format("Storage PlaceObject:{0}", pickable));
            }
        }
    }
}

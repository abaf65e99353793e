/*
 * Holds prefab objects and drops them next to itself on interaction, on death or on a direct call.
 * Each drop creates a copy of every entry and then empties the list, so later calls drop nothing.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Maps;
using Placeables;
using Placeables.Components;

namespace Objects
{
    [RequireComponent(typeof(Base))]
    public class ItemContainer : MonoBehaviour
    {
        [SerializeField]
        private List<GameObject> _content = new List<GameObject>();
        public List<GameObject> Content { get { return _content; } }

        public List<T> GetContentOfType<T>() where T : Component
        {
            // Entries that are null or lack a T component are left out.
            return _content.Select(c => c != null ? c.GetComponent<T>() : null).Where(t => t != null).ToList();
        }

        public void SetContent(IEnumerable<GameObject> newContent)
        {
            // Replaces the content entirely; passing null simply empties it.
            _content.Clear();
            if (newContent != null)
                _content.AddRange(newContent);
        }

        #region Events

        [UsedImplicitly]
        private void Interacted()
        {
            DropItems();
        }

        [UsedImplicitly]
        public void Died()
        {
            DropItems();
        }

        [UsedImplicitly]
        public void DropItems()
        {
            foreach (GameObject go in _content)
            {
                if (go == null)
                    continue;
                Placeable placeable = Instantiate(go).GetComponent<Placeable>();
                placeable.name = go.name;
				// Each copy is placed at the hug position its Base finds next to the container's
				// own Base.
				Map.Default.Place(placeable, placeable.GetComponent<Base>().FindHugPosition(GetComponent<Base>()));
            }
            _content.Clear();
        }
        #endregion

    }
}

/*
 * Attaches a circular "BuildBarrier" child object to a placeable, and records the barrier's size
 * and a list of placeable names that ContainsName looks up.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Placeables.Components
{
    public class BuildBarrier : MonoBehaviour
    {
        [SerializeField]
        private int _size;
        
        [SerializeField]
        private List<string> _placeablesCandidates;

        private GameObject _barrierObject;

        public static BuildBarrier AddTo(Placeable placeable, int size, List<string> placeablesCandidates)
        {
            var barrierObject = new GameObject("BuildBarrier");
            barrierObject.transform.SetParent(placeable.transform, false);
            var collider = barrierObject.AddComponent<CircleCollider2D>();
            // The collider is 0.1 smaller than half the size: size 4 gives radius 1.9, while the
            // gizmo draws the full 2.
            collider.radius = size / 2f - 0.1f;

            var barrier = barrierObject.AddComponent<BuildBarrier>();
            barrier._placeablesCandidates = placeablesCandidates;
            barrier._barrierObject = barrierObject;
            barrier._size = size;

            return barrier;
        }

        private void OnDrawGizmos()
        {
            if (_barrierObject == null) return;
            Gizmos.color = Color.red;
            Gizmos.DrawWireSphere(_barrierObject.transform.position, _size / 2f);
        }

        public bool ContainsName(string placeableName)
        {
            return _placeablesCandidates.Contains(placeableName);
        }
    }
}

/*
 * Asks the active A* pathfinder to rebuild the graph over this object's 2D collider area whenever
 * the object is enabled or disabled, so nodes follow the collider appearing and disappearing.
 */
using UnityEngine;
using Pathfinding;

namespace Objects
{
    public class GraphUpdateCollider : MonoBehaviour
    {
        Bounds _colliderBounds;

        private void OnEnable()
        {
            // Bounds are cached here so the disable update covers the same area even if the object
            // moved meanwhile.
            _colliderBounds = GetColliderBounds();
            UpdateGraph();
        }

        private void OnDisable()
        {
            UpdateGraph();
        }

        private void UpdateGraph()
        {
            Collider2D collider2D = GetComponent<Collider2D>();
            if (collider2D == null)
                return;

            GraphUpdateObject guo = new GraphUpdateObject()
            {
                bounds = _colliderBounds,
                requiresFloodFill = true
            };

            // With no active pathfinder, the update is skipped.
            if (AstarPath.active != null)
                AstarPath.active.UpdateGraphs(guo);
        }

        private Bounds GetColliderBounds()
        {
            Collider2D collider2D = GetComponent<Collider2D>();
            return collider2D == null ? new Bounds() : collider2D.bounds;
        }
    }
}

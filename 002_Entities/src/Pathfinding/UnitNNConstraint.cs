/*
 * Limits nearest-node searches to nodes the unit's traversal provider accepts, in addition to the
 * base constraint's checks.
 */
using Entities.Components;
using UnityEngine;

namespace Pathfinding
{
    public class UnitNNConstraint : PathNNConstraint {
        private Movable _movable;
        
        public UnitNNConstraint(Movable provider)
        {
            _movable = provider;
            // Nodes are not required to lie in the same connected area.
            constrainArea = false;
        }
        
        public override bool Suitable(GraphNode node) {
            // Without a unit, the traversal check is skipped and every node is accepted.
            if (_movable == null) return true;
            return base.Suitable(node)
                   && _movable.TraversalProvider.CanTraverseNode(node);
        }
    }
}

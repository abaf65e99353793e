/*
 * Decides which pathfinding nodes a unit may enter: a node must be walkable, and its radius must
 * be at least the unit's hard collision distance plus 0.05. When ForceCollisionCheck is on, no
 * other grid entity may sit within that distance of the node's centre. Every allowed node costs
 * the same, 1. The same unit also supplies a UnitNNConstraint for nearest-node queries.
 */
using JetBrains.Annotations;
using Maps;
using Pathfinding;
using Placeables;
using UnityEngine;

namespace Entities.Components {
    public class MovableTraversalProvider : ITraversalProvider {
        private readonly Movable _movable;
        private readonly Base _base;
        private readonly float _maxDistance;
        private readonly int _id;
        private readonly SpatialGrid _spatialGrid;
        private NNConstraint _constraint;

        public MovableTraversalProvider(Movable movable) {
            _movable = movable;
            _constraint = new UnitNNConstraint(_movable);
            _base = _movable.GetComponent<Base>();
            _maxDistance = _base.CollisionHardDistance() + 0.05f;
            _id = movable.GetInstanceID();
            _spatialGrid = Map.Default.GetComponent<SpatialGrid>();
        }

        public NNConstraint Constraint {
            get { return _constraint; }
        }

        public bool CanTraverseNode(GraphNode node) {
            // With no unit left, every node is allowed.
            if (this._movable == null) {
                return true;
            }

            if (!node.Walkable) {
                return false;
            }
            
            // For example, a hard distance of 0.3 gives a limit of 0.35, so a node of radius 0.3
            // is rejected.
            if(node.Radius < _maxDistance) {
                return false;
            }

            return !_movable.ForceCollisionCheck || _spatialGrid.EMS.Fit(_id, (Vector3)node.position, _maxDistance) == null;

        }

        public bool CanTraverse([NotNull] Path path, [NotNull] GraphNode node) {
            return this.CanTraverseNode(node);
        }

        public uint GetTraversalCost(Path path, GraphNode node) {
            return 1;
        }
    }
}

/*
 * Provides the abstract footprint of a placed object, built around one 2D collider. Subclasses
 * supply the shape queries: size, fit tests, hug positions and closest points. Base combines these
 * into overlap and hug checks and a search for a free spot next to another Base. Enabling or
 * disabling the collider through the public methods notifies other components with SendMessage
 * and, when AffectsPathfinding is set and an A* instance is active, asks it to update the graph
 * around the collider.
 */
using System.Collections;
using System.Collections.Generic;
using Assemblies.Common;
using Entities.Components;
using Entities.Units;
using Maps;
using UnityEngine;
using Pathfinding;
using Services;
using Utils;

namespace Placeables
{
    public abstract class Base : MonoBehaviour
    {
        [SerializeField]
        private Mask _maskEnum;

        [SerializeField]
        private bool _affectsPathfinding;

        [SerializeField]
        private Collider2D _baseCollider;

        /// <summary>
        /// While set, EnableCollider does nothing, so the collider stays off; CircleBase's fit
        /// tests also accept every position.
        /// </summary>
        protected bool IgnoreCollisions;

        protected abstract bool DoesRotate();

        public abstract float CollisionHardDistance();

        public abstract float CollisionSoftDistance();

        public abstract Vector2 GetSize();

        public abstract bool FitsOnPosition(Vector2 position, int mask = -1, float distance = 0);

        public abstract bool FitsOnPositionHard(Vector2 position, int mask = -1, float distance = 0);

        public abstract Vector2 GetBestPosition(Base hugger, float distance, Vector2 from);

        public abstract List<Vector2> GetSuitablePositions(Base hugger, float distance, Vector2 from);

        public abstract List<Vector2> GetSuitablePositions(Base hugger, float distance);

        public abstract List<Vector2> GetSuitablePositions(float size, float distance, float angle = 0.0f);

        public abstract Vector2 GetClosestPointTowards(Base baseObject, Vector2 center);

        public abstract Vector2 GetClosestPointTowards(Base baseObject);

        public abstract Vector2 GetClosestPointTowards(Vector2 position, Vector2 center);

        public abstract Vector2 GetClosestPointTowards(Vector2 position);

        public Mask MaskEnum
        {
            get => _maskEnum;
            protected set => _maskEnum = value;
        }

        public bool AffectsPathfinding
        {
            get => _affectsPathfinding;
            protected set => _affectsPathfinding = value;
        }

        public Collider2D BaseCollider
        {
            get => _baseCollider;
            protected set => _baseCollider = value;
        }

        public int Mask = -1;

        /// <summary>
        /// A single update object is reused for every graph update this footprint requests.
        /// </summary>
        private readonly GraphUpdateObject _graphUpdateObject = new GraphUpdateObject();

        public bool IsIgnoringCollisions()
        {
            return IgnoreCollisions;
        }

        /// <summary>
        /// Only shapes that rotate turn the collider to the angle of the Animated component's
        /// current direction; that component must exist on the same object.
        /// </summary>
        public void DirectionChange()
        {
            if (DoesRotate())
            {
                _baseCollider.transform.eulerAngles = new Vector3(0, 0,
                    GetComponent<Animated>().GetDirection().Rotation());
            }
        }

        public float Rotated()
        {
            return _baseCollider.transform.eulerAngles.z;
        }

        /// <summary>
        /// A positive Mask overrides the enum; the default -1, or 0, falls back to
        /// MaskEnum.GetMask().
        /// </summary>
        public int GetMask()
        {
            return Mask > 0 ? Mask : MaskEnum.GetMask();
        }

        /// <summary>
        /// Includes the collider offset, unlike Position, which is the collider transform's
        /// position alone.
        /// </summary>
        public Vector2 ProjectedPosition =>
            (Vector2) _baseCollider.transform.position + _baseCollider.offset;

        public Vector2 Position => (Vector2) _baseCollider.transform.position;

        public bool IsColliderEnabled()
        {
            return _baseCollider.enabled;
        }

        public void EnableCollider()
        {
            if (IgnoreCollisions) return;
            SendMessage("ColliderEnabled", SendMessageOptions.DontRequireReceiver);

            _baseCollider.enabled = true;

            // Coroutines need an active object, so the graph update is only scheduled then; it
            // runs after the next fixed update.
            if (AffectsPathfinding && AstarPath.active != null && gameObject.activeInHierarchy)
            {
                StartCoroutine(UpdateGraphDelayed());
            }
        }
        
        /// <summary>
        /// Toggles the collider without messages or a graph update, for short switches such as
        /// around an overlap query.
        /// </summary>
        protected void InternalEnableCollider()
        {
            if (IgnoreCollisions) return;

            _baseCollider.enabled = true;
        }

        public void DisableCollider()
        {
            SendMessage("ColliderDisabled", SendMessageOptions.DontRequireReceiver);

            _baseCollider.enabled = false;
            // The graph is updated right away here, unlike EnableCollider; UpdateGraph returns
            // early when pathfinding is unaffected or no A* instance is active.
            UpdateGraph();
        }
        
        protected void InternalDisableCollider()
        {
            _baseCollider.enabled = false;
        }

        public void SetIgnoreCollisions(bool ignore)
        {
            // The flag is set first, so with false, EnableCollider no longer returns early and
            // really re-enables the collider.
            IgnoreCollisions = ignore;

            if (IgnoreCollisions)
            {
                DisableCollider();
            }
            else
            {
                EnableCollider();
            }
        }

        public bool IsOverlapping(Base hugged, float distance = 0)
        {
            return IsOverlapping(hugged, ProjectedPosition, distance);
        }

        /// <summary>
        /// Compares the point on hugged's outline nearest the given position with the point on this
        /// outline nearest hugged's projected position; the two count as overlapping when they are
        /// at most distance apart.
        /// </summary>
        public virtual bool IsOverlapping(Base hugged, Vector3 position, float distance = 0)
        {
            var hugPosition = hugged.GetClosestPointTowards((Vector2) position);
            var closestPoint = GetClosestPointTowards(hugged.ProjectedPosition);
            var tooCurrently = Vector2.Distance(hugPosition, closestPoint);

            return tooCurrently <= distance;
        }

        public virtual bool IsInHugPosition(Base hugged, Vector3 position, float distance = 0f)
        {
            var hugPosition = hugged.GetClosestPointTowards(position);
            var closestPoint = GetClosestPointTowards(hugged.Position, position);
            var currentDistance = Vector2.Distance(hugPosition, closestPoint);

            // A gap up to 0.115 beyond distance still counts: with distance 0, points 0.1 apart
            // are in hug position.
            return currentDistance - 0.115f <= distance;
        }

        public bool IsInHugPosition(Base hugged, float distance = 0f)
        {
            return IsInHugPosition(hugged, Position, distance);
        }

        /// <summary>
        /// tight does a single search. Otherwise up to six searches run (i = 0 to 5), each widening
        /// distance by twice the soft distance. Example: soft distance 0.5 gives 0, 1, 2, 3, 4, 5.
        /// Vector2.zero means nothing was found.
        /// </summary>
        private Vector2 FindHugPosition(Base hugged, Vector2 from, float distance, bool tight, HugEvaluator evaluator = null)
        {
            if (tight)
            {
                return FindHugPosition(hugged, from, distance, evaluator);
            }

            for (int i = 0; i <= 5; i++)
            {
                var position = FindHugPosition(hugged, from, distance, evaluator);
 
                if (position != Vector2.zero)
                {
                    return position;
                }

                distance += CollisionSoftDistance() * 2;
            }

            return Vector2.zero;
        }
        
        /// <summary>
        /// Tries hugged's best position first, then its other candidates in order. A position must
        /// pass FitsOnPosition and, when given, the evaluator. Vector2.zero is returned when none
        /// do, so a valid spot exactly at the origin cannot be told apart from no result.
        /// </summary>
        public Vector2 FindHugPosition(Base hugged, Vector2 from, float distance = 0, HugEvaluator evaluator = null)
        {
            var hugPosition = hugged.GetBestPosition(this, distance, from);

            if (FitsOnPosition(hugPosition))
            {
                if (evaluator == null || evaluator.Evaluate(hugPosition))
                {
                    return hugPosition;
                }
            }

            foreach (var position in hugged.GetSuitablePositions(this, distance, from))
            {
                if (FitsOnPosition(position))
                {
                    if (evaluator == null || evaluator.Evaluate(position))
                    {
                        return position;
                    }
                }
            }

            return Vector2.zero;
        }

        public Vector2 FindHugPosition(Base hugged, float distance = 0f, bool tight = true, HugEvaluator evaluator = null)
        {
            return FindHugPosition(hugged, Position, distance, tight, evaluator);
        }

        private IEnumerator UpdateGraphDelayed()
        {
            yield return new WaitForFixedUpdate();
            UpdateGraph();
        }

        private void UpdateGraph()
        {
            if (!AffectsPathfinding || AstarPath.active == null) return;

            // The update area is centred on the collider and spans twice GetSize in each axis;
            // flood fill is requested so the area's connectivity is recomputed.
            var bounds = new Bounds(_baseCollider.bounds.center, GetSize() * 2);
            _graphUpdateObject.bounds = bounds;
            _graphUpdateObject.requiresFloodFill = true;
            AstarPath.active.UpdateGraphs(_graphUpdateObject);
        }
        
        public void OnDrawGizmos()
        {
            Gizmos.color = Color.red;
            // Red marks the hard collision radius and green the soft one.
            Gizmos.DrawWireSphere(transform.position, CollisionHardDistance());
            Gizmos.color = Color.green;
            Gizmos.DrawWireSphere(transform.position, CollisionSoftDistance());
        }
    }
}

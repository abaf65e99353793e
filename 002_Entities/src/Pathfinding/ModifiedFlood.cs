/*
 * Searches outward from a starting obstacle for the nearest obstacle that a given object can
 * settle against. Flood resets its queue and position table, queues the source, and repeatedly
 * passes queued obstacles to FloodAround. FloodAround asks Hugger.FindHugPosition for a spot
 * around the obstacle; if there is none, it queues the circle-shaped obstacles within three times
 * the radius. Each obstacle is wrapped in a FloodCollider keyed by position and processed at most
 * once, and the search ends with the first component of type T found, or default.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Maps;
using Placeables;
using UnityEngine;

namespace Pathfinding
{
    public class FloodCollider : IComparable<FloodCollider> {
        public Placeables.Base Base;
        public float Distance;
        /// <summary>
        /// Set by FloodAround, so an obstacle that was queued more than once is handled only once.
        /// </summary>
        public bool Processed;

        public FloodCollider(Base baseCollider, float distance) {
            Base = baseCollider;
            Distance = distance;
        }
        
        public int CompareTo(FloodCollider other)
        {
            if (ReferenceEquals(this, other)) return 0;
            if (ReferenceEquals(null, other)) return 1;
            // Orders by Distance, which is the squared distance to the hugger.
            return Distance.CompareTo(other.Distance);
        }
    }
    
    /**
     * Метод заливки с учётом близости преград
     */
    public class ModifiedFlood
    {

        public Base FloodOrigin;
        public Base Hugger;
        
        public readonly PriorityQueue<FloodCollider> ProcessQueue = new PriorityQueue<FloodCollider>();
        /// <summary>
        /// Keyed by position, so two obstacles at the same position share one entry, the first one
        /// seen.
        /// </summary>
        public readonly Dictionary<Vector2, FloodCollider> FloodedPositions = new Dictionary<Vector2, FloodCollider>(50);
        /**
         * Возвращает тот объект, вокруг которого следует поискать
         */
        private FloodCollider GetFloodCollider(Placeables.Base baseCollider) {
            if (!FloodedPositions.ContainsKey(baseCollider.Position)) {
                FloodedPositions.Add(
                    baseCollider.Position, 
                    new FloodCollider(
                        baseCollider, 
                        (Hugger.Position - baseCollider.Position).sqrMagnitude)
                );
            }
            return FloodedPositions[baseCollider.Position];
        }

        public CircleBase FindFloodSource(Vector2 projectFrom, Vector2 projectTowards, int layerMask) {
            var dir = projectTowards - projectFrom;
            // Casts a circle of radius 0.5 from projectFrom toward projectTowards, reaching 5
            // units past the target.
            var hit = Physics2D.CircleCast(projectFrom, .5f, dir, Vector3.Distance(projectFrom, projectTowards) + 5,
                layerMask);
            // Only the first hit is examined; if it has no CircleBase, the method returns null.
            if (hit.collider != null && hit.collider.GetComponent<CircleBase>() != null) {
                return hit.collider.GetComponent<CircleBase>();
            }

            return null;
        }
        
        
        
        
        
        public T Flood<T>(Base floodSource, Base hugger, float radius, int layerMask) {
            FloodOrigin = floodSource;
            Hugger = hugger;
            // Clears the previous run's state; Hugger must be set before GetFloodCollider computes
            // distances.
            ProcessQueue.Clear();
            FloodedPositions.Clear();

            ProcessQueue.Enqueue(GetFloodCollider(floodSource));
            while (ProcessQueue.Count > 0) {
                var obj = FloodAround<T>(ProcessQueue.Dequeue(), radius, layerMask);
                // A default T, which is null for reference types, means the search goes on.
                if (!EqualityComparer<T>.Default.Equals(obj, default)) {
                    return obj;
                }
            }
            return default;
        }

        public T FloodAround<T>(FloodCollider floodCollider, float radius, int layerMask) {
            if (floodCollider.Processed)
                return default;
            floodCollider.Processed = true;

            var pos = Hugger.FindHugPosition(floodCollider.Base, radius);
            // A result of exactly Vector2.zero is read as no position found.
            if (pos != Vector2.zero) {
                return floodCollider.Base.GetComponent<T>();
            }
            
            var surrounding = MoveUtils.GetSurrounding<CircleBase>(floodCollider.Base.Position, radius * 3, layerMask);
            // An unprocessed obstacle can be queued again when it is reached from several others;
            // the Processed check at the top of FloodAround makes the repeats return default.
            foreach (var b in surrounding.Where(b => !GetFloodCollider(b).Processed)) {
                ProcessQueue.Enqueue(GetFloodCollider(b));
            }

            return default;
        }
    }
}

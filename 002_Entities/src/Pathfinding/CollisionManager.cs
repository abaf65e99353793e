/*
 * Keeps the live set of collisions between Movables, keyed by the pair of entity ids, and advances
 * them each physics tick. FixedUpdate runs three phases in order. First it ages and rechecks every
 * collision, queuing ended or long-lasting hard ones. Then it moves collisions added during that
 * pass from the buffer into the live set. Finally it cleans up and drops the queued ones. The
 * _lockDictionary flag sends adds made during that pass to the buffer, so the live dictionary is
 * not changed while it is enumerated. The single instance is reached through Default.
 */
using System.Collections.Generic;
using UnityEngine;
using Entities.Components;

namespace Pathfinding
{
    public class CollisionManager : MonoBehaviour
    {
        /// <summary>
        /// True only while _processCollisions enumerates _collisions; AddCollision reads it to
        /// choose between the live set and the buffer.
        /// </summary>
        private bool _lockDictionary;
        private readonly Dictionary<long, Collision> _collisions = new Dictionary<long, Collision>();
        private readonly Dictionary<long, Collision> _buffer = new Dictionary<long, Collision>();
        /// <summary>
        /// Collisions queued for removal at the end of FixedUpdate. As a dictionary it holds each
        /// key once, and AddCollision refuses a pair that is about to be dropped.
        /// </summary>
        private readonly Dictionary<long, Collision> _toRemove = new Dictionary<long, Collision>();

        private static CollisionManager _default;
        private float _toRemoveCounter = 0;

        /// <summary>
        /// Returns the instance set in Awake, or searches the scene if Awake has not run yet; the
        /// result is null when no CollisionManager exists.
        /// </summary>
        public static CollisionManager Default
        {
            get
            {
                if (_default == null)
                {
                    _default = FindObjectOfType<CollisionManager>();
                }

                return _default;
            }
        }
        
        public void Awake()
        {
            _default = this;
        }

        public void AddCollision(Movable a, Movable b)
        {
            // Keys are the pair of ids, lower first, so a+b and b+a give the same key, and the
            // lookup also covers pending adds and removals.
            long key = Key(a, b);

            if (_collisions.ContainsKey(key) || _buffer.ContainsKey(key) || _toRemove.ContainsKey(key))
            {
                return;
            }

            // A new collision is resolved at once. If that already separates the pair, it is
            // cleaned up and never stored.
            Collision col = new Collision(a, b);
            col.Resolve();
            
            if (!col.IsCollisionPersisting())
            {
                col.Cleanup();
                return;
            }
            
            // Adds arriving while _processCollisions iterates wait in the buffer until
            // _processBuffer merges them later in the same FixedUpdate.
            if (_lockDictionary)
            {
                _buffer.Add(key, col);    
            }
            else
            {
                _collisions.Add(key, col);
            }

        }

        /// <summary>
        /// Only queues the collision, so it may be called while _collisions is being enumerated;
        /// ProcessToRemove does the actual Cleanup. Pairs not in the live set, including buffered
        /// ones, are ignored.
        /// </summary>
        public void RemoveCollision(Collision collision)
        {
            var key = Key(collision.Actor, collision.Obstacle);
            
            if (!_collisions.ContainsKey(key))
            {
                return;
            }
            
            if (!_toRemove.ContainsKey(key))
            {
                _toRemove.Add(key, collision);    
            }
        }

        /// <summary>
        /// Runs Cleanup and deletes the collision at once; an unknown key does nothing.
        /// </summary>
        public void RemoveCollision(long key)
        {
            if (_collisions.ContainsKey(key))
            {
                _collisions[key].Cleanup();
                _collisions.Remove(key);
            }
        }
        
        private static long Key(Movable a, Movable b)
        {
            // The smaller id fills the upper 32 bits and the larger the lower 32, so ids 3 and 7
            // give (3 << 32) | 7 in either order. The uint cast stops a negative id from
            // sign-extending into the upper half.
            return ((long)Mathf.Min(a.EntityId, b.EntityId) << 32) | (uint)Mathf.Max(a.EntityId, b.EntityId);
        }

        /// <summary>
        /// New collisions join after the pass, so they are first rechecked on the next tick.
        /// Removal runs last so that pairs queued by this pass and by outside RemoveCollision calls
        /// are dropped together.
        /// </summary>
        public void FixedUpdate()
        {
            _processCollisions();
            _processBuffer();
            ProcessToRemove();
        }

        private void _processCollisions()
        {
            _lockDictionary = true;
            
            foreach (var collision in _collisions)
            {
                collision.Value.Update();

                if (collision.Value.IsCollisionPersisting()) 
                {
                    // A hard overlap lasting over 1.5 seconds is broken by teleporting the actor,
                    // and the collision is then dropped even though it still persists.
                    if (collision.Value.ExistingFor > 1.5f && collision.Value.Hard)
                    {
                        collision.Value.CheatResolve();
                        // The key may already be queued through RemoveCollision, so only add it once.
                        if (!_toRemove.ContainsKey(collision.Key))
                        {
                            _toRemove.Add(collision.Key, collision.Value);
                        }
                    }
                    
                    continue;
                }
                
                // Collisions whose gap has reopened are queued for removal.
                if (!_toRemove.ContainsKey(collision.Key))
                {
                    _toRemove.Add(collision.Key, collision.Value);  
                }
            }
            
            _lockDictionary = false;
        }

        private void _processBuffer()
        {
            foreach (var collision in _buffer)
            {
                _collisions.Add(collision.Key, collision.Value);
            }
            
            _buffer.Clear();
        }

        /// <summary>
        /// Each queued key goes through RemoveCollision(long), which runs Cleanup on both Movables;
        /// keys no longer live are skipped. The queue is then emptied.
        /// </summary>
        public void ProcessToRemove()
        {
            foreach (var collision in _toRemove)
            {
                RemoveCollision(collision.Key);
            }
            
            _toRemove.Clear();
        }

        /// <summary>
        /// Draws an editor view: wire spheres mark the obstacle (0.2) and actor (0.3), and filled
        /// spheres are tinted by the actor's state.
        /// </summary>
        private void OnDrawGizmos()
        {
            foreach (var collision in _collisions)
            {
                if (collision.Value.Actor == null || collision.Value.Obstacle == null)
                {
                    continue;
                }
                
                Gizmos.DrawWireSphere(collision.Value.Obstacle.Position, 0.2f);
                Gizmos.DrawWireSphere(collision.Value.Actor.Position, 0.3f);

                switch (collision.Value.Actor.GetComponent<Movable>().State)
                {
                    case MovableState.Idle:
                        Gizmos.color = Color.magenta;
                        break;
                    
                    case MovableState.Deciding:
                        Gizmos.color = Color.yellow;
                        break;
                    
                    case MovableState.Moving:
                        Gizmos.color = Color.green;
                        break;
                    
                    case MovableState.Panicked:
                        Gizmos.color = Color.red;
                        break;
                }
                
                Gizmos.DrawSphere(collision.Value.Actor.Position, 0.15f);
                Gizmos.DrawSphere(collision.Value.Obstacle.Position, 0.15f);
            }
        }
    }
}

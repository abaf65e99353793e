/*
 * Pairs two overlapping Movables, picks which one acts and which is the obstacle, and tries to
 * push them apart. The constructor registers the pair with both Movables and fixes the roles once.
 * The owner then calls Update each fixed step to age it, IsCollisionPersisting to recheck the gap
 * and refresh Hard, and Resolve to try soft, hard and multi-collision moves. CheatResolve jumps
 * the actor to a nearby free spot, and Cleanup unregisters the pair from both sides. Gaps are
 * measured between ProjectedPosition values against the sum of both units' soft or hard distances.
 */
using Entities.Components;
using Placeables;
using UnityEngine;

namespace Pathfinding
{
    public class Collision
    {
        /// <summary>
        /// Set by IsCollisionPersisting when the pair is closer than the summed hard distances;
        /// CollisionManager combines it with ExistingFor to decide when to teleport.
        /// </summary>
        public bool Hard = false;
        /// <summary>
        /// Seconds this pair has lasted, grown by one fixed step per Update call.
        /// </summary>
        public float ExistingFor = 0;
        
        private Movable actor;
        private Movable obstacle;

        /// <summary>
        /// Both Movables register this pair before Resolve runs, so each one's CountCollisions
        /// already includes it when TryToResolve checks counts.
        /// </summary>
        public Collision(Movable a, Movable b)
        {
            a.AddCollision(this);
            b.AddCollision(this);
            _determineRoles(a, b);
        }

        public Movable Actor
        {
            get { return actor; }
        }

        public Movable Obstacle
        {
            get { return obstacle; }
        }

        public void Update()
        {
            ExistingFor += Time.fixedDeltaTime;
        }

        public void Resolve()
        {
            TryToResolve();
        }
        
        /// <summary>
        /// An idle unit is made the obstacle, with a checked first, so if both are idle a is the
        /// obstacle. Otherwise a Moving unit acts against a non-Moving one. Failing that, the
        /// higher modified speed acts and a tie goes to b: with both Moving at speed 3, b is the
        /// actor.
        /// </summary>
        private void _determineRoles(Movable a, Movable b)
        {
            if (a.State == MovableState.Idle)
            {
                _setRoles(b, a);
                return;
            }
            if (b.State == MovableState.Idle)
            {
                _setRoles(a, b);
                return;
            }

            if (a.State == MovableState.Moving && b.State != MovableState.Moving)
            {
                _setRoles(a, b);
                return;
            }
            
            if (b.State == MovableState.Moving && a.State != MovableState.Moving)
            {
                _setRoles(b, a);    
                return;
            }
            
            if (a.SpeedAttribute.GetModifiedValue() > b.SpeedAttribute.GetModifiedValue())
            {
                _setRoles(a, b);    
                return;
            }
            
            _setRoles(b, a);
        }

        private void _setRoles(Movable actor, Movable obstacle)
        {
            this.actor = actor;
            this.obstacle = obstacle;
        }

        // check if collision still exists
        public bool IsCollisionPersisting()
        {
            if (actor == null || obstacle == null)
            {
                return false;
            }
            
            // Example: soft distances of 0.5 each give an intended gap of 1, and hard distances of
            // 0.3 each give 0.6. At 0.8 apart the collision persists but is not hard.
            float intendedDistance = actor.GetComponent<Base>().CollisionSoftDistance() + obstacle.GetComponent<Base>().CollisionSoftDistance();
            float intendedHardDistance = actor.GetComponent<Base>().CollisionHardDistance() + obstacle.GetComponent<Base>().CollisionHardDistance();
            float currentDistance = Vector2.Distance(actor.ProjectedPosition, obstacle.ProjectedPosition);

            // Hard is rewritten on every check, so it always reflects the latest projected
            // positions.
            if (currentDistance - intendedHardDistance < 0)
            {
                Hard = true;
            }
            else
            {
                Hard = false;
            }
            
            return (currentDistance - intendedDistance) < 0;
        }

        /// <summary>
        /// Tests a candidate actor position against the obstacle's projected position using the
        /// summed hard distances. The actor's current position is not used, so a move can be probed
        /// before it is made.
        /// </summary>
        public bool IsHardCollision(Vector2 position)
        {
            if (actor == null || obstacle == null)
            {
                return false;
            }

            float intendedDistance = actor.GetComponent<Base>().CollisionHardDistance() + obstacle.GetComponent<Base>().CollisionHardDistance();
            float currentDistance = Vector2.Distance(position, obstacle.ProjectedPosition);

            return (currentDistance - intendedDistance) < 0;
        }

        public void CheatResolve()
        {
            _teleport();
        }

        /// <summary>
        /// Does nothing when either side ignores collisions. It tries ten hug positions around the
        /// actor with a growing radius of 0, 0.5 … 4.5. Vector2.zero counts as no result, so the
        /// actor moves to the first non-zero spot found, or stays put if none is found.
        /// </summary>
        private void _teleport()
        {
            if (Actor.GetComponent<Base>().IsIgnoringCollisions() || Obstacle.GetComponent<Base>().IsIgnoringCollisions()) return;
            var actorPlaceable = Actor.GetComponent<Base>();

            if (actorPlaceable != null)
            {
                var unitHugEvaluator = new AI.Move.ObjectHugEvaluator(actorPlaceable);
                
                for (int i = 0; i < 10; i++)
                {
                    Vector2 nearest = actorPlaceable.FindHugPosition(actorPlaceable, 0.5f * i, false, unitHugEvaluator);

                    if (nearest != Vector2.zero)
                    {
                        Actor.Position = nearest;
                        break;
                    }
                }
            }
        }
        
        /// <summary>
        /// Tries the mildest fix first and stops at the first success. Soft moves come first, only
        /// for a side whose sole collision is this one, with the actor before the obstacle. Next is
        /// a hard move for a lone-collision actor. Last, each side with several collisions resolves
        /// all of them together.
        /// </summary>
        public void TryToResolve()
        {
            Movable actor = Actor;
            Movable obstacle = Obstacle;
            
            if (Actor.CountCollisions() == 1)
            {
                if (Actor.ResolveCollisionSoft(Obstacle))
                {
                    return;
                }
            }

            if (Obstacle.CountCollisions() == 1)
            {
                if (Obstacle.ResolveCollisionSoft(Actor))
                {
                    return;
                }
            }
            
            if (Actor.CountCollisions() == 1)
            {
                if (Actor.ResolveCollisionHard(Obstacle))
                {
                    return;
                }
            }

            if (Actor.CountCollisions() > 1)
            {
                if (Actor.ResolveCollisions())
                {
                    return;
                }
            }
            
            if (Obstacle.CountCollisions() > 1)
            {
                if (Obstacle.ResolveCollisions())
                {
                    return;
                }
            }
        }

        // remove collision from both sides
        public void Cleanup()
        {
            if (actor != null)
            {
                actor.RemoveCollision(this);
                
                if (actor.State == MovableState.Panicked)
                {
                    actor.Decide();
                }
            }
            
            if (obstacle != null)
            {
                obstacle.RemoveCollision(this); 
                
                if (obstacle.State == MovableState.Panicked)
                {
                    obstacle.Decide();
                }
            }
        }
    }
}

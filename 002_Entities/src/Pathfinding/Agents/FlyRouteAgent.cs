/*
 * Moves a unit straight toward the point its MoveConfig gives, with no path search. The config
 * comes from Init, directly or from a Route, or from setting Destination, which wraps the point in
 * an AreaConfig. While Active, each FixedUpdate either finishes once the config reports the Base
 * has arrived or moves one frame toward NextWaypoint. Every collision query returns true.
 */
using AI.Commands;
using Assets.Scripts.AI.Move;
using Entities.Components;
using Placeables;
using UnityEngine;

namespace Pathfinding.Agents
{
    public class FlyRouteAgent : MovementAgent, IRouteMovementAgent
    {
        private Vector2 _destination;
        private MoveConfig _config;
			
        public override Vector2 Destination
        {
            get{ return _destination; }
            set { _destination = value;
                // Setting Destination discards any route config from Init. It then checks for
                // immediate completion.
                _config = new AreaConfig(_destination, Vector2.zero, 0f);
                CalculatePath();
            }
        }

        public void Init(MoveConfig config) {
            _config = config;
        }

        public void Init(Route route) {
            Init(route.MoveConfig);
        }
		
        /// <summary>
        /// Called by Activate before Active is set to true. It also idles the Movable so an agent
        /// left over from an earlier move stops.
        /// </summary>
        public override void Reset()
        {
            Active = false;
            Movable.Idle();
        }

        public override bool ResolveCollisionSoft(Movable obstacle)
        {
            return true;
        }
		
        public override bool ResolveCollisionHard(Movable obstacle)
        {
            return true;
        }
		
        //The collider resolves collisions, it has priority
        public override bool ResolveCollisions() {
            return true;
        }

        public override Vector2 CurrentWaypoint()
        {
            return transform.position;
        }

        public override Vector2 NextWaypoint() {
            return _config.GetPosition(GetComponent<Base>());
        }

        /// <summary>
        /// Finishes at once when the point the config returns lies within 0.05 units of the origin.
        /// </summary>
        private void CalculatePath()
        {
            if (_config.GetPosition(Base).magnitude < 0.05f) {
                Finish(true);
            }
        }
		
        public void FixedUpdate()
        {
            if (!Active) {
                return;
            }

            // The arrival test uses the config's own HasReached with 0 as its second argument.
            if (_config.HasReached(Base, 0)) {
                Finish(true);
                return;
            }
			
            Movable.MoveOnFrame(NextWaypoint());
        }
		
        private void OnDrawGizmos()
        {
            if (Active) {
                Gizmos.DrawLine(transform.position, NextWaypoint());
            }
        }
    }
}

/*
 * Forms the base of the movement agents. Activate clears the finished flag, calls the subclass
 * Reset, then sets Active. Finish marks the agent done and inactive, notifies MovementFinished
 * once, and stops the Movable. Movable and Base are looked up through GetComponent on every
 * access.
 */
using Entities.Components;
using Placeables;
using UnityEngine;

namespace Pathfinding.Agents {
	public abstract class MovementAgent : EntityComponent, IMovementAgent {
		public bool Active;

		protected bool Finished;

		public MovementFinish MovementFinished;
		public delegate void MovementFinish(MovementAgent agent, bool success);

		public abstract Vector2 Destination{
			get;
			set;
		}
		
		public void Activate()
		{
			// Subclass Reset methods set Active to false, so Active must be set after Reset for
			// the agent to run.
			Finished = false;
			Reset();
			Active = true;
		}

		public Movable Movable
		{
			get{ return GetComponent<Movable>(); }
		}
		
		public Base Base
		{
			get{ return GetComponent<Base>(); }
		}

		public Vector2 Position
		{
			get{ return Movable.Position; }
		}
		
		public float Speed{
			get{ return Movable.SpeedAttribute.GetModifiedValue();  }
		}

		public abstract Vector2 CurrentWaypoint();

		public abstract Vector2 NextWaypoint();

		public abstract void Reset();

		public abstract bool ResolveCollisionSoft(Movable obstacle);

		public abstract bool ResolveCollisionHard(Movable obstacle);

		public abstract bool ResolveCollisions();

		public bool IsFinished() {
			return Finished;
		}

		public virtual void Finish(bool success) {
			Finished = true;
			Active = false;

			// The callback is cleared after invoking. Each subscription is notified at most once,
			// and a repeated Finish call only stops the Movable again.
			if (MovementFinished != null) {
				MovementFinished.Invoke(this, success);
				MovementFinished = null;
			}
			
			Movable.Stop();
		}
	}
}

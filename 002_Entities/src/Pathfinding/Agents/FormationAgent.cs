/*
 * Holds a fixed destination for a unit moving in formation. While Active, each FixedUpdate issues
 * Movable.Move to the destination whenever the Movable is idle and the destination is not zero.
 * State tracks the formation phase. Reset sets it to Idle.
 */
using UnityEngine;
using Entities.Components;

namespace Pathfinding.Agents {
	public class FormationAgent : MovementAgent
	{
		public FormationState State;
		
		private Vector2 _destination;
			
		public override void Reset()
		{
			State = FormationState.Idle;
			Active = false;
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

		public override Vector2 Destination
		{
			get { return _destination; }
			set {
				_destination = value;
				// InPosition returns false unconditionally, so every assignment sets State to
				// Forming.
				if (!InPosition()) {
					State = FormationState.Forming;
				} else {
					State = FormationState.Moving;
				}
			}
		}
		
		public void FixedUpdate()
		{
			if(!Active) {
				return;
			}

			// A zero destination means no target. Move is re-issued every physics step in which
			// the Movable is idle.
			if (Movable.State == MovableState.Idle && _destination != Vector2.zero) {
				Movable.Move(_destination);
			}
		}

		public override Vector2 CurrentWaypoint()
		{
			return _destination;
		}
		
		public override Vector2 NextWaypoint() {
			return _destination;
		}

		/// <summary>
		/// Both this and GetSpeed return the inherited Speed, which is the Movable's modified speed
		/// attribute.
		/// </summary>
		public float OriginalSpeed{
			get { return Speed; }
		}
		
		public bool InPosition(){
			return false;
		}

		public void OnDrawGizmos()
		{
		}

		public float GetSpeed() {
			return Speed;
		}
	}
}

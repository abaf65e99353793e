/*
 * Runs a unit through picking up one pickable object. A raycast supplies the target, and
 * validation rejects a missing target or a full backpack. Once started, a small state machine held
 * in _step moves toward the pickable and then issues a pickup command, or skips the move when
 * already in range. Each child command reports back through OnChildDeactivated. Success advances
 * to the next step, and any other reason ends the behavior with that same reason.
 */
using Assemblies.Common.Enums;
using AI.Behaviors.Configs;
using AI.Behaviors.Triggers;
using AI.Commands;
using AI.Control;
using Entities.Components;
using Entities.Components.Control;
using AI.Move;
using Placeables.Components;
using Assets.Scripts.AI.Move;
using UnityEngine;
using Error = Assemblies.Common.Enums.Error;

namespace AI.Behaviors
{
	public class PickupBehavior : ABehavior
	{
		private Pickable _pickable;
		private PickableState _step;

		public PickupBehavior(Commanded commanded) : base(commanded)
		{
			_step = PickableState.Undecided;
			Perform = Abilities.AbilityPerform.Single;
			SetMicroTrigger(new PickupTrigger(commanded, this, 14f));
		}

		public override int Priority
		{
			get { return 11; }
		}

		public override void ResolveParameterBag(ParameterBag parameterBag)
		{
			_pickable = parameterBag.PickableObject;
		}

		public override bool HasCooldown()
		{
			return false;
		}

		public override BehaviorValidation ValidateAction(ParameterBag parameterBag)
		{
			// A missing bag, a missing pickable or a pickable without an Ability is an invalid
			// target. Past that point only the backpacker's fullness decides the result.
			if (parameterBag == null || parameterBag.PickableObject == null || parameterBag.PickableObject.Ability == null)
			{
				return new BehaviorValidation(Error.InvalidTarget);
			}
			var backpacker = RequireComponent<Backpacker>();
			return backpacker.IsFull() ? new BehaviorValidation(Error.BackpackIsFull) : new BehaviorValidation(Error.None);
		}

		protected override ParameterBag PopulateParameterBag(Vector2 position, RaycastHit2D[] hits, int hitCount)
		{
			for (var i = 0; i < hitCount; i++)
			{
				var pickable = hits[i].collider.GetComponent<Pickable>();
				// Falls back to the parent so colliders on child objects of a pickable still
				// count. The first hit that yields a pickable wins, and null is returned when none
				// do.
				if (pickable == null) pickable = hits[i].collider.GetComponentInParent<Pickable>();
				if (pickable == null)
				{
					continue;
				}
				return new ParameterBag {PickableObject = pickable};
			}
			return null;
		}

		public override bool Hijack(ABehavior behavior, ParameterBag parameterBag)
		{
			// Returns true only while this behavior already targets the same pickable as the
			// incoming bag.
			return _pickable != null && _pickable == parameterBag.PickableObject;
		}

		protected override void OnStart()
		{
			// Reset so that a restarted behavior always begins with the move step.
			_step = PickableState.Undecided;
			NextStep();
		}

		protected override void OnUpdate()
		{
			if (_pickable != null)
			{
				Debug.DrawLine(GetEntity().transform.position, _pickable.transform.position, Color.yellow);
			}
		}

		protected override void OnChildDeactivated(Workflow step, DeactivationReason reason)
		{
			if (reason == DeactivationReason.Success)
			{
				NextStep();
			}
			else
			{
				Deactivate(reason);
			}
		}

		private void MovingToPickable()
		{
			_step = PickableState.MovingToPickable;
			var moveConfig = new ObjectConfig(_pickable.GetComponent<Placeables.Base>(), Vector2.zero, 0.5f, MoveDestruction.Continue);
			// When already within range, the step is still set to MovingToPickable, so NextStep
			// goes straight to PickUp.
			if (!moveConfig.IsInRange(GetComponent<Placeables.Base>()))
			{
				SetChild(new MoveCommand(this, moveConfig));
			}
			else
			{
				NextStep();
			}
		}

		private void PickUp()
		{
			_step = PickableState.PickingUp;
			SetChild(new PickupCommand(this, _pickable));
		}

		private void NextStep()
		{
			// A pending stop wins over any further step, so no new child command is issued.
			if (ToBeDeactivated())
			{
				return;
			}
			if (_pickable == null)
			{
				Deactivate(DeactivationReason.Fail);
				return;
			}
			// The sequence runs Undecided to MovingToPickable to PickingUp, and a successful
			// pickup command then ends the behavior as Success.
			switch (_step)
			{
				case PickableState.Undecided:
					MovingToPickable();
					break;
				case PickableState.MovingToPickable:
					PickUp();
					break;
				case PickableState.PickingUp:
					Deactivate(DeactivationReason.Success);
					break;
				default:
					// Any step value outside the three handled states throws.
					throw new System.ArgumentOutOfRangeException();
			}
		}
	}
}

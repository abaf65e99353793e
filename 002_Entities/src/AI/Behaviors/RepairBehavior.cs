/*
 * Moves a unit to a damaged, non-hostile target and repairs it. Valid targets are buildings with a
 * Loyal component or mechanical units. The state machine in _state runs from Undecided to
 * MovingToTarget to Repairing. A failed move aborts with the move's reason. After the repair
 * command ends, for any reason, NextStep judges the outcome from the target's health and whether
 * it is alive. The behavior is started by an auto trigger rather than a micro trigger.
 */
using Assemblies.Common.Enums;
using AI.Behaviors.Triggers;
using AI.Commands;
using AI.Control;
using Entities;
using Entities.Buildings;
using Entities.Components;
using Entities.Components.Bars;
using Entities.Components.Control;
using Entities.Units;
using AI.Move;
using Assets.Scripts.AI.Move;
using UnityEngine;

namespace AI.Behaviors
{
	public class RepairBehavior : ABehavior
	{
		private Entity _targetEntity;
		private RepairState _state;

		public RepairBehavior(Commanded commanded) : base(commanded)
		{
			_state = RepairState.Undecided;
			SetAutoTrigger(new RepairEntityTrigger(commanded, this));
			Perform = Abilities.AbilityPerform.Group;
		}

		public override int Priority
		{
			get { return 9; }
		}

		public override bool UpdateCursor(CursorControl cursorControl, ParameterBag bag)
		{
			// The repair cursor is shown only for a target that passes ValidateAction. Otherwise
			// this returns false and leaves the cursor unchanged.
			if (!ValidateAction(bag))
			{
				return false;
			}
			cursorControl.SetState(CursorState.Repair, ActionState.Positive);
			return true;
		}

		public override void ResolveParameterBag(ParameterBag parameterBag)
		{
			// The state is reset so a newly assigned target always starts from the move step.
			_state = RepairState.Undecided;
			_targetEntity = parameterBag.TargetObject;
		}

		public override BehaviorValidation ValidateAction(ParameterBag parameterBag)
		{
			if (parameterBag == null || parameterBag.TargetObject == null)
			{
				return new BehaviorValidation(Error.InvalidTarget);
			}
			var healthy = parameterBag.TargetObject.GetComponent<Healthy>();
			// A target without Healthy, or one with zero or fewer missing hitpoints, is treated
			// like a missing target.
			if (healthy == null || healthy.MissingHitpoints <= 0)
			{
				return new BehaviorValidation(Error.InvalidTarget);
			}
			return new BehaviorValidation(Error.None);
		}

		public override bool HasCooldown()
		{
			return false;
		}

		protected override ParameterBag PopulateParameterBag(Vector2 position, RaycastHit2D[] hits, int hitCount)
		{
			for (var i = 0; i < hitCount; i++)
			{
				var entity = GetHitSelectableComponent<Entity>(hits[i]);
				if (entity == null)
				{
					continue;
				}
				// Because && binds tighter than ||, each entity kind is checked with its own rule,
				// and any other kind of Entity is skipped. The first matching hit wins.
				if (entity is Building && IsCorrectBuilding((Building) entity) || entity is Unit && IsCorrectUnit((Unit) entity))
				{
					return new ParameterBag {TargetObject = entity};
				}
			}
			return null;
		}

		public override bool Hijack(ABehavior behavior, ParameterBag parameterBag)
		{
			return _targetEntity != null && _targetEntity == parameterBag.TargetObject;
		}

		private bool IsCorrectBuilding(Building building)
		{
			var player = RequireComponent<Loyal>().Player;
			var loyal = building.GetComponent<Loyal>();
			// A building with no Loyal component cannot be judged friendly, so it is rejected.
			if (loyal == null)
			{
				return false;
			}
			return !player.IsHostile(building.GetComponent<Loyal>()) && building.GetComponent<Healthy>().MissingHitpoints > 0;
		}

		private bool IsCorrectUnit(Unit unit)
		{
			var player = RequireComponent<Loyal>().Player;
			// Only mechanical units qualify, and they must also be non-hostile and damaged.
			return unit.NatureType == UnitNatureType.Mechanical && !player.IsHostile(unit.GetComponent<Loyal>()) && unit.GetComponent<Healthy>().MissingHitpoints > 0;
		}

		private bool EnsureValidDestination()
		{
			// Requires the target to exist, be alive and still have missing hitpoints. NextStep
			// uses this before every step.
			return _targetEntity != null && _targetEntity.IsAlive && _targetEntity.GetComponent<Healthy>().MissingHitpoints > 0;
		}

		protected override void OnStart()
		{
			NextStep();
		}

		protected override void OnChildDeactivated(Workflow step, DeactivationReason reason)
		{
			// Only a failed move aborts here. A repair command ending for any reason falls through
			// to NextStep.
			if (step is MoveCommand && reason != DeactivationReason.Success)
			{
				Deactivate(reason);
				return;
			}
			NextStep();
		}

		private void MoveToTarget()
		{
			_state = RepairState.MovingToTarget;
			var target = _targetEntity.GetComponent<Placeables.Base>();
			// The target is reached within 0.25 of its position with no offset.
			var moveConfig = new ObjectConfig(target, Vector2.zero, 0.25f, MoveDestruction.Dismiss);
			if (!moveConfig.IsInRange(GetComponent<Placeables.Base>()))
			{
				SetChild(new MoveCommand(this, moveConfig));
			}
			else
			{
				// Already in range, so NextStep moves on to Repair because _state is now
				// MovingToTarget.
				NextStep();
			}
		}

		private void Repair()
		{
			_state = RepairState.Repairing;
			SetChild(new RepairCommand(this, _targetEntity));
		}

		private void EndRepair()
		{
			Deactivate(DeactivationReason.Success);
		}

		private void NextStep()
		{
			// A target left fully healed by the repair command ends the behaviour as Success.
			if (_state == RepairState.Repairing && _targetEntity != null && _targetEntity.IsAlive && _targetEntity.GetComponent<Healthy>().MissingHitpoints <= 0)
			{
				EndRepair();
				return;
			}
			// Checked before ToBeDeactivated, so a target that died, or became fully healed before
			// repairing, ends the behaviour as Fail even when a stop is already pending.
			if (!EnsureValidDestination())
			{
				Deactivate(DeactivationReason.Fail);
				return;
			}
			if (ToBeDeactivated())
			{
				return;
			}
			switch (_state)
			{
				case RepairState.Undecided:
					MoveToTarget();
					break;
				case RepairState.MovingToTarget:
					Repair();
					break;
				// This is reached when the repair command ended while the target is still alive
				// and damaged. For example, a target still missing 10 hitpoints passes both checks
				// above and still ends as Success.
				case RepairState.Repairing:
					EndRepair();
					break;
			}
		}

		public enum RepairState
		{
			Undecided,
			MovingToTarget,
			Repairing
		}
	}
}

/*
 * Turns one unit to face a target unit, a target object or a fixed direction, in that order of
 * precedence. Execution, a skip before start and a skip while in progress all perform the same
 * turn, then report start and end at once.
 */
using Assemblies.Common.Enums;
using Entities.Components;
using EventManagement.Data;
using UnityEngine;

namespace EventManagement.Flows.Expressive
{
	public class TurnFlowUnit : FlowUnit
	{
		public Direction Direction;
		public UnitFlowData TurnToUnitData;
		public GameObject TurnToObject;
		public UnitFlowData UnitData;

		protected override void OnExecute()
		{
			ExecuteTurn();
			
			Started();
			Ended();
		}

		private void ExecuteTurn()
		{
			if (TurnToUnitData == null && TurnToObject == null && Direction == Direction.None)
			{
				// no change
				return;
			}
			
			// When TurnToUnitData is set but resolves to no unit, TurnToObject is used, and
			// failing that, Direction.
			var turnToUnit = TurnToUnitData != null ? TurnToUnitData.GetUnit() : null;
			if (turnToUnit != null || TurnToObject != null)
			{
				var turnToObject = turnToUnit != null ? turnToUnit.gameObject : TurnToObject;
				// UnitData must resolve to a unit that has an Animated component.
				UnitData.GetUnit().GetComponent<Animated>().SetDirectionTowards(turnToObject.transform.position);
			}
			else
			{
				UnitData.GetUnit().GetComponent<Animated>().SetDirection(Direction);
			}
		}


		public override bool IsSkippable()
		{
			return true;
		}

		protected override void OnSkip()
		{
			ExecuteTurn();
			Started();
			Ended();
		}

		

		protected override void OnSkipInProgress()
		{
			ExecuteTurn();
			Started();
			Ended();
		}

		public override void Cleanup()
		{
		}

		public override bool IsDone()
		{
			return State == FlowUnitState.Done;
		}

		public override bool IsValid()
		{
			// Requires a facing source and a unit to turn.
			return (TurnToUnitData != null || TurnToObject != null || Direction != Direction.None) &&
			       UnitData != null;
		}
	}
}

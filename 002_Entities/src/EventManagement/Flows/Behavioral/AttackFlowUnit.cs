/*
 * Builds attack tasks against the unit held by Target. There is one task per unit from
 * UnitCollectionData and one per UnitData entry. Each task runs that unit's AttackTargetBehavior
 * with a parameter bag they all share.
 */
using System.Collections.Generic;
using System.Linq;

using AI.Behaviors.Attack;

using Entities.Units;

using EventManagement.Data;

using UnityEngine;

namespace EventManagement.Flows.Behavioral
{
	public class AttackFlowUnit : TaskFlowUnit
	{
		public UnitCollectionFlowData UnitCollectionData;
		public List<UnitFlowData> UnitData = new List<UnitFlowData>();
		public UnitFlowData Target;

		protected override List<FlowTask> GetTasks()
		{
			// GetUnitOrNull does no lookup or creation, so a Target with no set unit yields an
			// empty task list.
			var target = Target.GetUnitOrNull();
			if (target == null)
				return new List<FlowTask>();

			var pb = new global::AI.ParameterBag
				{
					TargetObject = target,
				};

			var result = new List<FlowTask>();
			if (UnitCollectionData != null)
			{
				var units = UnitCollectionData.GetUnits();
				foreach (var unit in units)
				{
					if (unit != null)
					{
						var commander = unit.GetComponent<Entities.Components.Control.Commanded>();
						result.Add(new FlowTask(new Abilities.Response.BehaviorTask(
							commander
								.GetBehavior<AttackTargetBehavior>(),
							pb),
							commander));
					}
				}
			}

			foreach (var item in UnitData)
			{
				// Without forceCreate, GetUnit can return a product prefab's Unit when no owned
				// unit matches.
				var refUnit = item.GetUnit();
				if (refUnit == null)
					continue;

				var commander = refUnit.GetComponent<Entities.Components.Control.Commanded>();
				result.Add(new FlowTask(new Abilities.Response.BehaviorTask(
					commander
						.GetBehavior<AttackTargetBehavior>(),
					pb),
					commander));
			}

			return result;
		}

		public override bool IsValid()
		{
			// Invalid when Target is null, or when a collection is given and all its units are
			// null. It is also invalid with no collection and no UnitData. An empty collection
			// passes All, so it counts as invalid too.
			if (Target == null
				|| ((UnitCollectionData != null && UnitCollectionData.GetUnits().All(unit => unit == null)
					|| (UnitData.Count == 0 && UnitCollectionData == null))))
			{
				return false;
			}

			return true;
		}
	}
}

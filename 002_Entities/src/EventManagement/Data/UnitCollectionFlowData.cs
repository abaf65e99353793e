/*
 * Holds a set of units for event flows. GetUnits joins the serialized list, the loyal units of
 * _player if one is set, and one result from each UnitFlowData entry. On Start, each listed unit
 * is given AddBehavior.
 */
using System.Collections.Generic;
using System.Linq;

using AI;
using AI.Behaviors.Configs;

using Entities;
using Entities.Components;
using Entities.Units;

using UnityEngine;

namespace EventManagement.Data
{
	public class UnitCollectionFlowData : MonoBehaviour
	{
		[SerializeField]
		private List<Unit> _units = new List<Unit>();

		[SerializeField]
		private Player _player;

		[SerializeField]
		private List<UnitFlowData> _unitData = new List<UnitFlowData>();

		[SerializeField]
		public BehaviorConfig AddBehavior;

		public List<string> UnitIdentifiers
		{
			// Null entries map to null ids, so the list keeps the same length and order as _units.
			get { return _units.Select(u => u != null ? u.Uid : null).ToList(); }
		}

		private void Start()
		{
			if (AddBehavior != null)
			{
				foreach (var unit in _units)
				{
					if (unit != null)
						EnsureBehavior(unit);
				}
			}
		}

		public List<Unit> GetUnits()
		{
			var result = _units.ToList();
			if (_player != null)
				result.AddRange(_player.GetLoyals<Unit>());

			foreach (var unitFlow in _unitData)
			{
				// GetUnit can return null or a prefab's Unit, and either is added as is.
				result.Add(unitFlow.GetUnit());
			}

			return result;
		}

		public void SetUnits(IEnumerable<Unit> units)
		{
			_units.Clear();
			_units.AddRange(units);
		}

		public void AddUnits(IEnumerable<Unit> units)
		{
			// Unlike SetUnits, which replaces the whole list, this drops null and dead entries
			// before appending.
			_units.RemoveAll(u => u == null || !u.IsAlive);
			_units.AddRange(units);
		}

		public bool IsValid()
		{
			// A collection that relies only on _player counts as invalid.
			return _units.Count > 0 || _unitData.Count > 0;
		}

		private void EnsureBehavior(Unit unit)
		{
			var collector = unit.GetComponent<AbilityCollector>();
			var meta = collector.GetAbilityMeta(AddBehavior);
			// An ability the unit lacks is created and attached; one that is already present is
			// upgraded only when it is levelable and at level 0.
			if (meta == null)
			{
				meta = new Abilities.AbilityMeta(AddBehavior) {Owner = collector};
				AddBehavior.OnAttached(collector, meta);
				return;
			}
			var levels = meta.GetAbility() as Abilities.ILevelableAbility;
			if (levels != null && meta.Level == 0)
			{
				levels.Upgrade(meta);
			}
		}
	}
}

/*
 * Each frame until it fires, gets the unit from UnitFlowData and triggers once that unit's current
 * hitpoints drop below BelowHp.
 */
using Entities;
using Entities.Components;
using Entities.Components.Bars;

using UnityEngine;

namespace EventManagement.Events
{
	public class BelowHpEvent : Event
	{
		public int BelowHp = 50;

		public Player Player;

		public EventManagement.Data.UnitFlowData UnitFlowData;

		public void Update()
		{
			if (Triggered)
				return;

			if (UnitFlowData == null)
				return;

			// Without an owned unit GetUnit returns the product's prefab, whose hitpoints are not checked.
			var unit = UnitFlowData.GetUnit();
			if (unit == null || (UnitFlowData.UnitProduct != null && unit.gameObject == UnitFlowData.UnitProduct.Prefab))
				return;

			var healthy = unit.GetComponent<Healthy>();
			if (healthy == null)
				return;

			// The test is strict: with the default of 50, exactly 50 hitpoints does not fire.
			if (healthy.CurrentHitpoints < BelowHp)
				TriggerUnityEvent();
		}
	}
}

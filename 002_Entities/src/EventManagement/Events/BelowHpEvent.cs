using Entities;
using Entities.Components;
using Entities.Components.Bars;

using UnityEngine;

namespace EventManagement.Events
{
	/// <summary>
	/// Fires once when the referenced unit's current hitpoints fall under BelowHp, which is 50
	/// unless changed.
	/// </summary>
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

			if (UnitFlowData.GetUnit().GetComponent<Healthy>().CurrentHitpoints < BelowHp)
				TriggerUnityEvent();
		}
	}
}

/*
 * Fires when a 2D trigger collider is entered by an entity that Player owns, or by the unit
 * UnitFlowData resolves to. It posts a notification named Key, with itself as sender, and then
 * runs the base trigger.
 */
using UnityEngine;

using Entities.Components;
using Entities.Units;
using Entities;

namespace EventManagement.Events
{
	public class CollisionEvent : Event
	{
		[SerializeField]
		public string Key;

		public Player Player;

		public EventManagement.Data.UnitFlowData UnitFlowData;

		public void OnTriggerEnter2D(Collider2D other)
		{
			// Triggered stays set after the first firing, so later entries are ignored.
			if (Triggered)
				return;

			if (Player != null && other.GetComponent<Loyal>() != null && Player.IsOwned(other.GetComponent<Loyal>()))
			{
				Services.NotificationCenter.Event.PostNotification(Key, this);
				TriggerUnityEvent();
			}

			// This check is skipped when the Player check already fired, so one entry sends the
			// notification once.
			else if (UnitFlowData != null && other.GetComponent<Unit>() == UnitFlowData.GetUnit())
			{
				Services.NotificationCenter.Event.PostNotification(Key, this);
				TriggerUnityEvent();
			}
		}

		protected void OnDrawGizmos()
		{
			// The gizmo is drawn only when the collider is a CircleCollider2D.
			var collider = GetComponent<CircleCollider2D>();
			if (collider != null)
				Gizmos.DrawWireSphere(collider.transform.position, collider.radius);
		}
	}
}

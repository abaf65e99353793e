/*
 * About once a second, scans the corpse layer within Radius for a corpse of the Victim product. At
 * the first match it returns that corpse to the pool and fires.
 */
using Utils;

using Configuration.Product;

using Services;

using UnityEngine;

namespace EventManagement.Events
{
	public class KillCollectorEvent : Event
	{
		public Product Victim;
		public float Radius;

		private float _nextCheckTimestamp;
		/// <summary>
		/// The scan fills at most five colliders, and any further corpses in range are not seen.
		/// </summary>
		private readonly Collider2D[] _corpses = new Collider2D[5];

		private void Update()
		{
			if (Triggered)
				return;

			if (Time.time < _nextCheckTimestamp)
				return;

			// A check lands 1.1 to 1.3 seconds after the previous one.
			_nextCheckTimestamp = Time.time + 1 + Random.Range(0.1f, 0.3f);

			var count = Physics2D.OverlapCircleNonAlloc(transform.position, Radius, _corpses, 1 << LayerMaskUtils.CorpseLayer());

			for (var i = 0; i < count; i++)
			{
				var corpse = _corpses[i].GetComponent<Corpse>();
				if (corpse != null && corpse.ProductId == Victim.ID)
				{
					corpse.ReturnToPool();
					TriggerUnityEvent();
					break;
				}
			}
		}

		private void OnDrawGizmos()
		{
			Gizmos.DrawWireSphere(transform.position, Radius);
		}
	}
}

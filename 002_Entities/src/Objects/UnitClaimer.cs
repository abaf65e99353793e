/*
 * Hands units from one player to another when they stand inside a radius. Every second, a
 * coroutine scans entity colliders in the circle. Each entity must be owned by _originalOwner,
 * match the optional product label, and be at full health. It is then given to _newOwner and
 * optionally loses a modifier. The check reschedules itself at the end of each pass, so it repeats
 * for the component's lifetime.
 */
using System.Collections;
using Configuration.Product;
using Entities.Components;
using Entities.Components.Bars;
using Utils;
using Modifiers;
using UnityEngine;
using UnityEngine.Events;

namespace Objects
{
	public class UnitClaimer : MonoBehaviour
	{
		[SerializeField] private Player _originalOwner;
		[SerializeField] private Player _newOwner;
		[SerializeField] private UnitProduct _productFilter;
		[SerializeField] private float _radius;
		[SerializeField] private ModifierConfig _removeModifierOnClaim;

		/// <summary>
		/// Reused hit buffer. OverlapCircleNonAlloc fills at most 15 colliders per scan, so any
		/// further entities are picked up only on a later pass if they are still in range.
		/// </summary>
		private readonly Collider2D[] _inRangeHits = new Collider2D[15];
		
		protected void Start()
		{
			StartCoroutine(WaitSeconds(1, CheckUnitsToClaim));
		}

		private void CheckUnitsToClaim()
		{
			// Without both players set, the method returns before rescheduling, so the scan loop
			// stops for good.
			if (_originalOwner == null || _newOwner == null) {
				return;
			}
			
			int hits = Physics2D.OverlapCircleNonAlloc(transform.position, _radius, _inRangeHits, MaskExtensions.GetMask(Mask.Entity));
			for (int i = 0; i < hits; i++) {
				Entities.Entity entity = _inRangeHits[i].GetComponent<Entities.Entity>();
				if (entity == null) {
					continue;
				}
				//No unit owner
				Loyal loyal = entity.GetComponent<Loyal>();
				// Skips entities with no Loyal, entities not owned by _originalOwner, and, when a
				// product filter is set, entities whose Name differs from the product's Label.
				if (loyal == null || !_originalOwner.IsOwned(loyal) || _productFilter != null && entity.Name != _productFilter.Label) {
					continue;
				}
				//Has dead unit
				Healthy healthy = loyal.GetComponent<Healthy>();
				// Only units with zero missing hitpoints, that is full health, are claimed.
				// Damaged units are rechecked on the next pass.
				if (healthy == null || healthy.MissingHitpoints != 0) {
					continue;
				}
				
				//Set revealed unit to true owner
				loyal.SetPlayer(_newOwner);
				// The new owner is already set at this point. A missing modifier config only skips
				// the modifier removal.
				if (_removeModifierOnClaim == null) {
					continue;
				}

				Modifiable modifiable = loyal.GetComponent<Modifiable>();
				if (modifiable != null) {
					modifiable.RemoveModifier(_removeModifierOnClaim);
				}
			}
			
			StartCoroutine(WaitSeconds(1, CheckUnitsToClaim));
		}
		
		private IEnumerator WaitSeconds(float seconds, UnityAction action) {
			yield return new WaitForSeconds(seconds);
			action();
		}
		
		private void OnDrawGizmos()
		{
			Gizmos.color = Color.green;
			Gizmos.DrawWireSphere(transform.position, _radius);
		}
	}
}

/*
 * Destroys every active entity whose collider overlaps a circle around a placeholder, using the
 * layer mask, then reports start and end at once. Entities are skipped when they are excluded
 * units or, if a player is set, not owned by that player.
 */
using System.Collections.Generic;
using System.Linq;
using Entities;
using Entities.Units;
using EventManagement.Data;
using UnityEngine;
using Utils;

namespace EventManagement.Flows.Expressive
{
	public class RemoveAllFlowUnit : FlowUnit
	{
		[SerializeField, Tooltip("Exclude units from removal")] private List<UnitFlowData> _excludeUnitData;
		[SerializeField, Tooltip("Only affect units of this plauer")] private Player _player;
		[SerializeField, Tooltip("Origin of ray cast")] private FlowPlaceholder _raycastOrigin;
		[SerializeField, Tooltip("Radius of ray cast")] private float _raycastRadius;
		[SerializeField, Tooltip("Mask for ray cast")] private Mask _mask = Mask.GroundOrAirUnit;

		protected override void OnExecute()
		{
			// If the origin is missing or the radius is zero or negative, nothing is removed, but
			// the unit still ends below.
			if (_raycastOrigin != null && _raycastRadius > 0) {
				// Exclusion entries that resolve to no unit are dropped, so they never match.
				var excludeUnits = _excludeUnitData.Select(ud => ud.GetUnit()).Where(u => u != null).ToList();
				foreach (var col in Physics2D.OverlapCircleAll(_raycastOrigin.transform.position, _raycastRadius, _mask.GetMask())) {
					var entity = col.GetComponent<Entity>();
					if (entity == null || !entity.gameObject.activeInHierarchy) {
						continue;
					}
					
					var unit = entity as Unit;
					// Only entities that are units can be excluded; other entity types pass this
					// check.
					if (unit != null && excludeUnits.Contains(unit)) {
						continue;
					}
					
					// Ownership is judged from the entity's Loyal component.
					if (_player != null && !_player.IsOwned(entity.GetComponent<Entities.Components.Loyal>())) {
						continue;
					}
					
					Destroy(entity.gameObject);
				}	
			}
			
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
			return _raycastOrigin != null && _raycastRadius > 0;
		}
	}
}

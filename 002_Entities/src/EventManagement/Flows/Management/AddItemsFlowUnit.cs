/*
 * Adds configured items to a unit's Backpacker and can first drop the items the unit already
 * holds. When empty slots are short, it first drops droppable items onto free spots in a ring
 * around a placeholder. Ring positions are computed once, and each successful drop consumes one.
 */
using System.Collections.Generic;
using System.Linq;
using Entities.Components;
using Entities.Units;
using EventManagement.Data;
using Inventory;
using Inventory.Configs;
using Maps;
using Placeables;
using UnityEngine;
using Utils;

namespace EventManagement.Flows.Management
{
	public class AddItemsFlowUnit : FlowUnit
	{
		[SerializeField] private UnitFlowData _unitData;
		[SerializeField] private List<ItemConfig> _items = new List<ItemConfig>();
		[SerializeField] private bool _ignoreIfAlreadyHas = true;
		[SerializeField] private FlowPlaceholder _offloadPlaceholder;
		[SerializeField] private float _distance = 0.5f;
		
		protected override void OnExecute()
		{
			var unit = _unitData != null ? _unitData.GetUnit() : null;
			var backpacker = unit != null ? unit.GetComponent<Backpacker>() : null;
			if (backpacker != null && _ignoreIfAlreadyHas)
			{
				// This edits the configured list itself, so removed items stay removed if the unit
				// runs again.
				_items.RemoveAll(i => backpacker.HasItem(i));
			}
			// Nothing is added unless there are between one and six items to give.
			if (backpacker != null && _offloadPlaceholder != null && _items.Count > 0 && _items.Count <= 6)
			{
				var circlePositions = GetPositionOnCircle( 0.3f, _offloadPlaceholder.transform.position, _distance, 0);
				// Drops the last droppable item each round until enough slots are empty or nothing
				// droppable remains.
				while (backpacker.GetEmptySlotCount() < _items.Count )
				{
					if (!backpacker.Items.Any(i => i.ItemConfig.CanDrop))
					{
						break;
					}
					var usedPosition = DropItem(backpacker, circlePositions);
					// A failed drop returns Vector2.zero, so this removes only zero entries.
					circlePositions.RemoveAll(p => p == usedPosition);
				}

				foreach (var item in _items)
				{
					backpacker.Add(item.CreateItem(), -1);
				}
			}
		
			Started();
			Ended();
		}

		private Vector2 DropItem(Backpacker backpacker, List<Vector2> circlePositions)
		{
			// Picks the last droppable item in the backpack.
			var item = backpacker.Items.LastOrDefault(i => i.ItemConfig.CanDrop);
			var dropPosition = Vector2.zero;
			backpacker.Drop(item, placeable =>
			{
				dropPosition = circlePositions
					.FirstOrDefault(p => placeable.GetComponent<Placeables.Base>().FitsOnPosition(p, Mask.Item.GetMask()));
				// Vector2.zero doubles as "no fitting position", in which case the item is not
				// placed on the map.
				if (dropPosition != Vector2.zero)
				{
					Map.Default.Place(placeable, dropPosition);
				}
			});
				
			return dropPosition;
		}
		
		/// <summary>
		/// Radius = size + max(0.1, distance), and the step angle is Rad2Deg·sin(size/radius). For
		/// size 0.3 and distance 0.5: radius 0.8, step about 21°, 18 points. Angles run −21°, +42°,
		/// −63°, and so on from +y, with positive angles toward +x.
		/// </summary>
		private static List<Vector2> GetPositionOnCircle(float size, Vector2 center, float distance, float fromAngle)
		{
			var circlePositions = new List<Vector2>();
			var angleCount = 0;
			var offset = 1;
			var circleMaxDistance = size + Mathf.Max(0.1f, distance);
			var sectionAngle = Mathf.Rad2Deg * Mathf.Sin(size / circleMaxDistance);
			while (angleCount < 360f / sectionAngle)
			{
				offset *= -1;
				angleCount++;
				var angleInRadian = (fromAngle + angleCount * sectionAngle * offset) * Mathf.Deg2Rad;
				var circlePosition = new Vector2(center.x + circleMaxDistance * Mathf.Sin(angleInRadian), center.y + circleMaxDistance * Mathf.Cos(angleInRadian));
				circlePositions.Add(circlePosition);
			}
			return circlePositions;
		}
		public override void Cleanup()
		{
		}

		public override bool IsDone()
		{
			// Counts as done in every state except Processing, including before it has been
			// triggered.
			return State != FlowUnitState.Processing;
		}

		public override bool IsValid()
		{
			return _unitData != null && _items.Count > 0 && _offloadPlaceholder != null;
		}
	}
}

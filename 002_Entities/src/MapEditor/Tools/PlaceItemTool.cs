/*
 * Places and removes item pickups described by an ItemConfig, with a cursor that shows the
 * prefab's sprite. A left click replaces any pickable items under each brush position with a new
 * instance of the item prefab, and any other button only removes them. Removal finds colliders
 * within a radius taken from the prefab's collision soft distance, which defaults to 0.3, and
 * deletes those whose object has a Pickable component.
 */
using Inventory.Configs;
using MapEditor.Cursor;
using MapEditor.PositionCalculation;
using Maps;
using Placeables.Components;
using UnityEngine;

namespace MapEditor.Tools
{
	public class PlaceItemTool : AEditorTool
	{
		private readonly SpriteEditorCursor _cursor;
		private readonly ItemConfig _itemConfig;
		private readonly IEditorBrushCalculator _pointCalculator = new EditorPassPointBrushCalculator();
		/// <summary>
		/// Reused for every overlap query; at most 20 colliders are returned per query and any
		/// beyond that are not seen.
		/// </summary>
		private readonly Collider2D[] _rayCastColliders = new Collider2D[20];
		
		public PlaceItemTool(ItemConfig itemConfig)
		{
			_itemConfig = itemConfig;
			_cursor = new SpriteEditorCursor(GetSprite(), Vector2.one);
			_cursor.SetBrushCalculator(_pointCalculator);
		}

		public override string Name => "Place object";

		public ItemConfig ItemConfig => _itemConfig;

		public override void Activate()
		{
			_cursor?.Activate();
		}

		public override void Deactivate()
		{
			_cursor?.Deactivate();
		}

		public override void OnMouseMove(Vector2 position)
		{
			_cursor?.OnMouseMove(position);
		}

		public override void OnMouseButtonUp(short button, Vector2 position)
		{
			// Called on every release, before either placement or removal.
			_cursor?.OnMouseDragOver();
			
			if (button == 0)
			{
				foreach (Vector2 point in _pointCalculator.CalculatePositions(position))
				{
					PutItemOnPosition(point);
				}
			}
			else
			{
				foreach (Vector2 point in _pointCalculator.CalculatePositions(position))
				{
					DeleteItemOnPosition(point);
				}
			}
		}

		private void PutItemOnPosition(Vector2 place)
		{
			// Clearing first means repeated clicks on the same spot replace the item instead of
			// stacking copies.
			DeleteItemOnPosition(place);

			Placeable p = Object.Instantiate(_itemConfig.ItemPrefab).GetComponent<Placeable>();
			// Uses the prefab's name, which drops the "(Clone)" suffix Unity adds to instantiated
			// objects.
			p.name = _itemConfig.ItemPrefab.name;
			Map.Default.Place(p, place);
		}

		private void DeleteItemOnPosition(Vector2 place)
		{
			int numColliders = Physics2D.OverlapCircleNonAlloc(place, GetRadius(), _rayCastColliders);
			for (int i = 0; i < numColliders; ++i)
			{
				Pickable pickable = _rayCastColliders[i].GetComponent<Pickable>();
				if (pickable != null)
				{
					Map.Default.Delete(pickable.GetComponent<Placeable>());
				}
			}
		}
		
		private Sprite GetSprite()
		{
			if (_itemConfig == null) return null;

			SpriteRenderer spriteRenderer = _itemConfig.ItemPrefab.GetComponent<SpriteRenderer>();
			return spriteRenderer != null ? spriteRenderer.sprite : null;
		}
		
		private float GetRadius()
		{
			// Falls back to 0.3 when there is no config or the prefab has no Base component.
			float p = 0.3f;
			Placeables.Base pp = _itemConfig != null ? _itemConfig.ItemPrefab.GetComponent<Placeables.Base>() : null;
			if (pp != null)
			{
				p = pp.CollisionSoftDistance();
			}
			return p;
		}
	}
}

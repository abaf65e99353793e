/*
 * Places building prefabs through PlaceObjectTool, snapping them to the grid size read from the
 * prefab's GridConfined component. Before placement it assigns the given player to any building
 * that has a Loyal component.
 */
using Entities.Components;
using MapEditor.PositionCalculation;
using Placeables;
using UnityEngine;

namespace MapEditor.Tools
{
	public class PlaceBuildingTool : PlaceObjectTool
	{
		private readonly Player _player;
		
		public PlaceBuildingTool(GameObject prefab, Player player) : base(prefab)
		{
			_player = player;
			// The prefab is expected to carry GridConfined, because its size is read here with no
			// null check.
			GridConfined gridConfined = prefab.GetComponent<GridConfined>();
			SetPointCalculator(new EditorGridConfinedPointCalculator(gridConfined.Size.GetSize()));
		}

		public override string Name => "Place building";

		protected override void OnBeforePlace(Placeable placeable, Vector2 place)
		{
			Loyal loyal = placeable.GetComponent<Loyal>();
			if (loyal != null)
			{
				loyal.SetPlayer(_player);
			}
		}

		protected override void OnBeforeDelete(Placeable placeable)
		{
		}

		protected override float GetRadius()
		{
			// Shrinks the base radius by a fifth; for example, a base of 1.0 becomes 0.8.
			return base.GetRadius() * 0.8f;
		}
	}
}

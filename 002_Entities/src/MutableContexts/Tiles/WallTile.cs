/*
 * Draws wall tiles on the Land sorting layer. After the base SetData, it rebuilds both polygon
 * colliders from the physics shape of the first non-null sprite. Sort order is taken from world
 * position and elevation instead of the base fixed formula.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Utils;

namespace MutableContexts.Tiles {
	[RequireComponent(typeof(PolygonCollider2D))]
	public class WallTile : Tile {
		[SerializeField] private PolygonCollider2D _collider2D;
		[SerializeField] private PolygonCollider2D _sbCollider2D;

		protected void Start() {
			UpdateSortingOrder();
		}

		protected override string SortingLayerName => RenderingLayer.Land.SortingLayerName();

		public override void SetData(List<TileData> tileDatas, Sprite decoration, bool randomDecorationOffset) {
			base.SetData(tileDatas, decoration, randomDecorationOffset);

			var physicShape = new List<Vector2>();
			// If every sprite is null, both colliders get an empty point array.
			var tileData = tileDatas.Where(x => x.Sprite != null).ToArray();
			if (tileData.Any()) {
				tileData[0].Sprite.GetPhysicsShape(0, physicShape);
			}

			_collider2D.points = physicShape.ToArray();
			_sbCollider2D.points = _collider2D.points;
		}

		public override void UpdateSortingOrder() {
			CalculateElevation();

			var renderer = GetComponent<SpriteRenderer>();

			if (renderer != null) {
				// Higher y draws earlier and higher x draws later, and each elevation step adds
				// 600; for example, position (2, 3), bounds (1, 2) and zero offset and elevation
				// give -500 + 25 = -475, then 23525.
				renderer.sortingOrder =
					(int)(-(transform.position.y - (renderer.bounds.size.y * 0.25)) * 200d
					      + ((transform.position.x + (renderer.bounds.size.x / 2)) * 10 + SortingOffset +
					         (Elevation * 600)))
					+ 24000;

				renderer.sortingLayerName = SortingLayerName;
			}
		}

		protected override void CalculateElevation() {
			base.CalculateElevation();
			// Walls sort one elevation step lower than the base calculation gives.
			Elevation--;
		}
	}
}

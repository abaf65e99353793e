using System.Collections.Generic;
using Maps;
using Placeables;
using UnityEngine;

namespace Objects
{
	/// <summary>
	/// Rebuilds the polygon colliders from the sprite's physics shapes whenever sorting is updated.
	/// </summary>
	public class Ramp : Placeable
	{
		public override int UpdateSortingOrder() {
			List<Vector2> points = new List<Vector2>();

			SpriteRenderer spriteRenderer = GetComponent<SpriteRenderer>();
			PolygonCollider2D[] polygonCollider2Ds = GetComponents<PolygonCollider2D>();
			
			//Every sprite has its own shapes, lets go through them and fill our collider counterparts
			for (int i = 0; i < spriteRenderer.sprite.GetPhysicsShapeCount(); i++) {
				spriteRenderer.sprite.GetPhysicsShape(i, points);

				//Break if there are no more colliders left to set shapes on
				if (polygonCollider2Ds.Length <= i) {
					break;
				}

				//Flip the shape if required
				if (spriteRenderer.flipX) {
					// Mirrors x about the local origin to match a flipped sprite.
					for (int j = 0; j < points.Count; j++) {
						points[j] = new Vector2(points[j].x * -1, points[j].y);
					}
				}
				
				polygonCollider2Ds[i].points = points.ToArray();
				points.Clear();
			}

			return base.UpdateSortingOrder();
		}
	}
}

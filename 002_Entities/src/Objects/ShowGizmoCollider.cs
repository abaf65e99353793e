/*
 * When selected in the editor, draws a solid red sphere sized to the object's CircleCollider2D
 * radius.
 */
using Placeables;
using UnityEngine;

namespace Objects
{
	public class ShowGizmoCollider : Placeable
	{
		private void OnDrawGizmosSelected()
		{
			Gizmos.color = Color.red;
			Gizmos.DrawSphere(transform.position, GetComponent<CircleCollider2D>().radius);
		}
	}
}

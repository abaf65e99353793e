/*
 * Marks a scene position for flow units and draws it as a small cyan editor sphere.
 */
using UnityEngine;

namespace EventManagement.Flows
{
	public class FlowPlaceholder : MonoBehaviour
	{
		void OnDrawGizmos() {
			Gizmos.color = Color.cyan;
			Gizmos.DrawSphere(transform.position, 0.25f);
		}
	}  
}

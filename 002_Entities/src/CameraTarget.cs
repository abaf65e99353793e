/*
 * Keeps this object's transform turned toward m_TargetOffset, in play and edit mode.
 */
using UnityEngine;

[ExecuteInEditMode]
public class CameraTarget : MonoBehaviour {

	public Transform m_TargetOffset;

	void LateUpdate () {
		transform.LookAt(m_TargetOffset);
	}
}

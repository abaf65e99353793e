/*
 * Serializable settings for one effect: a time in seconds, the effect GameObject, a transform with
 * unit scale by default, sorting overrides and editor foldout states.
 */
using UnityEngine;

[System.Serializable]
public class EffectData
{
	public float 	m_fTimeSec = 0.0f;
	public GameObject m_goEffect = null;

	// Editor data
	public bool 	m_bFoldoutOpen = true;
	public bool 	m_bTransformFoldout = true;

	public Vector3	m_goPos = new Vector3(0, 0, 0);
	public Vector3	m_goRotation = new Vector3(0, 0, 0);
	public Vector3	m_goScale = new Vector3(1, 1, 1);

	// Sorting override for particle FX
	public int 	m_SortingLayerID;
	public int 	m_SortingOrder;
	public bool m_bSortingFoldout = true;
}

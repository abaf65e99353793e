/*
 * Scrolls its RectTransform upward at 40 units per second, scaled by frame time so the speed does
 * not depend on frame rate.
 */
using UnityEngine;

namespace Briefing
{
	public class BriefingText : MonoBehaviour
	{
		private RectTransform _rt;
		public void Start()
		{
			_rt = GetComponent<RectTransform>();
		}

		public void Update()
		{
			var pos = _rt.position;
			_rt.position = new Vector3(pos.x, pos.y + (Time.deltaTime * 40.0f), pos.z);
		}
	}
}

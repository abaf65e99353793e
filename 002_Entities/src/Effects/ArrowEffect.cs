/*
 * Marker effect that bobs up and down around an offset and is shown or hidden by toggling its
 * object; playing, scaling and rotating do nothing.
 */
using UnityEngine;

namespace Effects
{
	public class ArrowEffect : Effect
	{
		public bool AutoReturn = false;
		public bool Continous = false;
		public Vector2 Offset = Vector2.zero;

		private Vector3 _offsetPosition = Vector3.zero;
		public bool Test = false;

		public override bool Autoreturns
		{
			get { return AutoReturn; }
		}

		public override void Play()
		{
		}

		public override void Place(EffectInput input)
		{
		}

		public override void Resume()
		{
		}

		public void Update()
		{
			// Local height follows sin(5t)/5, a swing of 0.2 units either way.
			transform.localPosition = new Vector3(0, Mathf.Sin(Time.timeSinceLevelLoad * 5) / 5, 0) + (Vector3)Offset;
		}

		public override void Place(Vector2 position, bool objectBound)
		{
			transform.position = position + Offset;
		}

		public override void Show()
		{
			gameObject.SetActive(true);
		}

		public override void Hide()
		{
			gameObject.SetActive(false);
		}

		public override void Scale(Vector3 size)
		{
		}

		public override void Rotate(float angle)
		{
		}

		public override void OffsetBy(Vector3 offset)
		{
			// The previous offset is removed before the new one is added, so repeated calls do not
			// accumulate.
			transform.position = transform.position - _offsetPosition;
			_offsetPosition = offset;
			transform.position = transform.position + _offsetPosition;
		}


	}
}

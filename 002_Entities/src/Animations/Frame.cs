/*
 * One sprite with how long it is shown; the constructor's delay argument is stored as Duration.
 */
using UnityEngine;

namespace Animations
{
	[System.Serializable]
	public class Frame
	{
		public Sprite Sprite;
		public float Duration;

		public Frame(Sprite sprite, float delay)
		{
			this.Sprite = sprite;
			this.Duration = delay;
		}

		public float GetDuration()
		{
			return this.Duration;
		}

		public Sprite GetSprite()
		{
			return this.Sprite;
		}
	}
}

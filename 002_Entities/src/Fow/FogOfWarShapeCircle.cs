/*
 * Circular shape with an inner radius; GetFalloff gives 0 inside it, else normdist's 0–255
 * position from Radius toward 1.
 */
using UnityEngine;

namespace Fow
{
	public class FogOfWarShapeCircle : FogOfWarShape
	{
		public readonly float InnerRadius;
		
        public FogOfWarShapeCircle(float innerRadius)
        {
            InnerRadius = innerRadius;
        }

		public byte GetFalloff(float normdist)
		{
			if (normdist < InnerRadius) return 0;
			return (byte)(Mathf.InverseLerp(Radius, 1, normdist) * 255);
		}
	}
}

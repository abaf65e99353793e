/*
 * A float range attribute with a min and a max. Modifiers apply to each bound separately, and a
 * random roll between the modified bounds is rounded up to an int.
 */
namespace Entities.Attributes
{
    using System;
    using UnityEngine;
	using UnityEngine.Serialization;

    [Serializable]
    public class RangedAttribute : Attribute
    {
        /// <summary>
        /// A single shared mutable instance; any change to it affects every user.
        /// </summary>
        public static readonly RangedAttribute Zero = new RangedAttribute(0f, 0f);
        [SerializeField]
        private float Max;
        [SerializeField]
        private float Min;

        protected RangedAttribute(float min, float max)
        {
            this.Min = min;
            this.Max = max;
        }

        protected RangedAttribute(RangedAttribute attribute)
        {
            this.Min = attribute.Min;
            this.Max = attribute.Max;
        }

        public override void ApplyModifierPermanently(AbsoluteRelativeFloat modifier)
        {
            // Absolute is added to both bounds and Relative scales each bound by itself, so 10 to
            // 20 with (2, 0.1) becomes 13 to 24.
            this.Min += modifier.Absolute + (modifier.Relative * this.GetUnmodifiedMin());
            this.Max += modifier.Absolute + (modifier.Relative * this.GetUnmodifiedMax());
            this.ClearCache();
        }

        public float GetModifiedMax()
        {
            // The modification is computed from each bound on its own, so a relative modifier
            // widens the range proportionally.
            return (this.Max + this.GetModificationForValue(this.Max));
        }

        public float GetModifiedMin()
        {
            return (this.Min + this.GetModificationForValue(this.Min));
        }

        public int GetRandomValue()
        {
            // Rounding up maps a roll between 4.2 and 7.5 to a result from 5 to 8.
            return Mathf.CeilToInt(UnityEngine.Random.Range(this.GetModifiedMin(), this.GetModifiedMax()));
        }

        public float GetUnmodifiedMax()
        {
            return this.Max;
        }

        public float GetUnmodifiedMin()
        {
            return this.Min;
        }

        public override void Reset()
        {
            this.Min = 0f;
            this.Max = 0f;
        }

        public float ModifiedAverage
        {
            get
            {
                // Averages the modified bounds: 4 to 8 with +2 absolute gives 7.
                return ((this.GetModifiedMin() + this.GetModifiedMax()) / 2f);
            }
        }

        public float UnmodifiedAverage
        {
            get
            {
                return ((this.Min + this.Max) / 2f);
            }
        }
    }
}

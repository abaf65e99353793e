/*
 * An integer attribute with a current value and a maximum, where modifiers affect only the
 * maximum. The current value is clamped to the range 0 to the modified maximum when it is changed
 * and when it is read. FormerlySerializedAs keeps data saved under the older field names loadable.
 */
namespace Entities.Attributes
{
    using System;
    using UnityEngine;
	using UnityEngine.Serialization;

    [Serializable]
    public class LimitedAttribute : Attribute
    {
        [SerializeField, FormerlySerializedAs("Value")]
        private int _value;

        [SerializeField, FormerlySerializedAs("Max")]
        private int _max;

        public LimitedAttribute(int max, int value)
        {
            this._value = value;
            this._max = max;
        }

        protected LimitedAttribute(LimitedAttribute attribute)
        {
            this._max = attribute._max;
            this._value = attribute._value;
        }

        public override void ApplyModifierPermanently(AbsoluteRelativeFloat modifier)
        {
            // Folded permanently into the base max and truncated: +5 and +10% on a max of 100
            // gives 115.
            this._max += (int) (modifier.Absolute + (modifier.Relative * this.GetUnmodifiedMax()));
            this.ClearCache();
        }

        public void ChangeValue(int value, bool absolute = false)
        {
            if (absolute)
            {
                this._value = value;
            }
            else
            {
                this._value += value;
            }
            // Clamped after every change: 90 + 30 with a modified max of 110 stores 110, and a
            // large negative change stores 0.
            this._value = Mathf.Clamp(this._value, 0, this.GetModifiedMax());
        }

        public int GetModifiedMax()
        {
            // Math.Round defaults to banker's rounding, so a summed modification of 0.5 adds 0 and
            // 1.5 adds 2.
            return (this._max + ((int) Math.Round((double) this.GetModificationForValue((float) this._max))));
        }

        public int GetUnmodifiedMax()
        {
            return this._max;
        }

        public override void Reset()
        {
            // Only base values are zeroed; modifiers stay.
            this._max = 0;
            this._value = 0;
        }

        public void SetMax(int value)
        {
            // Sets the base max without clamping the stored value; reads through Value still clamp
            // it.
            this._max = value;
        }

        public bool IsMax
        {
            get
            {
                return (Math.Abs((double) (this._value - this.GetModifiedMax())) < 0.01);
            }
        }

        public float Ratio
        {
            get
            {
                int modifiedMax = this.GetModifiedMax();
                if (modifiedMax != 0)
                {
                    // Uses the raw stored value rather than the clamped Value, so after SetMax
                    // lowers the max the ratio can exceed 1.
                    return (((float) this._value) / ((float) modifiedMax));
                }
                return 0f;
            }
        }

        public int Value
        {
            get
            {
                return Mathf.Clamp(this._value, 0, this.GetModifiedMax());
            }
        }
    }
}

/*
 * A single float attribute whose base value can be changed permanently by ApplyModifierPermanently
 * or set directly. GetModifiedValue adds the summed effect of the listed modifiers on top, so base
 * 10 with modifier (2, 0.5) gives 10 + 2 + 5 = 17.
 */
namespace Entities.Attributes
{
    using System;
    using UnityEngine;
	using UnityEngine.Serialization;

    [Serializable]
    public class SingleAttribute : Attribute
    {
        public static readonly SingleAttribute Zero = new SingleAttribute(0f);
        [SerializeField, FormerlySerializedAs("Value")]
        private float _value;

        public SingleAttribute(float value)
        {
            this._value = value;
        }

        protected SingleAttribute(SingleAttribute attribute)
        {
            this._value = attribute._value;
        }

        public override void ApplyModifierPermanently(AbsoluteRelativeFloat modifier)
        {
            // Relative scales the current base, so 10 with (1, 0.2) becomes 13.
            this._value += modifier.Absolute + (modifier.Relative * this.GetUnmodifiedValue());
            this.ClearCache();
        }

        public float GetModifiedValue()
        {
            return (this._value + this.GetModificationForValue(this._value));
        }

        public float GetUnmodifiedValue()
        {
            return this._value;
        }

        public override void Reset()
        {
            // Only the base value is zeroed; the modifier list is kept.
            this._value = 0f;
        }

        public void SetValue(float newValue)
        {
            this._value = newValue;
        }
    }
}

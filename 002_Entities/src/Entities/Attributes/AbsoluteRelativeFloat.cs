/*
 * A serializable pair of an absolute amount and a relative factor, used as a modifier: consumers
 * in this code add Absolute plus Relative times a base value. Both fields are set only by the
 * constructor or by serialization, and the multiply operator scales both parts, so (5, 0.1) * 3
 * gives (15, 0.3).
 */
namespace Entities.Attributes
{
    using System;
    using JetBrains.Annotations;
    using UnityEngine;

    [Serializable]
    public class AbsoluteRelativeFloat
    {
        [SerializeField, UsedImplicitlyAttribute]
        private float _absolute;
        [SerializeField, UsedImplicitlyAttribute]
        private float _relative;

        public AbsoluteRelativeFloat(float absolute, float relative)
        {
            this._absolute = absolute;
            this._relative = relative;
        }

        public float Absolute
        {
            get
            {
                return this._absolute;
            }
        }

        public bool IsNonZero
        {
            get
            {
                // False only when both parts are exactly zero; absolute values are summed, so (-2,
                // 2) still counts as non-zero.
                return (Math.Abs(this._absolute) + Math.Abs(this._relative)) > 0.0;
            }
        }

        public float Relative
        {
            get
            {
                return this._relative;
            }
        }

        public static AbsoluteRelativeFloat operator *(AbsoluteRelativeFloat arf, int i)
        {
            return new AbsoluteRelativeFloat(arf.Absolute * i, arf.Relative * i);
        }
    }
}

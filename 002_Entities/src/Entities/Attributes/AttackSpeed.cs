/*
 * Single-valued attack speed attribute holding a float base value.
 */
namespace Entities.Attributes
{
    using System;

    [Serializable]
    public class AttackSpeed : SingleAttribute
    {
        public AttackSpeed(float value) : base(value)
        {
        }
    }
}

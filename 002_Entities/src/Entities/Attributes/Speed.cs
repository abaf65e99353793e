/*
 * Single-valued speed attribute; the copy constructor copies only the base value, not modifiers.
 */
namespace Entities.Attributes
{
    using System;

    [Serializable]
    public class Speed : SingleAttribute
    {
        public Speed(float value) : base(value)
        {
        }

        public Speed(SingleAttribute attribute) : base(attribute)
        {
        }
    }
}

/*
 * Single-valued armor attribute; the copy constructor copies only the base value, not modifiers.
 */
namespace Entities.Attributes
{
    using System;

    [Serializable]
    public class Armor : SingleAttribute
    {
        public Armor(int value) : base((float) value)
        {
        }

        public Armor(SingleAttribute attribute) : base(attribute)
        {
        }
    }
}

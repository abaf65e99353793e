/*
 * Single-valued sight attribute; the copy constructor copies only the base value, not modifiers.
 */
namespace Entities.Attributes
{
    using System;

    [Serializable]
    public class Sight : SingleAttribute
    {
        public Sight(int value) : base((float) value)
        {
        }

        public Sight(SingleAttribute attribute) : base(attribute)
        {
        }
    }
}

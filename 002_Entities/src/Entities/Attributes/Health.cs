/*
 * Limited health attribute with a maximum and a current value; the copy constructor copies both.
 */
namespace Entities.Attributes
{
    using System;

    [Serializable]
    public class Health : LimitedAttribute
    {
        public Health(int max, int value) : base(max, value)
        {
        }

        public Health(LimitedAttribute attribute) : base(attribute)
        {
        }
    }
}

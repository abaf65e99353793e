/*
 * Limited energy attribute with a maximum and a current value; the copy constructor copies both.
 */
namespace Entities.Attributes
{
    using System;

    [Serializable]
    public class Energy : LimitedAttribute
    {
        public Energy(int max, int value) : base(max, value)
        {
        }

        public Energy(LimitedAttribute attribute) : base(attribute)
        {
        }
    }
}

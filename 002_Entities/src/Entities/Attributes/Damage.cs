/*
 * Damage range attribute; integer min and max become float bounds.
 */
namespace Entities.Attributes
{
    using System;

    [Serializable]
    public class Damage : RangedAttribute
    {
        public Damage(int min, int max) : base((float) min, (float) max)
        {
        }
    }
}

/*
 * Modifier polarity: positive, negative or neutral.
 */
namespace Modifiers
{
    public enum ModifierEffect
    {
        Positive, Negative, Neutral
    }
}

/*
 * Modifier application modes: renew or stack.
 */
namespace Modifiers
{
    public enum ModifierApplication
    {
        Renew, Stack
    }
}

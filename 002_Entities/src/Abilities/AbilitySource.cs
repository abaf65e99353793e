/*
 * Enum naming where an ability comes from: a backpack or an action.
 */
namespace Abilities
{
    public enum AbilitySource {
        Backpack, Action
    }
}

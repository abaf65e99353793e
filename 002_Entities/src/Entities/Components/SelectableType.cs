/*
 * Selectable categories: loyal unit, loyal building, or other.
 */
namespace Entities.Components
{
    public enum SelectableType
    {
        LoyalUnit, LoyalBuilding, Other
    }
}

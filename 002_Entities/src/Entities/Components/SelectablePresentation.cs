/*
 * How a selectable is presented: hostile, neutral, allied or owned.
 */
namespace Entities.Components
{
    public enum SelectablePresentation
    {
        Hostile, Neutral, Allied, Owned
    }
}

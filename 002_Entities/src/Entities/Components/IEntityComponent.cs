/*
 * Component contract that returns the Entity it belongs to.
 */
namespace Entities.Components
{
    public interface IEntityComponent
    {
        Entity GetEntity();
    }
}

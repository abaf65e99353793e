/*
 * Producable that can also be bought for a given entity.
 */
namespace Entities
{
    public interface IBuyable : IProducable
    {
        object Buy (Entity entity);
    }
}

/*
 * Armor kinds of entities, with None last rather than zero.
 */
namespace Entities
{
    public enum ArmorType
    {
        Plated,
        Leather,
        Wooden,
        Building,
        Cloth,
        None
    }
}

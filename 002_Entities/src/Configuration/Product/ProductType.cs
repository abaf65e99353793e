/*
 * Kinds of product, with None as the default value zero.
 */
namespace Configuration.Product
{
    public enum ProductType
    {
        None, Building, Unit, Upgrade, Item
    }
}

/*
 * Order building that uses HeroProduction's hero-producing behaviour without changes.
 */
namespace Entities.Buildings.Order {
    public class Altar : HeroProduction
    {
    }
}

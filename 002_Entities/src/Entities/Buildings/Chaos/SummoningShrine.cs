/*
 * Chaos building that uses HeroProduction's hero-producing behaviour without changes.
 */
using Entities.Buildings.Order;

namespace Entities.Buildings.Chaos {
    public class SummoningShrine : HeroProduction {
    }
}

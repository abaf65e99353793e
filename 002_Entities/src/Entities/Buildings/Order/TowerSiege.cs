/*
 * Order building type that adds no behaviour to Building itself.
 */
namespace Entities.Buildings.Order {
    public class TowerSiege : Building {
    }
}

/*
 * Order base for main buildings; Citadel derives from it, adding tiers.
 */
namespace Entities.Buildings.Order {
    public class MainBuilding : Building {
    }
}

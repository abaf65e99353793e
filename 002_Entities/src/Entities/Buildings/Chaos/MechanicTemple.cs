/*
 * Chaos building type that adds no behaviour to Building itself.
 */
namespace Entities.Buildings.Chaos {
    public class MechanicTemple : Building {
    }
}

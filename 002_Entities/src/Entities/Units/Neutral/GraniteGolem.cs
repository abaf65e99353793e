/*
 * Neutral unit type that declares nothing beyond what Unit provides.
 */
namespace Entities.Units.Neutral
{
    public class GraniteGolem : Unit
    {
    }
}

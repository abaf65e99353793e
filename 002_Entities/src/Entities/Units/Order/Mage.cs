/*
 * Order unit type with an empty body; all members come from Unit.
 */
namespace Entities.Units.Order
{
    public class Mage : Unit
    {
    }
}

/*
 * Declares Serf as a Unit subtype with no members of its own.
 */
namespace Entities.Units.Order
{
	public class Serf : Unit
	{

	}
}

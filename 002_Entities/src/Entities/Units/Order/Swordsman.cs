/*
 * Unit whose formation type is Tank; it adds nothing else.
 */
using Pathfinding.Agents;

namespace Entities.Units.Order
{
	public class Swordsman : Unit
	{
		public override FormationType FormationType 
		{
			get { return FormationType.Tank; }
		}
	}
}

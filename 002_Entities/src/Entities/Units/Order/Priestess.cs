/*
 * Unit whose formation type is Fragile; it adds nothing else.
 */
using Pathfinding.Agents;

namespace Entities.Units.Order
{
	public class Priestess : Unit
	{
		public override FormationType FormationType 
		{
			get { return FormationType.Fragile; }
		}
	}
}

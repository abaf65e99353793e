/*
 * Chaos unit that reports Tank formation and adds nothing else.
 */
using Pathfinding.Agents;

namespace Entities.Units.Chaos
{
    public class Dralgraak : Unit
    {
        public override FormationType FormationType => FormationType.Tank;
    }
}

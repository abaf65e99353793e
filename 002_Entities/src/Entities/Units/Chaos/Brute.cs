/*
 * Chaos unit reporting Tank formation; otherwise the same as Unit.
 */
namespace Entities.Units.Chaos
{
    public class Brute : Unit
    {
        public override Pathfinding.Agents.FormationType FormationType => Pathfinding.Agents.FormationType.Tank;
    }
}

/*
 * Chaos unit that reports Fragile formation and adds nothing else.
 */
namespace Entities.Units.Chaos
{
    public class Fallen : Unit
    {
        public override Pathfinding.Agents.FormationType FormationType => Pathfinding.Agents.FormationType.Fragile;
    }
}

/*
 * Chaos unit that reports Fragile formation; everything else comes from Unit.
 */
using Pathfinding;
using Pathfinding.Agents;
using UnityEngine;
using UnityEngine.Events;
using Utils;

namespace Entities.Units.Chaos
{
    public class Necromancer : Unit
    {
        public override FormationType FormationType => FormationType.Fragile;
    }
}

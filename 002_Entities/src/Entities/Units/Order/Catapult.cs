/*
 * Order unit reporting Fragile formation; otherwise the same as Unit.
 */
using Pathfinding;
using Pathfinding.Agents;
using UnityEngine;
using UnityEngine.Events;
using Utils;

namespace Entities.Units.Order
{
    public class Catapult : Unit
    {
        public override FormationType FormationType => FormationType.Fragile;
    }
}

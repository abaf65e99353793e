/*
 * Order unit that reports Fragile formation; everything else comes from Unit.
 */
using Entities.Components;
using Pathfinding;
using Pathfinding.Agents;
using UnityEngine;
using UnityEngine.Events;
using Utils;

namespace Entities.Units.Order
{
    public class Horse : Unit
    {
        public override FormationType FormationType => FormationType.Fragile;
    }
}

/*
 * Order unit that reports Tank formation; everything else comes from Unit.
 */
using Pathfinding;
using Pathfinding.Agents;
using UnityEngine;
using UnityEngine.Events;
using Utils;
using Entities.Components.Attack;

namespace Entities.Units.Order
{
    public class Paladin : Unit
    {
        public override FormationType FormationType => FormationType.Tank;
    }
}

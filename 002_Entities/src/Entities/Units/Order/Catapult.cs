using Pathfinding;
using Pathfinding.Agents;
using UnityEngine;
using UnityEngine.Events;
using Utils;
using static Constants.DataLogger;

namespace Entities.Units.Order
{
    /// <summary>
    /// Formation role for this unit type.
    /// </summary>
    public class Catapult : Unit
    {
        public override FormationType FormationType => FormationType.Fragile;
    }
}

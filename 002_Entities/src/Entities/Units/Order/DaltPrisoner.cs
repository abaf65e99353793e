/*
 * Variant of Dalt that overrides Dalt's Tank formation with Fragile.
 */
using Pathfinding;
using Pathfinding.Agents;
using UnityEngine;
using UnityEngine.Events;
using Utils;

namespace Entities.Units.Order
{
    public class DaltPrisoner : Dalt
    {
        public override FormationType FormationType => FormationType.Fragile;
    }
}

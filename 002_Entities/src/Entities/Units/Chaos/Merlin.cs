/*
 * Chaos unit type with an empty body; all members come from Unit.
 */
using Entities.Units.Order;
using Pathfinding;
using Pathfinding.Agents;
using UnityEngine;
using UnityEngine.Events;
using Utils;

namespace Entities.Units.Chaos
{

    public class Merlin : Unit
    {

    }
}

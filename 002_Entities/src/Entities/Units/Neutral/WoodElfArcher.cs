/*
 * Neutral unit type that adds no members of its own to Unit.
 */
using System.IO.Pipes;
using Entities.Components;
using Entities.Components.Attack;
using Pathfinding;
using Pathfinding.Agents;
using UnityEngine;
using UnityEngine.Events;
using Utils;

namespace Entities.Units.Neutral
{
    public class WoodElfArcher : Unit
    {

    }
}

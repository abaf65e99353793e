/*
 * Chaos unit type with an empty body; all members come from Unit.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Entities.Units.Chaos
{
    public class Zombie : Unit
    {
    }
}

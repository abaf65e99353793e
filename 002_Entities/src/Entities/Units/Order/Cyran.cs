/*
 * Order unit type that declares nothing beyond what Unit provides.
 */
using Entities.Units.Chaos;
using UnityEngine;
using UnityEngine.Events;

namespace Entities.Units.Order
{
    public class Cyran : Unit
    {
    }
}

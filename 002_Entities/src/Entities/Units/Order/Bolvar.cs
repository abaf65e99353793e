/*
 * Order unit type with an empty body; Unit supplies all behaviour.
 */
using Entities.Buildings.Order;
using UnityEngine.Events;
using Utils;

namespace Entities.Units.Order
{
    public class Bolvar : Unit
    {
    }
}

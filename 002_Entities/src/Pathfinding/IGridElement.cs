/*
 * Grid element with a readable and settable Vector2 position.
 */
using UnityEngine;

namespace Pathfinding
{
    public interface IGridElement
    {
        Vector2 Position {get; set;}
    }
}

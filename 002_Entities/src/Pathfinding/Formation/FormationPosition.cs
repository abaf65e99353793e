/*
 * A formation slot: the unit type it suits, a function turning a direction into an offset, the
 * last computed position and the Movable assigned to it. Position only holds a result after
 * UpdatePosition has run.
 */
using System;
using Entities.Components;
using Objects;
using Pathfinding.Agents;
using UnityEngine;

namespace Pathfinding.Formation
{
    public class FormationPosition
    {
        public Movable Movable;
        public FormationType SuitableFor;
        public Func<Vector2, Vector2> Func;
        public Vector2 Position;

        public FormationPosition(FormationType suitableFor, Func<Vector2, Vector2> func)
        {
            SuitableFor = suitableFor;
            Func = func;
        }

        public void UpdatePosition(Vector2 position, Vector2 direction)
        {
            // The offset is recomputed from the direction on every call. Example: centre (2, 0)
            // plus offset (1, 1) gives (3, 1).
            Position = position + Func(direction);
        }
    }
}

/*
 * Base for group layouts: DefinePlacements turns the given Movables into typed formation slots.
 */
using System.Collections.Generic;
using Entities.Components;
using Pathfinding.Agents;
using UnityEngine;

namespace Pathfinding.Formation
{
    public abstract class Formation
    {
        public abstract List<FormationPosition> DefinePlacements(List<Movable> agents);
    }
}

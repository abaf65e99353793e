/*
 * Gives each agent a slot of its own type at a random point inside a circle. The offset is fixed
 * when created and ignores direction.
 */
using System;
using System.Collections.Generic;
using Entities.Components;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Pathfinding.Formation.FormationComposition
{
    public class RandomFormation: Formation
    {
        public override List<FormationPosition> DefinePlacements(List<Movable> agents)
        {
            var placements = new List<FormationPosition>(agents.Count);
            
            foreach (var agent in agents)
            {
                // The scale is drawn between 1 and 0.6 times the agent count, so 5 agents give
                // points within a radius of at most 3.
                Vector2 position = Random.insideUnitCircle * Random.Range(1f, agents.Count * .6f);
                
                placements.Add(new FormationPosition(agent.FormationType, dir => position));
            }
            
            return placements;
        }
    }
}

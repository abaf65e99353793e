/*
 * Places tanks evenly on an outer ring and all ranged and fragile units evenly on an inner ring
 * around the centre. Each slot's offset ignores the direction it is given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Entities.Components;
using UnityEngine;

namespace Pathfinding.Formation.FormationComposition
{
    public class CircleFormation: Formation
    {
        public override List<FormationPosition> DefinePlacements(List<Movable> agents)
        {
            var placements = new List<FormationPosition>(agents.Count);
            int c = agents.Count(agent => agent.FormationType == Agents.FormationType.Tank);
            int m = agents.Count(agent => agent.FormationType == Agents.FormationType.Ranged);
            int f = agents.Count(agent => agent.FormationType == Agents.FormationType.Fragile);
    
            // Radii grow by 0.4 per unit, and the outer ring stays at least 0.4 beyond the inner.
            // Example: 4 tanks, 2 ranged and 1 fragile give an inner radius of 1.2 and an outer
            // radius of max(1.6, 1.6) = 1.6.
            float inner = m * .4f + f * .4f;
            float outer = Mathf.Max(c * .4f, m * .4f + f * .4f + 0.4f);
            
            for (int i = 0; i < c; i++)
            {
                // The angle uses integer division, so 7 slots get 51° each and span 306°. Loop
                // values are copied to locals so each lambda keeps its own.
                int angle = 360 / c;
                int step = i;
                float distance = outer;
                
                placements.Add(new FormationPosition(Agents.FormationType.Tank, dir =>
                    new Vector2(Mathf.Cos(step * angle * Mathf.Deg2Rad),
                                Mathf.Sin(step * angle * Mathf.Deg2Rad)) * distance
                ));
            }
     
            // Ranged and fragile units share this ring, and all its slots are typed Ranged.
            for (int i = 0; i < m + f; i++)
            {
                int angle = 360 / (m + f);
                int step = i;
                float distance = inner;
                placements.Add(new FormationPosition(Agents.FormationType.Ranged, dir =>
                    new Vector2(Mathf.Cos(step * angle * Mathf.Deg2Rad),
                                Mathf.Sin(step * angle * Mathf.Deg2Rad)) * distance
                ));
            }
    
            return placements;
        }
    }
}

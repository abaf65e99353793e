/*
 * Lays agents out in a grid centred on the anchor point and turned to face the movement direction.
 * Slots are filled in order: tanks first, then ranged, then fragile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Entities.Components;
using Pathfinding.Agents;
using UnityEngine;

namespace Pathfinding.Formation.FormationComposition
{
    public class SquareFormation : Formation
    {
        public override List<FormationPosition> DefinePlacements(List<Movable> agents)
        {
            var placements = new List<FormationPosition>(agents.Count);
            
            int c = agents.Count(agent => agent.FormationType == FormationType.Tank);
            int m = agents.Count(agent => agent.FormationType == FormationType.Ranged);
            int f = agents.Count(agent => agent.FormationType == FormationType.Fragile);

            float distance = 1.85f;
            // Tanks and the others each take rows of up to five, and the columns spread the total
            // across those rows. Example: 3 tanks, 4 ranged and 2 fragile give 1 + 2 = 3 rows and
            // 3 columns. Order 0–2 is then tank, 3–6 ranged and 7–8 fragile, so types can share a
            // row.
            float rows = Mathf.Ceil(c / 5.0f) + Mathf.Ceil((m + f) / 5.0f);
            float columns = Mathf.Ceil(agents.Count / rows);

            // The span between the outermost slots, used to centre the grid.
            float formationHeight = rows * distance - distance;
            float formationWidth = columns * distance - distance;
        
            for (int r = 0; r < rows; r++)
            {
                for (int c2 = 0; c2 < columns; c2++)
                {
                    float order = r * columns + c2;
                    
                    // Stops once every agent has a slot, which can leave the last row short.
                    if (order >= agents.Count)
                    {
                        return placements;
                    }

                    int row = r;
                    FormationType type = FormationType.Fragile;
                
                    if (order < c)
                    {
                        type = FormationType.Tank;
                    }
                    else if (order >= c && order < m + c)
                    {
                        type = FormationType.Ranged;
                    }
                
                    // Rows step backward along dir and columns step along dir turned by 90°, each
                    // shifted by half the span. Example: with dir (1, 0) and a 3 × 3 grid, row 0
                    // column 0 lands at (1.85, 1.85).
                    placements.Add(new FormationPosition(type, dir =>
                        -dir * row * distance + dir * formationHeight / 2f +
                        -(Vector2)(Quaternion.Euler(0, 0, 90) * (Vector3)dir) * (order % columns) * distance +
                        (Vector2)(Quaternion.Euler(0, 0, 90) * (Vector3)dir) * formationWidth / 2f
                    ));
                }   
            }

            return placements;
        }
    }
}

/*
 * Finds the active enemies of a player around a point: it overlaps a circle on the entity mask and
 * keeps each collider whose object has a Loyal that the player rates as an enemy and whose entity
 * is active.
 */
using System.Collections.Generic;
using Assemblies.Common.Enums;
using Entities.Components;
using UnityEngine;
using Utils;

namespace AI
{
    public class AIUtils
    {
        public static IEnumerable<Loyal> GetEnemiesInRadius(Player player, Vector2 position, int radius)
        {
            Collider2D[] colliders = Physics2D.OverlapCircleAll(position, radius, Mask.Entity.GetMask());
            List<Loyal> enemies = new List<Loyal>();
            for (int i = 0; i < colliders.Length; i++)
            {
                Loyal loyal = colliders[i].gameObject.GetComponent<Loyal>();
                // Colliders whose object has no Loyal are skipped instead of failing.
                if (loyal == null)
                    continue;

                if (player.EvaluateRelationship(loyal) != Relation.Enemy || !loyal.GetEntity().Active)
                    continue;

                enemies.Add(loyal);
            }

            return enemies;
        }
    }
}

/*
 * Finds enemy entities around a point for a given player. It runs a physics circle query over the
 * entity mask, then keeps only loyals the player rates as enemies.
 */
using Assemblies.Common;
using Assemblies.Common.Enums;
using Entities;
using Entities.Components;
using System.Collections.Generic;
using UnityEngine;

namespace Utils {
    public class EnemyUtils {
        public static EnemyUtils Instance = new EnemyUtils();
        /// <summary>
        /// Reused hit buffer: the query fills at most 60 colliders, so any beyond that are not
        /// considered.
        /// </summary>
        readonly Collider2D[] _hitColliders = new Collider2D[60];
        readonly List<Entity> _tmpList = new List<Entity>();
        private readonly object _localLock = new object();

        public List<Entity> GetEnemiesInRadius(Vector2 position, Player player, float radius) {
            lock (_localLock)
            {
                var numColliders = Physics2D.OverlapCircleNonAlloc(position, radius, _hitColliders, Mask.Entity.GetMask());
                _tmpList.Clear();
                for (var i = 0; i < numColliders; i++)
                {
                    var loyal = _hitColliders[i].gameObject.GetComponent<Loyal>();
                    if (loyal != null && player.EvaluateRelationship(loyal) == Relation.Enemy)
                    {
                        _tmpList.Add(loyal.GetEntity());
                    }
                }

                // The next call clears and refills this same list instance, so callers must copy
                // it if they keep it.
                return _tmpList;
            }
        }
    }
}

/*
 * Objective completed once every listed entity is dead and, when a Player is assigned, every
 * entity that player owns is dead too; it never fails.
 */
using System.Collections.Generic;
using Entities;
using Entities.Components;
using UnityEngine;
using UnityEngine.Serialization;

namespace Level.Objectives
{
    public class EntityKillObjective : Objective, IEntityList
    {
        [SerializeField] private Player _player;
        /// <summary>
        /// EntityList returns this same list, so callers see SetEntityList changes and can edit it
        /// directly.
        /// </summary>
        [SerializeField, FormerlySerializedAs("MustKillEntities")] private List<Entity> _mustKillEntities = new List<Entity>();

        public List<Entity> EntityList
        {
            get { return _mustKillEntities; }
        }

        protected override void OnStart()
        {
        }

        protected override void OnCheckCompletion()
        {
            foreach (var entity in _mustKillEntities)
            {
                // Null or destroyed entries count as killed, so an empty list with no player
                // completes on the first check.
                if (entity != null && entity.IsAlive)
                {
                    return;
                }
            }
            if (_player != null)
            {
                foreach (var loyal in _player.GetLoyals())
                {
                    // Loyals without an entity are skipped rather than blocking completion.
                    if (loyal != null && loyal.GetEntity() != null && loyal.GetEntity().IsAlive)
                    {
                        return;
                    }
                }
            }
            CompleteObjective();
        }

        public void SetEntityList(IEnumerable<Entity> entityList)
        {
            _mustKillEntities.Clear();
            _mustKillEntities.AddRange(entityList);
        }
    }
}

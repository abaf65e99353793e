/*
 * Objective that fails as soon as any listed entity is missing or dead, and otherwise completes
 * once its depends-on objectives are complete.
 */
using System.Collections.Generic;
using System.Linq;
using Entities;
using Entities.Components;
using UnityEngine;
using UnityEngine.Serialization;

namespace Level.Objectives
{
    public class EntitySurvivalObjective : Objective, IEntityList
    {
        [SerializeField, FormerlySerializedAs("MustSurviveEntities")] private List<Entity> _mustSurviveEntities = new List<Entity>();

        public List<Entity> EntityList
        {
            get { return _mustSurviveEntities; }
        }

        protected override void OnCheckCompletion()
        {
            // A null entry fails at once, so the list must hold live references; with every entity
            // alive and no dependencies it completes on the first check.
            if (_mustSurviveEntities.Any(x => x == null || !x.IsAlive))
            {
                FailObjective();
            } else if (AreDepedsOnObjectivesComplete())
            {
                CompleteObjective();
            }
        }

        public void SetEntityList(IEnumerable<Entity> entityList)
        {
            _mustSurviveEntities.Clear();
            _mustSurviveEntities.AddRange(entityList);
        }
    }
}

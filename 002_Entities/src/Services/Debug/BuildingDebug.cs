/*
 * Per-building debug window added to a building entity. When the entity has a Production
 * component, it draws the progress of the task being processed and the number of queued tasks,
 * inside the window that EntityDebug opens.
 */
using System.Linq;
using UnityEngine;
using Abilities.Response;
using Entities;
using Entities.Buildings;
using Entities.Components;
using Entities.Units;

namespace Services.Debug { 
    public class BuildingDebug : EntityDebug
    {
        private Building Building => GetEntity() as Building;

        public static BuildingDebug AddTo(Entity entity, bool enabled)
        {
            var ud = entity.gameObject.AddComponent<BuildingDebug>();
            ud.Init(entity, enabled);
            return ud;
        }

        protected override void DoMyWindow(int windowIdentifier)
        {
            if (Building == null) return;

            var production = GetEntity().GetComponent<Production>();
            if (production != null)
            {
                var productionTask = production.GetProcessingTask();
                // Progress is a fraction truncated to a whole percent, so 0.456 shows as 45; with
                // no task it shows 0.
                var progress = productionTask == null ? 0 : (int)(productionTask.Progress * 100);
                var count = production.GetTasks().Count();
                GUILayout.Label($"Producing:\u00A0{progress}%", LabelStyle);
                GUILayout.Label($"InQueue:\u00A0{count}", LabelStyle);
            }
        }
    }
}

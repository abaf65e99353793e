/*
 * Runs one behavior from a configured BehaviorConfig on one unit. GetTasks writes the placeholder
 * position and the target unit into the serialized ParameterBag, tops up the unit's energy, and
 * makes sure the unit's AbilityCollector holds the configured ability. It then queues the first
 * behavior the config yields for that unit, and TaskFlowUnit ends the flow unit when that task
 * ends.
 */
using System.Collections.Generic;
using System.Linq;
using AI;
using AI.Behaviors.Configs;
using Entities.Components;
using Entities.Components.Bars;
using Entities.Components.Control;
using EventManagement.Data;
using Services;
using UnityEngine.Events;

namespace EventManagement.Flows.Behavioral
{
    public class SingleBehaviorFlowUnit : TaskFlowUnit
    {
        public global::AI.Behaviors.Configs.BehaviorConfig BehaviorConfig;
        public UnitFlowData UnitData;
        public UnitFlowData TargetUnitData;
        public ParameterBag ParameterBag;
        public FlowPlaceholder Placeholder;

        protected override List<FlowTask> GetTasks()
        {
            if (Placeholder != null)
            {
                // The ParameterBag field is written in place, so these values stay in it after the
                // run.
                ParameterBag.Position = Placeholder.transform.position;
            }

            if (TargetUnitData != null)
            {
                // TargetObject is assigned even when the target unit cannot be found and the
                // lookup gives null.
                ParameterBag.TargetObject = TargetUnitData.GetUnit(false);
            }

            // Give every ability for free for now.
            if (UnitData.GetUnit(true).GetComponent<Energized>() != null)
            {
                UnitData.GetUnit(true).GetComponent<Energized>().ChangeEnergy(1000, false);
            }
            var unit = UnitData.GetUnit(true).GetComponent<AbilityCollector>();
            var abilityMeta = unit.GetAbilityMeta(BehaviorConfig);
            // Same attachment rule as the interact unit: attach a new meta owned by the collector,
            // or upgrade a levelable ability still at level 0.
            if (abilityMeta == null)
            {
                abilityMeta = new global::Abilities.AbilityMeta(BehaviorConfig)
                {
                    Owner = unit
                };
                BehaviorConfig.OnAttached(unit, abilityMeta);
            }
            else if (abilityMeta.GetAbility() is global::Abilities.ILevelableAbility && abilityMeta.Level == 0)
            {
                ((global::Abilities.ILevelableAbility)abilityMeta.GetAbility()).Upgrade(abilityMeta);
            }

            var unit1 = UnitData.GetUnit(true);
            var behaviors = BehaviorConfig.GetBehaviors(unit1.GetComponent<AbilityCollector>()).ToList();
            // Only the first behavior is used. If the config yields none, the empty list makes
            // TaskFlowUnit end at once.
            if (behaviors.Any())
            {
                return new List<FlowTask>
                {
                    new FlowTask(
                        new Abilities.Response.BehaviorTask(
                            behaviors.First(),
                            ParameterBag
                        ),
                        unit1.GetComponent<Commanded>()
                    )
                };
            }

            return new List<FlowTask>();
        }

        public override bool IsValid()
        {
            return UnitData != null && BehaviorConfig != null;
        }
    }
}

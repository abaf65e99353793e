/*
 * Makes one unit interact with an Interactive object by queuing its InteractBehavior with the
 * object in the parameter bag. Before the task is built, EnsureInteractAbility gives the unit's
 * AbilityCollector the configured interact ability. TaskFlowUnit then queues the single task and
 * ends when that task ends.
 */
using System.Collections.Generic;
using AI;
using AI.Behaviors;
using Entities.Components;
using Entities.Components.Control;
using EventManagement.Data;
using Placeables.Components;
using UnityEngine;

namespace EventManagement.Flows.Behavioral
{
    public class InteractFlowUnit : TaskFlowUnit
    {
        public InteractBehaviorConfig InteractBehaviorConfig;
        public UnitFlowData UnitData;
        public Interactive Interactive;

        protected override List<FlowTask> GetTasks()
        {
            EnsureInteractAbility();

            var parameterBag = new ParameterBag
            {
                InteractiveObject = Interactive
            };
            var commanded = UnitData.GetUnit(true).GetComponent<Commanded>();
            return new List<FlowTask>
            {
                new FlowTask(
                    new Abilities.Response.BehaviorTask(
                        commanded.GetComponent<Commanded>().GetBehavior(typeof(InteractBehavior)),
                        parameterBag
                    ),
                    commanded
                )
            };
        }

        public override bool IsValid()
        {
            // Only checks that the three fields are set; the unit itself is resolved later, in
            // GetTasks.
            return Interactive != null && UnitData != null && InteractBehaviorConfig != null;
        }

        private void EnsureInteractAbility()
        {
            var unit = UnitData.GetUnit(true).GetComponent<global::Entities.Components.AbilityCollector>();
            var abilityMeta = unit.GetAbilityMeta(InteractBehaviorConfig);
            // With no meta yet, a new one owned by the collector is attached through the config.
            // An existing levelable ability still at level 0 is upgraded once.
            if (abilityMeta == null)
            {
                abilityMeta = new global::Abilities.AbilityMeta(InteractBehaviorConfig)
                {
                    Owner = unit
                };
                InteractBehaviorConfig.OnAttached(unit, abilityMeta);
            }
            else if (abilityMeta.GetAbility() is global::Abilities.ILevelableAbility && abilityMeta.Level == 0)
            {
                ((global::Abilities.ILevelableAbility)abilityMeta.GetAbility()).Upgrade(abilityMeta);
            }
        }
    }
}

/*
 * Queues an attack-move behavior task for every unit taken from a unit collection and from single
 * unit references, aimed at the placeholder's position. GetTasks builds one shared ParameterBag,
 * puts the units into a square formation when there are several, and returns one FlowTask per unit
 * to TaskFlowUnit, which queues them. Skipping, before or during the run, just executes the unit
 * again.
 */
using System.Collections.Generic;
using System.Linq;
using AI;
using AI.Behaviors.Attack;
using Entities.Components;
using Entities.Components.Control;
using EventManagement.Data;
using Pathfinding.Formation;
using Services;
using UnityEngine;

namespace EventManagement.Flows.Behavioral
{
    public class AttackMoveFlowUnit : TaskFlowUnit
    {
        public List<UnitFlowData> UnitData = new List<UnitFlowData>();
        public UnitCollectionFlowData UnitCollectionData;
        public FlowPlaceholder Placeholder;
        protected override List<FlowTask> GetTasks()
        {
            var parameterBag = new ParameterBag();

            if (Placeholder != null)
            {
                parameterBag.Position = Placeholder.transform.position;
            }

            var units = GetAllUnits();
            var anchor = FormationAnchorPool.Default.GetAnchor();
            // A formation is built only for more than one unit and a non-zero position. For
            // example, with three units and a placeholder at (4, 2), all three Movables join the
            // anchor, a square formation is centred on (4, 2), and every task carries the anchor's
            // Uid. A single unit or a missing placeholder leaves the formation Uid unset.
            if (units.Count() > 1 && parameterBag.Position != Vector2.zero)
            {
                parameterBag.FormationAnchorUid = anchor.Uid;
                foreach (var unit in units)
                {
                    if (unit != null && unit.GetComponent<Movable>() != null)
                    {
                        anchor.AddMovable(unit.GetComponent<Movable>());
                    }
                }
                anchor.Init<Pathfinding.Formation.FormationComposition.SquareFormation>(parameterBag.Position, false);
            }

            var tasks = new List<FlowTask>();
            foreach (var unit in units)
            {
                var commanded = unit.GetComponent<Commanded>();
                var behaviorTask = new Abilities.Response.BehaviorTask(
                    commanded.GetBehavior(typeof(AttackMoveBehavior)),
                    parameterBag
                );
                tasks.Add(new FlowTask(behaviorTask, commanded));
            }

            // Ended is signalled here, before TaskFlowUnit queues the returned tasks, so this
            // unit's end comes before the attack-move tasks are even queued.
            Ended();
            return tasks;
        }
        private List<Entities.Units.Unit> GetAllUnits()
        {
            var units = new List<Entities.Units.Unit>();

            if (UnitCollectionData != null)
            {
                // Collection units come first and null entries are dropped. A unit that also
                // appears in UnitData is not deduplicated, so it gets two tasks.
                units.AddRange(UnitCollectionData.GetUnits().Where(x => x != null));
            }
            foreach (var data in UnitData)
            {
                var unit = data != null ? data.GetUnit(false) : null;
                if (unit != null)
                {
                    units.Add(unit);
                }
            }
            return units;
        }

        public override bool IsSkippable()
        {
            return true;
        }
        protected override void OnSkip()
        {
            OnExecute();
        }
        protected override void OnSkipInProgress()
        {
            OnExecute();
        }
        public override bool IsValid()
        {
            if (Placeholder == null)
            {
                return false;
            }
            // The unit is valid when the placeholder is set and either the collection holds a
            // non-null unit or UnitData is non-empty with no null entries; UnitData [a, null]
            // alone is invalid.
            if (UnitCollectionData != null && UnitCollectionData.GetUnits().Count > 0)
            {
                if (UnitCollectionData.GetUnits().Any(unit => unit != null))
                {
                    return true;
                }
            }
            if (UnitData != null && UnitData.Count > 0)
            {
                if (UnitData.All(unit => unit != null))
                {
                    return true;
                }
            }
            return false;
        }
    }
}

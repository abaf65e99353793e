/*
 * Moves units from a collection and from single unit references to a placeholder position or to a
 * placeable object. It uses the same shared ParameterBag and formation setup as the attack-move
 * unit and lets TaskFlowUnit wait until every move task has ended. Skipping is allowed only for
 * exactly one unit and teleports that unit to the target instead, clearing its queued tasks first
 * if the move is already under way.
 */
using System.Collections.Generic;
using System.Linq;
using AI;
using AI.Behaviors.Move;
using AI.Move;
using Entities.Components;
using Entities.Components.Control;
using EventManagement.Data;
using Placeables;
using Utils;
using Pathfinding.Formation;
using UnityEngine;
using Entities.Units;
using Services;

namespace EventManagement.Flows.Behavioral
{
    public class MoveFlowUnit : TaskFlowUnit
    {
        public List<UnitFlowData> UnitData = new List<UnitFlowData>();
        public UnitCollectionFlowData UnitCollectionData;
        public global::Placeables.Base Object;
        public FlowPlaceholder Placeholder;

        protected override List<FlowTask> GetTasks()
        {
            var parameterBag = new ParameterBag();

            if (Object != null)
            {
                parameterBag.BaseObject = Object;
            }
            // When both Object and Placeholder are set, the bag carries both targets.
            if (Placeholder != null)
            {
                parameterBag.Position = Placeholder.transform.position;
            }

            var units = GetAllUnits();
            var anchor = FormationAnchorPool.Default.GetAnchor();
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
                    commanded.GetBehavior(typeof(MoveBehavior)),
                    parameterBag
                );
                tasks.Add(new FlowTask(behaviorTask, commanded));
            }
            return tasks;
        }

        public override bool IsSkippable()
        {
            // The skip path places only a single unit, so groups of units are not skippable.
            return GetAllUnits().Count == 1;
        }

        protected override void OnSkip()
        {
            // Skipped before running: the unit is started, placed at once and ended without any
            // task being queued.
            Started();
            var unit = GetAllUnits().FirstOrDefault();
            if (unit != null)
            {
                PutUnitOnPosition(unit);
            }
            Ended();
        }

        protected override void OnSkipInProgress()
        {
            var unit = GetAllUnits().FirstOrDefault();
            if (unit != null)
            {
                var commanded = unit.GetComponent<Commanded>();
                if (commanded != null)
                {
                    // Queued tasks are cleared before the teleport so that no pending move carries
                    // on from the new position.
                    commanded.ClearTasks(true);
                    PutUnitOnPosition(unit);
                }
            }
        }

        public override bool IsValid()
        {
            // Needs a target (Object or Placeholder) and at least one non-null resolved unit; an
            // empty UnitData with no collection is invalid.
            return (Object != null || Placeholder != null) && GetAllUnits().Count != 0;
        }
        private List<Entities.Units.Unit> GetAllUnits()
        {
            var units = new List<Entities.Units.Unit>();

            if (UnitCollectionData != null)
            {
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

        private void PutUnitOnPosition(Unit unit)
        {
            // The placeholder wins over the object. Otherwise the position comes from an
            // ObjectConfig built on Object, given the unit's own Base component.
            Vector2 position = Placeholder != null ? Placeholder.transform.position : new ObjectConfig(Object).GetPosition(unit.GetComponent<global::Placeables.Base>());
            var animated = unit.GetComponent<Animated>();
            if (animated != null)
            {
                // The unit is turned toward the target before Movable.Position is set, while it
                // still stands at its old place.
                animated.SetDirectionTowards(position);
            }
            unit.GetComponent<Movable>().Position = position;
        }
    }
}

/*
 * Gathers a player's movable units, drops excluded ones, caps the count, and snaps them into a
 * square formation at a placeholder. Units are excluded both by specific unit data and by unit
 * type. The remaining units have their tasks cleared and are added to a pooled FormationAnchor,
 * which is set up at the placeholder and places them immediately facing the chosen direction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Configuration.Entities;
using Entities.Components;
using Entities.Components.Control;
using EventManagement.Data;
using Pathfinding.Formation;
using Pathfinding.Formation.FormationComposition;
using UnityEngine;

namespace EventManagement.Flows.Management
{
    public class PlaceFormationFlowUnit : FlowUnit
    {
        public List<UnitFlowData> ExcludeUnitData = new List<UnitFlowData>();

        public List<UnitConfig> ExcludeUnitType = new List<UnitConfig>();

        public Vector2 Direction;

        public FlowPlaceholder DirectionPlaceholder;

        public Player Player;

        public FlowPlaceholder Placeholder;

        /// <summary>
        /// A value of zero or less means there is no cap.
        /// </summary>
        public int MaxUnits;

        protected override void OnExecute()
        {
            List<Movable> movables = Player.GetLoyals<Movable>().ToList();

            foreach (UnitFlowData unitFlowData in ExcludeUnitData)
            {
                // forceCreate false means an exclusion never creates a unit.
                var unit = unitFlowData.GetUnit(forceCreate: false);

                if (unit == null)
                    continue;

                var movable = unit.GetComponent<Movable>();

                if (movable != null && movables.Contains(movable))
                {
                    movables.Remove(movable);
                }
            }

            foreach (UnitConfig unitConfig in ExcludeUnitType)
            {
                var type = unitConfig.GetUnitType();

                if (type == null)
                    continue;

                // Removes every movable that carries a component of the configured unit type.
                movables.RemoveAll(m => m.GetComponent(type) != null);
            }

            if (MaxUnits > 0)
            {
                // Trims from the front: with 5 movables and MaxUnits 3, the first two are dropped
                // and the last three kept.
                while (movables.Count > MaxUnits)
                {
                    movables.RemoveAt(0);
                }
            }

            FormationAnchor anchor = FormationAnchorPool.Default.GetAnchor();

            foreach (Movable movable in movables)
            {
                // Existing tasks, including the current one, are cleared before each unit joins
                // the anchor.
                movable.GetComponent<Commanded>().ClearTasks(clearCurrent: true);
                anchor.AddMovable(movable);
            }

            // When DirectionPlaceholder is set, the direction is the vector from Placeholder to
            // it. For example, a placeholder at (2,0) and a direction placeholder at (2,5) give
            // (0,5). Otherwise the fixed Direction is used.
            var direction = DirectionPlaceholder != null ? (Vector2)(DirectionPlaceholder.transform.position - Placeholder.transform.position) : Direction;

            // The anchor is set up before PlaceMovablesImmediatelly, which uses the same
            // direction.
            anchor.Init<SquareFormation>(Placeholder.transform.position, direction, preserve: false);
            anchor.PlaceMovablesImmediatelly(direction);

            Started();
            Ended();
        }

        public override void Cleanup()
        {
        }

        public override bool IsDone()
        {
            return State != FlowUnitState.Processing;
        }

        public override bool IsValid()
        {
            // Only Placeholder is required for validity.
            return Placeholder != null;
        }
    }
}

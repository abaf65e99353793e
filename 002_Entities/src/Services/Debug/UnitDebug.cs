/*
 * Per-unit debug window added to a unit entity, inside the window that EntityDebug opens. It lists
 * facing direction, route progress and movement state, the micro manager's primary and secondary
 * tasks, the command being processed and every queued command.
 */
using System.Linq;
using UnityEngine;
using Pathfinding.Agents;
using Abilities.Response;
using Entities;
using Entities.Components;
using Entities.Components.Control;
using Entities.Units;

namespace Services.Debug { 
    public class UnitDebug : EntityDebug
    {
        private Unit Unit => GetEntity() as Unit;

        public static UnitDebug AddTo(Entity entity, bool enabled)
        {
            var ud = entity.gameObject.AddComponent<UnitDebug>();
            ud.Init(entity, enabled);
            return ud;
        }

        protected override void DoMyWindow(int windowIdentifier)
        {
            if (Unit == null) return;


            var movable = Unit.GetComponent<Movable>();
            var animated = Unit.GetComponent<Animated>();
            var microManager = Unit.GetComponent<MicroManager>();

            // Each section appears only when the unit has the matching component.
            if (animated != null)
            {
                GUILayout.Label($"Direction: {animated.GetDirection()}", LabelStyle);
            }

            if (movable != null)
            {
                var routeAgent = movable.GetComponent<RouteAgent>();
                // Route details need both a RouteAgent and a current route; the waypoint is shown
                // against the route length, for example 2/5.
                if (routeAgent != null && routeAgent.Route != null)
                {
                    GUILayout.Label($"Deciding from: {routeAgent.DecidingFrom}", LabelStyle);
                    GUILayout.Label($"Waypoint: {routeAgent.Waypoint}/{routeAgent.Route.Count()}", LabelStyle);
                }
                GUILayout.Label($"MoveState: {movable.State}", LabelStyle);
                GUILayout.Label($"PrimaryTask: {microManager.PrimaryTask}", LabelStyle);
                GUILayout.Label($"SecondaryTask: {microManager.SecondaryTask}", LabelStyle);
            }

            // Shown when no command is being processed.
            var task = "None";

            var commandTask = GetEntity().GetComponent<Commanded>().GetProcessingTask();
            if (commandTask != null)
            {
                // The behaviour's child, if any, is appended in parentheses, giving a label of the
                // form Parent(Child).
                task = commandTask.Behavior.GetName();
                var child = commandTask.Behavior.GetChild();
                if (child != null)
                {
                    task += "(" + child.GetName() + ")";
                }
            }

            GUILayout.Label($"Task:\u00A0{task}", LabelStyle);
            var commanded = GetEntity().GetComponent<Commanded>();
            GUILayout.Label($"Command queue:\u00A0{commanded.GetTasks().Count()}", LabelStyle);
            if (commanded.GetTasks().Any())
            {
                // Numbering starts at 1 and skips null entries without using up a number, so the
                // list has no gaps.
                int i = 1;
                foreach (var command in commanded.GetTasks())
                {
                    if (command == null) continue;
                    GUILayout.Label($"{i}#:\u00A0{command.Behavior.GetName()}", LabelStyle);
                    i++;
                }
                GUILayout.Space(4.0f);
            }
        }
    }
}

/*
 * Shows flags for the pending work of a selected entity that the active player owns: queued
 * behavior tasks, a running guard task, and active rally points of its Production component. Flags
 * come from FlagPool and are tracked in _flags. All of them are returned before each redraw and on
 * deselection, so each redraw starts from an empty set. Selected and Deselected arrive as messages
 * from Selectable, and TaskVisualizerUpdate redraws after a 0.1 second delay that restarts on each
 * call.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Abilities.Response;
using Entities.Components.Control;
using Entities.Components.Rally;
using JetBrains.Annotations;
using Placeables;
using Utils;
using Services;
using UnityEngine;
using Component = UnityEngine.Component;

namespace Entities.Components
{
    public class TaskVisualizer : EntityComponent
    {
        [SerializeField]
        Loyal _loyal;
        /// <summary>
        /// Flags now on screen, held from the pool until ReturnFlags gives them back.
        /// </summary>
        readonly List<Flag> _flags = new List<Flag>();

        public static TaskVisualizer AddTo(Entity entity)
        {
            TaskVisualizer component = entity.gameObject.AddComponent<TaskVisualizer>();
            component._loyal = entity.GetComponent<Loyal>();

            return component;
        }

        IEnumerator ShowResponsesDelayed()
        {
            yield return new WaitForSeconds(0.1f);
            ShowResponses();
        }

        void ReturnFlags()
        {
            if (_flags.Count == 0) return;

            foreach (Flag flag in _flags)
            {
                // Each flag goes back to the pool before the list is cleared.
                FlagPool.Default.ReturnFlag(flag);
            }
            _flags.Clear();
        }

        void AddFlag(BehaviorTask behaviorTask)
        {
            // A guard task gets one move flag per guard position and nothing else.
            var guardBehavior = behaviorTask.Behavior as AI.Behaviors.Attack.GuardBehavior;
            if (guardBehavior != null)
            {
                foreach (var guardPosition in guardBehavior.GuardPositions)
                {
                    Flag flag = FlagPool.Default.GetFlag(FlagType.Move, GetColor());
                    flag.transform.position = guardPosition;
                    _flags.Add(flag);
                }
                return;
            }

            var repairBehavior = behaviorTask.Behavior as AI.Behaviors.RepairBehavior;
            if (repairBehavior != null)
            {
                // The repair flag sits on the target's current position. The method then falls
                // through, so a second flag is added only if the behavior is also a MoveBehavior.
                Flag flag = FlagPool.Default.GetFlag(FlagType.Repair, GetColor());
                flag.transform.position = behaviorTask.ParameterBag.TargetObject.transform.position;
                _flags.Add(flag);
            }

            var moveBehavior = behaviorTask.Behavior as AI.Behaviors.Move.MoveBehavior;
            if (moveBehavior == null)
            {
                return;
            }

            Flag moveFlag = FlagPool.Default.GetFlag(FlagType.Move, GetColor());
            // Placed at the task's target position.
            moveFlag.transform.position = behaviorTask.ParameterBag.Position;
            _flags.Add(moveFlag);
        }

        void AddFlag(Vector2 position, FlagType flagType)
        {
            Flag flag = FlagPool.Default.GetFlag(flagType, GetColor());
            flag.transform.position = position;
            _flags.Add(flag);
        }

        Color GetColor()
        {
            Loyal loyal = GetComponent<Loyal>();
            // Gray when the entity has no Loyal.
            return loyal != null ? loyal.GetArmyColor() : Color.gray;
        }

        void AddFlag(Base baseObject, FlagType flagType)
        {
            Flag flag = FlagPool.Default.GetFlag(flagType, GetColor());
            // No position is set here; the flag is handed the base instead.
            flag.BaseObject = baseObject;
            _flags.Add(flag);
        }


        [UsedImplicitly]
        public void TaskVisualizerUpdate()
        {
            // Only the owner's view shows flags, and only while the entity is selected.
            if (_loyal == null || Services.PlayerManager.Default.GetRelationBetweenActiveAnd(_loyal.Player) != Assemblies.Common.Enums.Relation.Owned)
            {
                return;
            }

            Selectable selectable = GetComponent<Selectable>();
            if (selectable == null || !selectable.IsSelected())
            {
                return;
            }

            // Stopping the pending coroutine folds rapid updates into one redraw 0.1 seconds after
            // the last call.
            StopAllCoroutines();
            StartCoroutine(ShowResponsesDelayed());
        }

        [UsedImplicitly]
        public void Selected()
        {
            if (_loyal == null || PlayerManager.Default == null || Services.PlayerManager.Default.GetRelationBetweenActiveAnd(_loyal.Player) !=
                Assemblies.Common.Enums.Relation.Owned)
            {
                return;
            }

            // Selection redraws at once, without the delay.
            ShowResponses();
        }

        [UsedImplicitly]
        public void Deselected()
        {
            HideResponses();
        }

        void ShowResponses()
        {
            // Old flags go back first so flags from the previous state do not linger.
            ReturnFlags();

            foreach (var task in GetBehaviorQueuedTasks())
            {
                AddFlag(task);
            }

            var processingTask = GetComponent<Commanded>().GetProcessingTask();
            // Of the running task, only a guard task is shown.
            if(processingTask != null && processingTask.Behavior is AI.Behaviors.Attack.GuardBehavior)
            {
                AddFlag(processingTask);
            }

            var production = GetEntity().GetComponent<Production>();
            if (production != null)
            {
                var activeRallyPoints = production.RallyPoints.Where(rpc => rpc.GetActiveRallyPoint() != null);
                foreach (RallyPointContainer rallyPointContainer in activeRallyPoints)
                {
                    // Mine and chop points get their own flag types; follow, attack and area
                    // points use the move flag.
                    FlagType flagType = FlagType.Move;
                    if (rallyPointContainer.GetActiveRallyPoint() is MineRallyPoint)
                    {
                        flagType = FlagType.MineGold;
                    }
                    if (rallyPointContainer.GetActiveRallyPoint() is ChopRallyPoint)
                    {
                        flagType = FlagType.ChopWood;
                    }

                    // A kind that yields a base gets a flag tied to that base; otherwise the flag
                    // is placed at the container's Position.
                    if (rallyPointContainer.BaseObject != null)
                    {
                        AddFlag(rallyPointContainer.BaseObject, flagType);
                    }
                    else
                    {
                        AddFlag(rallyPointContainer.Position, flagType);
                    }
                }
            }
        }

        void HideResponses()
        {
            ReturnFlags();
        }

        IEnumerable<BehaviorTask> GetBehaviorQueuedTasks()
        {
            Commanded commanded = GetComponent<Commanded>();
            if (commanded == null)
            {
                // With no Commanded component there are no flags.
                return new List<BehaviorTask>();
            }

            List<BehaviorTask> tasks = commanded.GetTasks().ToList();
            // GetTasks leaves out the running task. A single queued task with none running is
            // about to start and yields no flags; one queued behind a running task is shown.
            if (tasks.Count == 0
                ||
                (tasks.Count == 1 && !commanded.IsProcessingTask()))
            {
                return new List<BehaviorTask>();
            }
            return tasks;
        }
    }
}

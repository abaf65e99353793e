using Abilities.Response;
using AI;
using AI.Behaviors.Move;
using AI.Control;
using Entities.Components;
using Entities.Components.Control;
using Entities.Units;
using System;
using System.Collections;
using UnityEngine;
using Services;
using Utils;

namespace Pathfinding.Agents
{
    /// <summary>
    /// Repeatedly queues short move tasks to random nearby points, shaped by the nearest other unit
    /// according to the wander pattern.
    /// </summary>
    public class Wanderer : MonoBehaviour
    {
        [SerializeField]
        private WanderPattern _wanderPattern;
        [SerializeField]
        private float _maxDistance;
        [SerializeField]
        private float _unitSearchRadius;
        [SerializeField]
        private float _pauseBetweenPoints;

        private string _moveTaskUid;

        /// <summary>
        /// Holds at most ten overlap results, so only ten nearby colliders, this unit's own
        /// included, are considered.
        /// </summary>
        private readonly Collider2D[] _unitsAround = new Collider2D[10];

        public static Wanderer AddTo(Unit unit, WanderPattern pattern, float maxTravelDistance,
            float pauseBetweenPoints = 2)
        {
            var wanderer = unit.gameObject.AddComponent<Wanderer>();
            wanderer._wanderPattern = pattern;
            wanderer._maxDistance = maxTravelDistance;
            wanderer._pauseBetweenPoints = pauseBetweenPoints;
            return wanderer;
        }

        private void Start()
        {
            StartCoroutine(StartAtRandomTime());
            NotificationCenter.Default.AddObserver(OnTaskEnded, "Task.EndedNotification");
        }

        private void OnDestroy()
        {
            NotificationCenter.Default.RemoveObserver(OnTaskEnded);
        }

        private void OnTaskEnded(Notification notification)
        {
            // Only if our movement ended
            var task = notification.Sender as BehaviorTask;
            // Notifications about other tasks are ignored by comparing against the uid of the last
            // queued move task.
            if (task == null || task.Uid != _moveTaskUid) return;

            // Stop moving max distance coroutine cause movement task has ended
            StopAllCoroutines();

            StartCoroutine(WaitForNextPoint());
        }

        private IEnumerator StartAtRandomTime()
        {
            // A random delay between zero and one full pause, so units added together do not all
            // move in step.
            yield return new WaitForSeconds(UnityEngine.Random.Range(0f, 1f) * _pauseBetweenPoints);
            WanderToNextPoint();
        }

        private void WanderToNextPoint()
        {
            var destination = GetRandomPoint();
            // If destination is zero, it means that we are in wait and must wait for next point
            if (destination != Vector2.zero)
            {
                var commanded = GetComponent<Commanded>();
                var setTargetTask = new BehaviorTask(commanded.GetBehavior<MoveBehavior>(),
                    new ParameterBag { Position = destination });
                _moveTaskUid = setTargetTask.Uid;
                commanded.QueueTask(setTargetTask, true);
                StartCoroutine(BreakMovementOnMaxRange());
            }
            else
            {
                StartCoroutine(WaitForNextPoint());
            }
        }

        private IEnumerator WaitForNextPoint()
        {
            // The pause is lengthened by up to 10 percent so units drift out of step over time.
            yield return new WaitForSeconds(_pauseBetweenPoints + UnityEngine.Random.Range(0f, 0.1f) * _pauseBetweenPoints);
            WanderToNextPoint();
        }

        // If we don't find new position - we hold this unit in place
        // Returns zero Vector if nothing is close
        private Vector2 GetRandomPoint()
        {
            // Looks for units around wanderer
            var unitsCount =
                Physics2D.OverlapCircleNonAlloc(transform.position, _unitSearchRadius, _unitsAround,
                    Mask.GroundOrAirUnit.GetMask());

            // Find closest unit
            Collider2D closestUnit = null;
            for (var i = 0; i < unitsCount; i++)
            {
                if(_unitsAround[i].gameObject == gameObject) continue;
                if (closestUnit == null ||
                    (Vector2.Distance(transform.position, _unitsAround[i].transform.position) <
                     Vector2.Distance(transform.position, closestUnit.transform.position)))
                {
                    closestUnit = _unitsAround[i];
                }
            }

            // Determines next position
            // If next position is zero, it means that there are no sutable points around
            Vector2 nextPosition = Vector2.zero;
            var bounds = Maps.Map.Default.Bounds;
            // 20 is a number of try for getting position that is inside the map and satisfies determined conditions,
            // otherwise - zero Vector2
            for (var i = 0; i < 20; i++)
            {
                nextPosition = (Vector2) transform.position + UnityEngine.Random.insideUnitCircle * _maxDistance;
                if(!bounds.Contains(nextPosition)) continue;
                var isBad = false;
                if (closestUnit != null)
                {
                    switch (_wanderPattern)
                    {
                        case WanderPattern.Anarchy:
                            // Do not check next position if closest unit does not exists
                            break;
                        case WanderPattern.Curious:
                            var distance = Vector2.Distance(transform.position, closestUnit.transform.position);
                            // A curious unit within 2 of its neighbour may wander freely; farther
                            // out, a point is rejected if it ends farther from the neighbour than
                            // the unit is now.
                            if (distance >= 2 && distance < Vector2.Distance(closestUnit.transform.position, nextPosition))
                            {
                                isBad = true;
                            }
                            break;
                        case WanderPattern.Scared:
                            // A scared unit rejects any point that ends closer to the neighbour
                            // than it is now.
                            if(Vector2.Distance(transform.position, closestUnit.transform.position) > 
                               Vector2.Distance(closestUnit.transform.position, nextPosition))
                            {
                                isBad = true;
                            }
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }
                // For performance - exit the loop when we found good position
                if(!isBad) return nextPosition;
            }
            return Vector2.zero;
        }
        
       private IEnumerator BreakMovementOnMaxRange()
       {
           // Unit will stop moving after traveling max distance
            var timeInShadow = Time.time + (_maxDistance / GetComponent<Movable>().SpeedAttribute.GetModifiedValue());
            while (Time.time <= timeInShadow)
            {
                yield return new WaitForFixedUpdate();
            }

            // Find movement task with time also because we may have another movement task in queue
            var moveTask = GetComponent<Commanded>().GetProcessingTask();
            // It will call behavior.stop method which will deactivate it - unsatisfied deactivation reason, so the new movement task will be set
            if (moveTask != null)
            {
                moveTask.Behavior.Deactivate(DeactivationReason.Success);
            }
       }
    }
}

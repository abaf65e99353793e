/*
 * Base objective whose state StartObjective moves from Inactive to InProgress and
 * CompleteObjective or FailObjective close for good. Subclasses add rules by overriding OnStart
 * and OnCheckCompletion, which CheckCompletion calls while the state is not Inactive. Closing
 * notifies listeners through delegates, optionally after a delay, starts or fails linked
 * objectives, and may start a cutscene or flow. Completion is held back until every depends-on
 * objective is complete.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using EventManagement;
using EventManagement.Flows;
using UnityEngine;

namespace Level.Objectives
{
    public class Objective : MonoBehaviour
    {
        [SerializeField] public string Title;
        [SerializeField] public bool IsMandatory;
        [SerializeField] private CutScene _triggersCutScene;
        [SerializeField] private Flow _triggersFlow;

        public Boolean Verbose = true;
        public UpdateDelegate ObjectiveUpdateDelegate;
        public ClosedDelegate ObjectiveClosedDelegate;
        public AddedDelegate ObjectiveAddedDelegate;

        /// <summary>
        /// Serialized, so an objective can begin in any state set in the scene.
        /// </summary>
        [SerializeField] private State _state;
        /// <summary>
        /// Started when this objective completes.
        /// </summary>
        [SerializeField] private List<Objective> _unlockingNewObjectives = new List<Objective>();
        /// <summary>
        /// All must be complete before this objective can complete.
        /// </summary>
        [SerializeField] private List<Objective> _dependsOnObjectives = new List<Objective>();
        /// <summary>
        /// Failed in turn when this objective fails.
        /// </summary>
        [SerializeField] private List<Objective> _failsObjectives = new List<Objective>();

        public virtual string GetTitle()
        {
            return Title;
        }

        public State ObjectiveState
        {
            get { return _state; }
        }

        public bool IsComplete
        {
            get { return _state == State.Completed; }
        }

        public bool IsActive
        {
            // True for InProgress, Failed and Completed alike.
            get { return (_state != State.Inactive); }
        }

        private void OnDestroy()
        {
            Delegate.RemoveAll(ObjectiveUpdateDelegate, ObjectiveUpdateDelegate);
            Delegate.RemoveAll(ObjectiveAddedDelegate, ObjectiveAddedDelegate);
            Delegate.RemoveAll(ObjectiveClosedDelegate, ObjectiveClosedDelegate);
        }

        private void Start()
        {
            // Only objectives already non-Inactive when the scene starts get OnStart here; the
            // others get it from StartObjective.
            if (!IsActive)
            {
                return;
            }
            OnStart();
        }

        public void StartObjective()
        {
            StartObjective(0);
        }

        public void StartObjective(int delegationDelay)
        {
            // Starting happens once; running or closed objectives are left alone.
            if (_state != State.Inactive)
            {
                return;
            }
            _state = State.InProgress;
            if (ObjectiveAddedDelegate != null)
            {
                // The delay is in whole seconds and postpones only the callback; the state and
                // OnStart change at once.
                if (delegationDelay > 0)
                {
                    StartCoroutine(ExecuteDelayed(delegationDelay, () => ObjectiveAddedDelegate(this)));
                }
                else
                {
                    ObjectiveAddedDelegate(this);
                }
            }
            OnStart();
        }

        public void CheckCompletion()
        {
            // Inactive objectives are not evaluated, so their conditions cannot close them early.
            if (_state == State.Inactive)
            {
                return;
            }
            OnCheckCompletion();
        }

        public bool IsFailed()
        {
            return _state == State.Failed;
        }

        /// <summary>
        /// Sets the state without the guards, callbacks or cascades the other methods run.
        /// </summary>
        public void SetObjectiveState(State newObjectiveState)
        {
            _state = newObjectiveState;
        }

        protected void NotifyDelegateAboutUpdate()
        {
            if (ObjectiveUpdateDelegate != null)
            {
                ObjectiveUpdateDelegate(this);
            }
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnCheckCompletion()
        {
        }

        protected bool AreDepedsOnObjectivesComplete()
        {
            return _dependsOnObjectives.All(objective => objective.IsComplete);
        }

        public void CompleteObjective()
        {
            CompleteObjective(0);
        }

        public void CompleteObjective(int delegationDelay)
        {
            // Returns with no change while a dependency is open; callers polling CheckCompletion
            // try again on later checks. An Inactive objective can still be completed directly.
            if (_dependsOnObjectives.Any(objective => !objective.IsComplete))
            {
                return;
            }
            // Completed and Failed are final states.
            if (_state == State.Failed || _state == State.Completed)
            {
                return;
            }
            _state = State.Completed;
            if (ObjectiveClosedDelegate != null)
            {
                if (delegationDelay > 0)
                {
                    StartCoroutine(ExecuteDelayed(delegationDelay, () => ObjectiveClosedDelegate(this)));
                }
                else
                {
                    ObjectiveClosedDelegate(this);
                }
            }
            // Unlocked objectives start at once even when the closed callback is delayed, so their
            // added callbacks can come before this one's closed callback.
            foreach (var current in _unlockingNewObjectives)
            {
                current.StartObjective();
            }
            if (_triggersCutScene != null)
            {
                _triggersCutScene.OnStart();
            }
            if (_triggersFlow != null)
            {
                _triggersFlow.OnStart();
            }
        }

        public void FailObjective()
        {
            FailObjective(0);
        }

        public void FailObjective(int delegationDelay)
        {
            if (_state == State.Failed || _state == State.Completed)
            {
                return;
            }
            _state = State.Failed;
            if (ObjectiveClosedDelegate != null)
            {
                if (delegationDelay > 0)
                {
                    StartCoroutine(ExecuteDelayed(delegationDelay, () => ObjectiveClosedDelegate(this)));
                }
                else
                {
                    ObjectiveClosedDelegate(this);
                }
            }
            // Each failed objective runs the same final-state guard, so a cycle among fail lists
            // stops once every member is Failed.
            foreach (var current in _failsObjectives)
            {
                current.FailObjective();
            }
        }

        public void DeactivateObjective()
        {
            // Only running objectives can be paused.
            if (_state != State.InProgress)
            {
                return;
            }
            _state = State.Inactive;
        }

        public void ReactivateObjective()
        {
            // This also turns a never-started objective into InProgress, skipping OnStart and the
            // added callback.
            if (_state != State.Inactive)
            {
                return;
            }
            _state = State.InProgress;
        }

        private IEnumerator ExecuteDelayed(int delay, Action action)
        {
            // Runs as a coroutine on this MonoBehaviour, so the callback fires only if the
            // component is still alive when the wait ends.
            yield return new WaitForSeconds(delay);
            action();
        }

        public enum State
        {
            Inactive,
            InProgress,
            Failed,
            Completed
        }

        public delegate void UpdateDelegate(Objective objective);

        public delegate void ClosedDelegate(Objective objective);

        public delegate void AddedDelegate(Objective objective);
    }
}

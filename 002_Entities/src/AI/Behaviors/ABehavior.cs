/*
 * Abstract base for commanded behaviors that adds cooldown, mana cost and trigger handling to
 * Workflow. Subclasses turn pointer input into a ParameterBag in PopulateParameterBag, reached
 * through GetParameterBag, and read a bag back in ResolveParameterBag, reached through
 * SetParameters. The cooldown counts down only when UpdateCooldown is called each frame and
 * restarts from CooldownTime on ResetCooldown. A single trigger slot serves both the micro and the
 * auto role.
 */
using AI.Behaviors.Triggers;
using AI.Control;
using Assemblies.Common.Enums;
using Configuration;
using Entities.Components;
using Entities.Elements;
using UnityEngine;

namespace AI.Behaviors
{
    using Utils;
    using Abilities;
    using AI.Behaviors.Triggers;
    using AI.Control;
    using Assemblies.Common.Enums;
    using Entities;
    using Entities.Components;
    using Entities.Components.Control;
    using Entities.Elements;
    using UnityEngine;

    public abstract class ABehavior : Workflow, IBehaviorValidator, ICooldown, IManaCost
    {
        /// <summary>
        /// Filled lazily from the runtime type name the first time Name is read while it is empty.
        /// </summary>
        string _name;
        bool _isMicroTrigger;
        bool _isAutoTrigger;
        bool _isAutoTriggerEnabled = true;
        /// <summary>
        /// Shared by SetMicroTrigger and SetAutoTrigger; calling both leaves both flags set and
        /// keeps only the last trigger.
        /// </summary>
        AI.Behaviors.Triggers.ABehaviorTrigger _trigger;
        /// <summary>
        /// Seconds left before the behavior is ready; it starts at CooldownTime and counts toward
        /// zero.
        /// </summary>
        private float _cooldownTimeRemaining;
        public float CooldownTime;
        public int ManaCost;

        protected abstract ParameterBag PopulateParameterBag(Vector2 position, RaycastHit2D[] hits, int hitCount);
        public abstract void ResolveParameterBag(ParameterBag parameterBag);

        public AbilityPerform Perform;
        public abstract bool HasCooldown();

        protected ABehavior(Commanded commanded) : base(commanded)
        {
            
        }

        public string Name
        {
            get
            {
                if (string.IsNullOrEmpty(_name))
                {
                    // ToString on a Type gives the namespace-qualified name, for example
                    // "AI.Behaviors.Attack.AttackMoveBehavior".
                    _name = GetType().ToString();
                }

                return _name;
            }
            set => _name = value;
        }

        public virtual int Priority => 0;

        public void Dismiss(ParameterBag parameterBag)
        {
            OnDismiss(parameterBag);
        }

        public virtual bool PreferToFinish()
        { return false; }

        protected virtual void OnDismiss(ParameterBag parameterBag)
        {
        }

        protected T GetComponent<T>()
        {
            return Commanded.GetComponent<T>();
        }

        public virtual bool HasRequisites()
        {
            return true;
        }

        public bool IsCooledDown()
        {
            // Allows a margin of 0.1 s: with 0.08 left, 0.08 - 0.1 = -0.02, which is at most zero,
            // so the behavior counts as ready.
            var valid = _cooldownTimeRemaining - 0.1f <= 0;
            return valid;
        }

        public void UpdateCooldown()
        {
            // Stops once the value is at or below zero, but the last step can overshoot by up to
            // one frame's deltaTime; IsCooledDown still treats that as ready.
            if (_cooldownTimeRemaining > 0)
            {
                _cooldownTimeRemaining -= Time.deltaTime;
            }
        }

        public void ResetCooldown()
        {
            _cooldownTimeRemaining = CooldownTime;
        }

        public float GetCooldownPercentage()
        {
            // Fraction still to wait: 1.5 s left of a 3 s cooldown gives 0.5, and the value is 1
            // right after ResetCooldown.
            return _cooldownTimeRemaining / CooldownTime;
        }

        public void SetCooldownPercentage(float precentage)
        {
            // Inverse of GetCooldownPercentage: 0.5 with a 3 s cooldown leaves 1.5 s to wait.
            _cooldownTimeRemaining = CooldownTime * precentage;
        }

        public float GetCooldownTime()
        {
            return CooldownTime;
        }

        public int GetManaCost()
        {
            return ManaCost;
        }

        /// <summary>
        /// Lets a running subclass claim an incoming behavior and bag as already covered by itself;
        /// the base claims none.
        /// </summary>
        public virtual bool Hijack(ABehavior behavior, ParameterBag parameterBag)
        {
            
            return false;
        }

        public virtual bool UpdateCursor(CursorControl cursorControl, ParameterBag bag)
        {
            // The base puts the cursor back to its default neutral state and reports that it did
            // not take over the cursor.
            cursorControl.SetState(CursorState.Default, ActionState.Neutral);
            return false;
        }

        public void SetMicroTrigger(ABehaviorTrigger trigger)
        {
            _isMicroTrigger = true;
            _trigger = trigger;
        }

        public void SetAutoTrigger(ABehaviorTrigger trigger)
        {
            _isAutoTrigger = true;
            _trigger = trigger;
        }

        /// <summary>
        /// Ignored unless an auto trigger is set, so the enabled flag only affects auto triggers.
        /// </summary>
        public void SetAutoTrigger(bool enabled)
        {
            if (_trigger == null || !_isAutoTrigger)
                return;
            _isAutoTriggerEnabled = enabled;
        }

        public bool HasAutoTrigger()
        {
            return _isAutoTrigger && _trigger != null;
        }

        public bool HasAutoTriggerEnabled()
        {
            return _isAutoTrigger && _trigger != null && _isAutoTriggerEnabled;
        }

        public bool HasMicroTrigger()
        {
            return _isMicroTrigger && _trigger != null;
        }

        /// <summary>
        /// Returns the shared slot whichever role set it, so this can be an auto trigger.
        /// </summary>
        public ABehaviorTrigger GetMicroTrigger()
        {
            return _trigger;
        }

        public bool HasTrigger()
        {
            return _trigger != null;
        }

        public TriggerResponse CheckAutoTrigger()
        {
            if (HasTrigger() && _isAutoTrigger && _isAutoTriggerEnabled)
            {
                return _trigger.CheckTrigger();
            }

            // When the auto trigger is not armed, callers get an inactive response with an empty
            // bag instead of null.
            return new TriggerResponse {Activate = false, ParameterBag = new ParameterBag()};
        }

        public void SetParameters(ParameterBag parameterBag)
        {
            ResolveParameterBag(parameterBag);
        }

        public virtual void VisualResponse(ParameterBag parameterBag)
        {
            MainCamera.Default.ShowMarkerOnCurrentMousePosition(Color.green);
        }

        /// <summary>
        /// The base check looks only at the cooldown; subclasses add target and cost checks by
        /// overriding.
        /// </summary>
        public virtual BehaviorValidation ValidateActivation(ParameterBag parameterBag)
        {
            if (!IsCooledDown())
                return new BehaviorValidation(Error.Cooldown);

            return new BehaviorValidation(Error.None);
        }

        public virtual BehaviorValidation ValidateAction(ParameterBag parameterBag)
        {
            return ValidateActivation(parameterBag);
        }

        public ParameterBag GetParameterBag(Vector2 position, RaycastHit2D[] hits, int hitCount)
        {
            return PopulateParameterBag(position, hits, hitCount);
        }

        protected static T GetHitSelectableComponent<T>(RaycastHit2D raycastHit2D) where T : UnityEngine.Component
        {
            return GetHitSelectableComponent<T>(raycastHit2D.collider);
        }

        protected static T GetHitSelectableComponent<T>(Collider2D collider2D) where T : UnityEngine.Component
        {
            // Goes from the hit collider through its Select component to the selectable's entity
            // and takes T from that entity. A null collider or a missing Select gives default.
            if (collider2D == null)
            {
                return default(T);
            }

            Select select = collider2D.GetComponent<Select>();
            return select != null ? select.Selectable.GetEntity().GetComponent<T>() : default(T);
        }
    }
}

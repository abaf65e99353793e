using System;
using Entities;
using Entities.Components;
using Entities.Components.Attack;
using JetBrains.Annotations;
using Placeables;
using Placeables.Components;
using UnityEngine;
using AI.Control;
using Entities.Components.Bars;

namespace AI.Commands
{
    /// <summary>
    /// Attacks a target
    /// </summary>
    public class AttackCommand : ACommand
    {
        /// <summary>
        /// The entity that should be attacked.
        /// </summary>
        private readonly Entity _target;

        /// <summary>
        /// The attaking components
        /// </summary>
        private readonly Attacker _attacker;

        /// <summary>
        /// The att method that should be used for this command.
        /// </summary>
        private readonly AttackMethod _method;

        /// <summary>
        /// The spot to attack when no entity is given; a magnitude under 0.1 is treated as "no
        /// position", so a spot at the origin cannot be attacked.
        /// </summary>
        private readonly Vector3 _position;

        /// <summary>
        /// The time when the attack started.
        /// </summary>
        private float _startedAttackTimestamp;

        /// <summary>
        /// Did the attack start?
        /// </summary>
        private bool _attackStarted;

        /// <summary>
        /// Creates the attack command and sets it up.
        /// </summary>
        /// <param name="method">The method that should be used in the attack. If the Entity has only one attack method it is safe to just pass it in.</param>
        /// <param name="behavior">The behavior to set the command for.</param>
        /// <param name="target">The target to attack.</param>
        public AttackCommand(AttackMethod method, Control.Workflow behavior, Entity target) : base(behavior)
        {
            _attacker = RequireComponent<Attacker>();
            _method = method;
            _target = target;
        }

        /// <summary>
        /// Attacks a spot instead of an entity; the target stays null, so the position branches
        /// decide everything.
        /// </summary>
        public AttackCommand(AttackMethod method, Control.Workflow behavior, Vector3 position) : base(behavior)
        {
            _attacker = RequireComponent<Attacker>();
            _method = method;
            _position = position;
        }

        protected override void OnStart() {}

        protected override void OnUpdate()
        {
            // Don't handle anything while the attack is busy
            if (_attackStarted) {
                return;
            }
            // Only when there is no position does a missing or dead target end the command; with a
            // position the ground attack goes on.
            if (_position.magnitude < 0.1f) if (!_target || !_target.IsAlive) {
                Deactivate(DeactivationReason.Success);
                return;
            }
            if (_target)
            {
                // Handle the case that the target moved beyond the range or the attacker was pushed too close during walking to the target
                if (!_attacker.IsInRange(_target) || _attacker.IsTooClose(_target))
                {
                    Deactivate(DeactivationReason.Success);
                    return;
                }

                // The timestamp check lets a command attack once: after Attack sets it, it is
                // never zero again.
                if (_attacker.CanAttack(_method) && Math.Abs(_startedAttackTimestamp) < 0.01f)
                {
                    Attack();
                }
            }
            else if (_position.magnitude > 0.1f)
            {
                // Handle the case that the target moved beyond the range or the attacker was pushed too close during walking to the target
                if (!_attacker.IsInRange(_position) || _attacker.IsTooClose(_position))
                {
                    Deactivate(DeactivationReason.Success);
                    return;
                }

                if (_attacker.CanAttack(_method) && Math.Abs(_startedAttackTimestamp) < 0.01f)
                {
                    Attack();
                }
            }
            else
            {
                Deactivate(DeactivationReason.Success);
            }
        }

        /// <summary>
        /// Performs the attack.
        /// </summary>
        private void Attack()
        {
            _attackStarted = true;
            _startedAttackTimestamp = Time.time;

            var animated = _attacker.GetComponent<Animated>();

            // Only rotate towards target if required. This is important
            // for attack methods who only could attack on the same height level,
            // leaving units in half the world to only deal area damage for example
            if (_method.RotateTowardsTarget && animated != null)
            {
                var towards = (_target ? (Vector2) _target.transform.position : (Vector2) _position);
                animated.SetDirectionTowards(towards);
            }

            _attacker.SendMessage("OnAttack", SendMessageOptions.DontRequireReceiver);

            var animation = _method.GetAnimation();
            if (animation != null && animated && animated.GetClip(animation.Name, true))
            {
                var clip = animated.GetClip(animation.Name, true);
                // Spare time per attack beyond the clip. For example, speed 2 and a 0.8 s clip
                // give 0.5 - 0.8 = -0.3, so the clip must play faster.
                var additionalTimeToWait = 1.0f / _method.AttackSpeed.GetModifiedValue() - clip.Length;
                var speedModifier = 1f;

                if (additionalTimeToWait < 0.0f)
                {
                    // Speeds the clip up to fit one attack period. With speed 2 and a 0.8 s clip
                    // this gives 2 / 1.25 = 1.6, so the clip lasts 0.5 s.
                    speedModifier = _method.AttackSpeed.GetModifiedValue() / (1.0f / clip.Length);
                }
                
                // Damage is dealt from the clip trigger and the command ends when the clip
                // finishes, so it stays busy until then.
                animated.SetClip(animation.Name, false, DoDamage, AttackDone, speedModifier); //Start the attack animation
            }
            else
            {
                // no animation, do damage right away
                DoDamage();
                AttackDone();
            }
        }

        /// <summary>
        /// Called when the attack is done.
        /// </summary>
        private void AttackDone()
        {
            Deactivate(DeactivationReason.Success);
        }

        /// <summary>
        /// Does the damage with the attack when an impact trigger is present in the animation clip.
        /// </summary>
        /// <param name="trigger">The trigger.</param>
        private void DoDamage(Animations.AnimationClipTrigger trigger)
        {
            // The attacker may die mid-animation; no damage is dealt then.
            if (!GetCommanded().GetComponent<Entity>().IsAlive)
            {
                Deactivate(DeactivationReason.Immediate);
                return;
            }
            // Only the "Perform" trigger deals damage; other triggers in the clip are ignored.
            if (trigger.Name == "Perform")
            {
                DoDamage();
            }
        }
        
        private void DoDamage()
        {
            if (!GetCommanded().GetComponent<Entity>().IsAlive)
            {
                Deactivate(DeactivationReason.Immediate);
                return;
            }

            _attacker.SendMessage("OnAttackImpact", SendMessageOptions.DontRequireReceiver);
            // A target destroyed before impact ends the attack unless a ground position is set.
            if (_target == null) if (_position.magnitude < 0.1f) {
                Deactivate(DeactivationReason.Success);
                return;
            }
            _attacker.Attack(_method, _target, _position, _startedAttackTimestamp);
        }

        public override bool DelayDeactivation()
        {
            return false;
        }

        protected override void OnDeactivated(DeactivationReason reason)
        {
            // Runs for every reason, so the entity must have an Animated component.
            RequireComponent<Animated>().ResetClip();
        }
    }
}

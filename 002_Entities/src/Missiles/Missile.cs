/*
 * Drives a pooled projectile from launch to return. FireOn records the owner, attack type,
 * callback and either a target entity or a position, then Fire faces the sprite and starts the
 * FireMovement coroutine. The coroutine steps the rigidbody toward a fixed end point on each
 * physics step, reports the impact, plays the destruct effect and hands the trail back to the
 * effect pool. ScheduleReturn hides the sprite and gives the missile back to MissilePool about a
 * second later. Activate and Deactivate reset speed and stop running coroutines so the missile can
 * be reused.
 */
using System;
using System.Collections;
using Effects;
using UnityEngine;
using Modifiers;
using Entities;
using Entities.Components.Attack;
using Entities.Components.Audio;
using Services;
using Entities.Components;

namespace Missiles
{
    public class Missile : MonoBehaviour
    {
        public ModifierConfig ModifierConfig;
        
        public string MissileConfigName;
        
        public Entity Target;

        public Vector2 TargetPosition;

        public EffectConfig TrailEffect;
        
        public EffectConfig DestructEffect;
        
        public Rigidbody2D RigidBody;

        public float Speed = 15;

        /// <summary>
        /// Per-flight speed. Activate and Deactivate put it back to Speed, so any change lasts for
        /// one flight only.
        /// </summary>
        public float AdjustedSpeed = 15;

        public AttackType AttackType = AttackType.Piercing;
        
        protected Player OwningPlayer;

        private Effect _trailEffect;

        public Action<MissileImpact> ImpactCallback;
        
        public void Scale(float scale = 1f)
        {
            transform.localScale = new Vector3(1,1,1) * scale;
        }
        
        public void Deactivate()
        {
            AdjustedSpeed = Speed;
            StopAllCoroutines();
            gameObject.SetActive(false);
            // Clearing the callback on deactivation keeps a reused missile from reporting hits to
            // an earlier shooter.
            ImpactCallback = null;
        }

        public void Activate()
        {
            AdjustedSpeed = Speed;
            StopAllCoroutines();
            gameObject.GetComponent<SpriteRenderer>().enabled = true;
            gameObject.SetActive(true);
        }

        public virtual void FireOn(Player owningPlayer, Entity target, AttackType attackType, Action<MissileImpact> impactCallback = null, bool randomizeDirection = false)
        {
            AttackType = attackType;
            OwningPlayer = owningPlayer;
            ImpactCallback = impactCallback;
            Target = target;
            
            Fire(randomizeDirection);
        }

        public virtual void FireOn(Player owningPlayer, Vector2 targetPosition, AttackType attackType, Action<MissileImpact> impactCallback = null, bool randomizeDirection = false)
        {
            AttackType = attackType;
            OwningPlayer = owningPlayer;
            ImpactCallback = impactCallback;
            TargetPosition = targetPosition;
            
            Fire(randomizeDirection);
        }

        protected virtual void Fire(bool randomizeDirection)
        {
            if (randomizeDirection) {
                GetComponent<Animated>().SetRandomDirection();
            } else {
                GetComponent<Animated>().SetDirectionTowards(GetTargetPosition());
            }
            
            // The end point is computed once here, so a moving target entity is not followed; the
            // missile flies to where the target stood at launch.
            StartCoroutine(FireMovement(GetTargetPosition()));
        }

        protected virtual IEnumerator FireMovement(Vector3 end)
        {
            // Only end points with both coordinates above zero get the flight, impact and effects.
            // Any other end point goes straight to the delayed return.
            if (end.x > 0 && end.y > 0) {
                if (TrailEffect != null) {
                    _trailEffect = EffectPool.Default.GetEffect(TrailEffect, gameObject);
                    _trailEffect.Play();
                }

                float sqrRemainingDistance = ((Vector2)transform.position - (Vector2)end).sqrMagnitude;

                // Speed holds the inverse of the move speed (see MissileConfig), so this is the
                // move speed per second times the fixed step.
                var inverseMoveTime = 1 / AdjustedSpeed;
                // Stops once within about 0.316 units, the square root of 0.1. Example:
                // AdjustedSpeed 0.1 gives 1 / 0.1 × 0.02 = 0.2 units per 0.02-second physics step.
                while (sqrRemainingDistance > 0.1) {
                    Vector3 newPosition = Vector3.MoveTowards(RigidBody.position, end, inverseMoveTime * Time.fixedDeltaTime);
                    RigidBody.MovePosition(newPosition);
                    sqrRemainingDistance = ((Vector2)transform.position - (Vector2)end).sqrMagnitude;
                    // Waiting for the fixed update keeps the loop in step with MovePosition, which
                    // the physics engine applies during its simulation step.
                    yield return new WaitForFixedUpdate();
                }

                Impact();

                if (DestructEffect) {
                    var effect = EffectPool.Default.GetEffect(DestructEffect, (Vector2)transform.position, false);
                    effect.Play();
                }

                if (_trailEffect != null) {
                    EffectPool.Default.ReturnEffect(_trailEffect);
                    _trailEffect = null;
                }
            }

            StartCoroutine(ScheduleReturn());
        }

        /// <summary>
        /// Counts fixed steps until one second of fixed time has passed, about 50 steps at 0.02
        /// seconds, before returning the missile.
        /// </summary>
        protected IEnumerator ScheduleReturn()
        {
            GetComponent<SpriteRenderer>().enabled = false;
            var time = 0f;
            while (time < 1f) {
                time += Time.fixedDeltaTime;
                yield return new WaitForFixedUpdate();
            }
            
            MissilePool.Default.ReturnMissile(this);
        }

        private Vector2 GetTargetPosition()
        {
            // A target entity wins over TargetPosition whenever one is set. Unity's null check
            // also treats a destroyed target as missing.
            if (Target != null) {
                return Target.transform.position;
            }

            return TargetPosition;
        }

        private void Impact() 
        {
            // DontRequireReceiver keeps the message from logging an error when no component
            // handles AudioTrigger.
            gameObject.SendMessage("AudioTrigger", new AudioClipTrigger { Group = "Attack", Name = "Impact" }, SendMessageOptions.DontRequireReceiver);
            if (ImpactCallback != null) {
                // Target is null for position shots, so callbacks must handle a missing entity.
                // Position is where the missile ended up.
                ImpactCallback(new MissileImpact { Target = Target, Position = transform.position});
            }
        }
        
        public void OnDrawGizmos()
        {
            Debug.DrawLine(transform.position, GetTargetPosition());
        }
    }
}

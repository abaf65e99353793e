/*
 * Lets a missile hit entities by trigger collision along its path instead of only at the end
 * point. Each entering Entity that passes TargetValidator gets an impact callback, and any entity
 * does when no validator is set. With DestroyOnCollision the missile returns to the pool at the
 * first hit; otherwise it keeps flying and can hit more. Reaching the end point returns the
 * missile without calling the impact callback.
 */
using System.Collections;
using Effects;
using Entities;
using Entities.Components.Audio;
using Entities.Components.Attack;
using Services;
using UnityEngine;

namespace Missiles
{
    public class PhysicsMissile : Missile
    {
        public bool DestroyOnCollision;

        public TargetValidator TargetValidator;

        /// <summary>
        /// Separate from the base class's private trail field. _return hands it back to the pool
        /// and clears it.
        /// </summary>
        private Effect _trailEffect;

        private void Impact(Entity target) 
        {
            gameObject.SendMessage("AudioTrigger", new AudioClipTrigger { Group = "Attack", Name = "Impact" }, SendMessageOptions.DontRequireReceiver);
            if (ImpactCallback != null) {
                ImpactCallback(new MissileImpact { Target = target, Position = transform.position});
            }
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            var targetEntity = other.GetComponent<Entity>();
            if (targetEntity != null) {
                if (TargetValidator == null || TargetValidator.ValidateTarget(OwningPlayer, targetEntity, AttackType)) {
                    Impact(targetEntity);
                    if (DestroyOnCollision) {
                        _return();
                    }
                }
            }
        }
        
        /// <summary>
        /// Plays the destruct effect at the current spot, returns the trail and gives the missile
        /// straight back to the pool, without the base class's one-second delay.
        /// </summary>
        private void _return() 
        {
            if (DestructEffect) {
                var effect = EffectPool.Default.GetEffect(DestructEffect, (Vector2)transform.position, false);
                effect.Play();
            }
            
            if (_trailEffect != null) {
                EffectPool.Default.ReturnEffect(_trailEffect);
                _trailEffect = null;
            }

            MissilePool.Default.ReturnMissile(this);
        }

        protected override IEnumerator FireMovement(Vector3 end)
        {
            if (_trailEffect != null) {
                _trailEffect.Play();
            } else if (TrailEffect != null) {
                _trailEffect = EffectPool.Default.GetEffect(TrailEffect, gameObject);
                _trailEffect.Play();
            }

            // Unlike the base class, this distance includes z, so the end point's z counts toward
            // the 0.1 threshold.
            float sqrRemainingDistance = (transform.position - end).sqrMagnitude;

            var inverseMoveTime = 1 / AdjustedSpeed;
            while (sqrRemainingDistance > 0.1) {
                // A disabled component ends the flight early; the missile then still returns
                // through _return.
                if (!enabled) {
                    break;
                }
                
                Vector3 newPosition = Vector3.MoveTowards(RigidBody.position, end, inverseMoveTime * Time.fixedDeltaTime);
                RigidBody.MovePosition(newPosition);
                sqrRemainingDistance = (transform.position - end).sqrMagnitude;
                yield return new WaitForFixedUpdate();
            }
            
            _return();
        }
    }
}

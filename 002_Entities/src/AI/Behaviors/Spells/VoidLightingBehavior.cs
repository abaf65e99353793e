/*
 * Channelled spell that strikes one random entity in the target area every half second. It keeps
 * going until the duration ends or channelling stops. A strike never repeats the entity hit by the
 * strike just before it. When no other entity is available, it hits a random point within Radius
 * of Position and damages no one.
 */
using System.Collections;
using System.Collections.Generic;
using Assemblies.Common.Enums;
using Effects;
using Entities;
using Entities.Components.Control;
using UnityEngine;
using Random = UnityEngine.Random;

namespace AI.Behaviors.Spells
{
    public class VoidLightingBehavior : ACastBehavior
    {
        /// <summary>
        /// A single cached wait is shared by every tick. It reads a compile-time const, so the
        /// declaration order of the two fields doesn't matter.
        /// </summary>
        private static readonly WaitForSeconds PauseInterval = new WaitForSeconds(PauseIntervalDuration);
        private const float PauseIntervalDuration = 0.5f;
        private float _elapsedTime;
        private Entity _lastTarget;

        public VoidLightingBehavior(Commanded commanded) : base(commanded)
        {
        }

        protected override void OnDoSpell()
        {
            Channeling = true;
            _elapsedTime = 0;
            _lastTarget = null;
            Commanded.StartCoroutine(DoDamageInIntervals());
        }

        private IEnumerator DoDamageInIntervals()
        {
            // Damage lands before each wait. For example, with EndAfterTime 2, strikes land at 0,
            // 0.5, 1 and 1.5 seconds, four in all.
            while (_elapsedTime < EndAfterTime)
            {
                Entity target = GetRandomTarget();
                if (target != null)
                {
                    _lastTarget = target;
                    DoDamage(target.transform.position, new List<Entity> {target});
                }
                else
                {
                    Vector2 position = Position + Radius * Random.insideUnitCircle;
                    DoDamage(position, new List<Entity>());
                }

                // Channeling is checked after the strike, so at least one strike lands even if
                // channelling ends at once.
                if (!Channeling)
                {
                    break;
                }

                yield return PauseInterval;
                _elapsedTime += PauseIntervalDuration;
            }
        }

        private Entity GetRandomTarget()
        {
            List<Entity> entities = GetAffectedEntities(Position);
            if (_lastTarget != null)
            {
                entities.Remove(_lastTarget);
            }

            // The field is cleared here and set again by the caller only when a target is found.
            // After a tick with no target, the previous entity can be struck again.
            _lastTarget = null;

            return entities.Count > 0 ? entities[Random.Range(0, entities.Count)] : null;
        }

        /// <summary>
        /// This empty override turns off the base class's target effect scaling.
        /// </summary>
        protected override void ScaleTargetEffect()
        {
        }
    }
}

/*
 * Makes its carrier go after goblins. On each Update, if the current goblin target is no longer
 * alive and active, it scans a circle around the carrier for goblins and queues an attack task on
 * the carrier's Commanded component. It removes itself from the carrier when it is told a goblin
 * entity was killed. The icon bubble comes from the ShowIconModifier base, whose apply, remove and
 * update logic runs first in each override.
 */
using Abilities.Response;
using Configuration;
using Effects;
using Entities;
using Entities.Components;
using Entities.Components.Control;
using Entities.Units.Chaos;
using JetBrains.Annotations;
using Modifiers;
using Services;
using UI;
using UnityEngine;
using Utils;

namespace Modifiers
{
    [UsedImplicitly]
    public class ConsumeGoblinModifier : ShowIconModifier
    {
        /// <summary>
        /// Set by ApplyModifier and cleared on removal; Update and EntityKill use it to reach the
        /// carrier.
        /// </summary>
        private Modifiable _modifiable;

        /// <summary>
        /// The goblin now being attacked, kept across frames so that no rescan happens while it
        /// stays alive and active.
        /// </summary>
        private Entity _target;

        /// <summary>
        /// Fixed buffer for OverlapCircleNonAlloc: at most 20 colliders are seen per scan.
        /// </summary>
        private readonly Collider2D[] _hitColliders = new Collider2D[20];

        public ConsumeGoblinModifier(IconConfig iconConfig)
            : base(iconConfig)
        {
        }

        public override Effect Effect
        {
            get { return null; }
        }

        public override void ApplyModifier(Modifiable modifiable)
        {
            base.ApplyModifier(modifiable);
            _modifiable = modifiable;
        }

        public override void RemovedModifier(Modifiable modifiable)
        {
            base.RemovedModifier(modifiable);
            _modifiable = null;
        }

        /// <summary>
        /// Any killed entity that has a Goblin component ends the modifier, not only the current
        /// target.
        /// </summary>
        public override void EntityKill(Entity entity)
        {
            if (entity != null && entity.GetComponent<Goblin>() != null && _modifiable != null)
            {
                _modifiable.RemoveModifier(this);
            }
        }

        public override void Update()
        {
            base.Update();

            if (_target != null && _target.IsAlive && _target.Active)
            {
                return;
            }

            _target = null;

            // Scans a radius of 4 around the carrier, filtered by the Selectable mask.
            var count = Physics2D.OverlapCircleNonAlloc(_modifiable.transform.position, 4, _hitColliders,
                MaskExtensions.GetMask(Mask.Selectable));
            for (var index = 0; index < count; index++)
            {
                var entity = GetHitSelectableEntity(_hitColliders[index]);
                if (entity != null && entity.IsAlive && entity.Active && entity.GetComponent<Goblin>() != null)
                {
                    _target = entity;

                    var parameterBag = new AI.ParameterBag
                    {
                        TargetObject = entity
                    };

                    var commanded = _modifiable.GetComponent<Commanded>();
                    var behaviorTask =
                        new BehaviorTask(commanded.GetBehavior<AI.Behaviors.Attack.AttackTargetBehavior>(),
                            parameterBag);
                    commanded.QueueTask(behaviorTask, true);
                }
            }
        }

        /// <summary>
        /// Maps a hit collider to its entity through the Select element's Selectable; a null
        /// collider or a missing Select component gives null.
        /// </summary>
        private static Entity GetHitSelectableEntity(Collider2D collider2D)
        {
            if (collider2D == null)
            {
                return null;
            }

            var s = collider2D.GetComponent<Entities.Elements.Select>();
            return s != null ? s.Selectable.GetEntity() : null;
        }
    }
}

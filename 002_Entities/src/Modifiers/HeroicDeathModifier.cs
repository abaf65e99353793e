/*
 * Turns a hero's death into a stun that ends in revival or death. While the modifier is applied,
 * damage and hp changes are clamped. Once hitpoints reach 35 or less, Update marks the hero not
 * alive, removes negative modifiers, stuns it and plays a stun clip. On removal, hitpoints above
 * 350 revive the hero after an unstun clip; otherwise a death clip plays, a corpse may be placed
 * and the entity goes back to its pool.
 */
using System;
using System.Collections;
using Assemblies.Common;
using Effects;
using Entities;
using Entities.Components;
using Entities.Components.Attack;
using Entities.Components.Bars;
using Entities.Components.Control;
using JetBrains.Annotations;
using Maps;
using Objects;
using Services;
using UnityEngine;
using Utils;

namespace Modifiers
{
    [UsedImplicitly]
    public class HeroicDeathModifier : Modifier
    {
        /// <summary>
        /// Hitpoint level that triggers the stun; the revive check in RemovedModifier uses ten
        /// times this value, 350.
        /// </summary>
        private const int StunHitpointsTrashold = 35;

        /// <summary>
        /// Both are set in ApplyModifier, which must run before Update, ModifyDefense or
        /// RemovedModifier, since those read them directly.
        /// </summary>
        private Entity _entity;
        private Healthy _healthy;

        public override Effect Effect
        {
            get { return null; }
        }

        public override void ApplyModifier(Entities.Components.Modifiable modifiable)
        {
            _entity = modifiable.GetEntity();
            _healthy = _entity.GetComponent<Healthy>();
        }

        /// <summary>
        /// With no Animated component, neither path runs. With one but no matching clip, the finish
        /// callback runs at once.
        /// </summary>
        public override void RemovedModifier(Entities.Components.Modifiable modifiable)
        {
            if (_healthy.CurrentHitpoints > StunHitpointsTrashold * 10)
            {
                var animated = _entity.GetComponent<Animated>();
                if (animated != null)
                {
                    var clip = animated.GetClip("UnstunHero");
                    if (clip != null)
                    {
                        animated.SetClip("UnstunHero", false, null,
                            OnUnstunHeroAnimationFinish);
                    }
                    else
                    {
                        OnUnstunHeroAnimationFinish();
                    }
                }
            }
            else
            {
                var animated = _entity.GetComponent<Animated>();
                if (animated != null)
                {
                    var clip = animated.GetClip("DieHero");
                    if (clip != null)
                    {
                        animated.SetClip("DieHero", false, null, OnDieHeroAnimationFinish);
                    }
                    else
                    {
                        OnDieHeroAnimationFinish();
                    }
                }
            }
        }

        /// <summary>
        /// Makes the hero alive again and lifts the stun set in Update, then drops the entity
        /// reference.
        /// </summary>
        private void OnUnstunHeroAnimationFinish()
        {
            Debug.Log("unstun");
            _entity.SetIsAlive(true);
            _entity.GetComponent<Commanded>().UnStun();
            _entity = null;
        }

        /// <summary>
        /// Places a corpse only if the asset provider has one for this entity ID. The corpse copies
        /// the current sprite, the direction's FlipX value and the owning player. The entity then
        /// goes back to the pool.
        /// </summary>
        private void OnDieHeroAnimationFinish()
        {
            var corpse = ZallaraGameAssetProvider.Default.GetDeadUnitsWithIdentifier(_entity.ID);
            if (corpse != null)
            {
                var deadUnit = UnityEngine.Object.Instantiate<DeadUnit>(corpse);
                var animated = _entity.GetComponent<Animated>();
                deadUnit.SetSprite(animated.CurrentSprite, animated.GetDirection().FlipX());
                deadUnit.SetPlayer(_entity.GetComponent<Loyal>().Player);
                Map.Default.Place(deadUnit, _entity.transform.position);
            }

            EntityPool.Default.Return(_entity);
            _entity = null;
        }

        public override void ModifyAttack(Entities.Components.Attack.AttackData attackData)
        {
        }

        /// <summary>
        /// Damage never takes hitpoints below 10: with 30 hitpoints, 50 damage becomes 20, and at
        /// 10 hitpoints or less any damage becomes 0.
        /// </summary>
        public override void ModifyDefense(Entities.Components.Attack.AttackData attackData)
        {
            attackData.Damage = Math.Min(attackData.Damage, Math.Max(0, _healthy.CurrentHitpoints - 10));
        }

        /// <summary>
        /// Cancels only losses larger than current hitpoints; a loss exactly equal to them goes
        /// through.
        /// </summary>
        public override void ModifyHp(HPChange change)
        {
            if (change.Points * -1 > change.Entity.GetComponent<Healthy>().CurrentHitpoints)
            {
                change.Points = 0;
            }
        }

        /// <summary>
        /// Waits 0.1 seconds, then plays StunHero once if that clip exists.
        /// </summary>
        private IEnumerator PlayDeadDelayed()
        {
            yield return new WaitForSeconds(0.1f);

            var animated = _entity.GetComponent<Animated>();
            if (animated != null)
            {
                var clip = animated.GetClip("StunHero");
                if (clip != null)
                {
                    animated.SetClip("StunHero", false);
                }
            }
        }

        public override void EntityKill(Entity entity)
        {
        }

        /// <summary>
        /// Setting IsAlive to false makes this block run once until the hero is revived. The stun,
        /// the task clearing and the coroutine are skipped if the hero is already stunned.
        /// </summary>
        public override void Update()
        {
            if (_healthy.CurrentHitpoints <= StunHitpointsTrashold && _entity.IsAlive)
            {
                _entity.SetIsAlive(false);

                var modifiable = _entity.GetComponent<Modifiable>();
                if (modifiable != null)
                {
                    modifiable.RemoveAllNegativeModifiers(false);
                }
                var commanded = _entity.GetComponent<Commanded>();
                if (!commanded.IsStunned)
                {
                    commanded.Stun();
                    commanded.ClearTasks();
                    commanded.StartCoroutine(PlayDeadDelayed());
                }
            }
        }
    }
}

/*
 * Plays a pooled visual effect on the modified entity while the modifier is applied. ApplyModifier
 * takes an effect from the default pool, sourced on the modifiable, and keeps it in Effect so
 * RemovedModifier can hand it back.
 */
using System;
using Entities;
using Entities.Components;
using Entities.Components.Attack;
using Effects;
using JetBrains.Annotations;
using UnityEngine;

namespace Modifiers.Traits
{
    [Serializable]
    [UsedImplicitly]
    public class EffectModifierTrait : ModifierTrait
    {
        [HideInInspector]
        public Effect Effect;

        public EffectSetup EffectSetup;

        public EffectModifierTrait() : base()
        {
        }

        public override void ApplyModifier(Modifiable modifiable)
        {
            if (this.EffectSetup == null || this.EffectSetup.Config == null)
            {
                return;
            }

            var effectData = new EffectInput(this.EffectSetup)
            {
                SourceEntity = modifiable.gameObject
            };
            this.Effect = EffectPool.Default.GetEffect(effectData);
            this.Effect.Play();
        }

        public override void RemovedModifier(Modifiable modifiable)
        {
            // Nothing is returned when apply was skipped for a missing setup or config. An effect
            // whose setup has BindObject false is not handed back here.
            if (this.Effect == null || !this.EffectSetup.BindObject)
            {
                return;
            }

            EffectPool.Default.ReturnEffect(this.Effect);
        }

        public override void ModifyAttack(AttackData attackData)
        {
        }

        public override void ModifyDefense(AttackData attackData)
        {
        }

        public override void ModifyHp(HPChange change)
        {
        }

        public override void EntityKill(Entity entity)
        {
        }

        public override void Update()
        {
        }
    }
}

/*
 * A modifier that, when applied, plays an optional effect on the target and strips the target's
 * negative modifiers at once. Its attack, defense, hp, kill and update hooks do nothing, and
 * RemovedModifier only hands the effect back to the pool.
 */
using Entities;
using Entities.Components.Attack;
using UnityEngine;
using Effects;
using Entities.Attributes;

namespace Modifiers
{
    public class CleansingModifier : Modifier
    {
        private Effect _effect;
        public EffectConfig EffectConfig;
        
        public override Effect Effect
        {
            get { return _effect; }
        }

        public override void ApplyModifier(Entities.Components.Modifiable modifiable)
        {
            if (EffectConfig != null) {
                _effect = EffectPool.Default.GetEffect( EffectConfig, modifiable.gameObject);
                _effect.Play();
            }
            
            // Runs once, at apply time; negative modifiers added later are not removed by this
            // modifier.
            modifiable.RemoveAllNegativeModifiers(true);
        }

        public override void RemovedModifier(Entities.Components.Modifiable modifiable)
        {
            // Skips the return when no effect was started or when no pool is available.
            if (EffectConfig == null || _effect == null || EffectPool.Default == null) {
                return;
            }
            
            EffectPool.Default.ReturnEffect(_effect);
            _effect = null;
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

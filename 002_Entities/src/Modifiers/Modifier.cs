/*
 * Defines the hooks every modifier implements: apply and remove on a Modifiable, adjust outgoing
 * and incoming attack data, adjust hp changes, react to kills, and update each frame. Modifier
 * adds a visual effect and the classification properties that ModifierConfig.Attach fills in.
 */
using System;
using Effects;
using Entities;
using Entities.Components;
using Entities.Components.Attack;

namespace Modifiers
{
    public abstract class ModifierTrait
    {
        public abstract void ApplyModifier(Modifiable modifiable);

        public abstract void RemovedModifier(Modifiable modifiable);

        public abstract void ModifyAttack(AttackData attackData);

        public abstract void ModifyDefense(AttackData attackData);

        public abstract void ModifyHp(HPChange change);

        public abstract void EntityKill(Entity entity);

        public abstract void Update();

        /// <summary>
        /// Returns true by default; DamageAbsorbModifier overrides it to report an empty pool.
        /// </summary>
        public virtual bool IsValid()
        {
            return true;
        }

        public virtual string Description()
        {
            return string.Empty;
        }
    }

    public abstract class Modifier : ModifierTrait
    {
        public abstract Effect Effect { get; }

        public ModifierEffect AlignmentType { get; set; }

        public ModifierAffect AffectingType { get; set; }

        public ModifierApplication Application { get; set; }

        public ModifierType Type { get; set; }

        public AttackType AttackType { get; set; }

        public virtual bool StackEffectOverHead
        {
            get { return false; }
        }

        public bool Dispellable { get; set; }
    }
}

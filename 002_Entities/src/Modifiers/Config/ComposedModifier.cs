/*
 * Combines several ModifierTrait objects into one modifier by forwarding every lifecycle hook to
 * each trait in list order. The hooks cover apply, removal, attack and defense changes, hp
 * changes, kills and per-update ticks. Traits run in sequence on the same AttackData or HPChange,
 * so a later trait sees what earlier ones changed.
 */
using System.Collections.Generic;
using Effects;
using Entities;
using Entities.Attributes;
using Entities.Components.Attack;
using UnityEngine;

namespace Modifiers.Config
{
    public class ComposedModifier : Modifier
    {
        public TargetValidator TargetValidator;

        /// <summary>
        /// Starts empty, and an empty list makes the modifier do nothing. Order matters, since each
        /// hook visits traits from first to last.
        /// </summary>
        public List<ModifierTrait> Traits = new List<ModifierTrait>();

        public override void ApplyModifier(Entities.Components.Modifiable modifiable)
        {
            foreach (var modifier in Traits) {
                modifier.ApplyModifier(modifiable);
            }
        }

        public override void RemovedModifier(Entities.Components.Modifiable modifiable)
        {
            foreach (var modifier in Traits) {
                modifier.RemovedModifier(modifiable);
            }
        }

        /// <summary>
        /// Each trait receives the same AttackData object in turn, so damage changes add up in list
        /// order.
        /// </summary>
        public override void ModifyAttack(AttackData attackData)
        {
            foreach (var modifier in Traits) {
                modifier.ModifyAttack(attackData);
            }
        }

        public override void ModifyDefense(AttackData attackData)
        {
            foreach (var modifier in Traits) {
                modifier.ModifyDefense(attackData);
            }
        }

        public override void ModifyHp(HPChange change)
        {
            foreach (var modifier in Traits) {
                modifier.ModifyHp(change);
            }
        }

        public override void EntityKill(Entities.Entity entity)
        {
            foreach (var modifier in Traits) {
                modifier.EntityKill(entity);
            }
        }

        public override void Update()
        {
            foreach (var modifier in Traits) {
                modifier.Update();
            }
        }

        public override Effect Effect { get; }
    }
}

/*
 * Describes one form of a morphing entity (its attack methods, its abilities, and an optional
 * modifier and effector) and switches an entity into or out of it. Attach replaces the active
 * attack methods with this form's, enables its abilities, adds its modifier, and places a pooled
 * effector that it registers with the entity's Modifiable. Detach disables the abilities, removes
 * the modifier and returns the effector to the pool. It leaves the attack methods for the next
 * Attach to reset.
 */
using System;
using System.Collections.Generic;
using AI.Behaviors.Configs;
using Effectors;
using Entities.Components.Attack.Configs;
using Entities.Components.Control;
using Modifiers;
using Services;

namespace Entities.Components
{
    [Serializable]
    public class Morph
    {
        public string Form;
        public List<AttackMethodConfig> AttackMethods = new List<AttackMethodConfig>();
        public List<BehaviorConfig> Abilities = new List<BehaviorConfig>();
        public EffectorConfig Effector;
        public ModifierConfig Modifier;

        public void Attach(Entity entity)
        {
            var attacker = entity.GetComponent<Attacker>();
            var commanded = entity.GetComponent<Commanded>();
            var modifiable = entity.GetComponent<Modifiable>();
            attacker.DeactivateAllAttackMethods();
            foreach (var am in AttackMethods)
            {
                attacker.ActivateAttackMethod(am.name);
            }
            foreach (var ab in Abilities)
            {
                _enableAbility(commanded, ab.Identifier);
            }
            if (Modifier != null)
            {
                modifiable.AddModifier(Modifier);              
            }
            if (Effector != null)
            {
                // The effector carries the form's modifier config and is placed on the entity's
                // GameObject for its owning player. Registering it lets Detach find it again by
                // config name.
                var effector = EffectorPool.Default.GetEffector(Effector);
                effector.ModifierConfig = Modifier;
                effector.Place(entity.GetComponent<Loyal>().Player, entity.gameObject);
                modifiable.AddEffector(effector);
            }
        }

        public void Detach(Entity entity)
        {
            var commanded = entity.GetComponent<Commanded>();
            var modifiable = entity.GetComponent<Modifiable>();
            foreach (var ab in Abilities)
            {
                _disableAbility(commanded, ab.Identifier);
            }
            if (Modifier != null)
            {
                modifiable.RemoveModifier(Modifier);
            }
            if (Effector != null)
            {
                var effector = modifiable.RemoveEffector(Effector.name);
                effector.Return();
            }
        }

        private void _disableAbility(AbilityComponent commanded, string identifier)
        {
            commanded.GetAbilityMeta(identifier).Disabled = true;
        }

        private void _enableAbility(AbilityComponent commanded, string identifier)
        {
            commanded.GetAbilityMeta(identifier).Disabled = false;
        }
    }
}

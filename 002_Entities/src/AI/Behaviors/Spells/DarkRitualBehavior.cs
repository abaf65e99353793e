/*
 * Dispels modifiers from one target and turns each removed modifier into hit points and energy for
 * the caster. Owned or allied targets lose their negative modifiers; others lose their positive
 * ones. ValidateTarget refuses a target with nothing to remove, and DoDamage replaces the usual
 * damage step with this dispel and payout.
 */
using System.Collections.Generic;
using Entities;
using Entities.Components;
using Entities.Components.Attack;
using Entities.Components.Bars;
using UnityEngine;
using Utils;

namespace AI.Behaviors.Spells
{
    public class DarkRitualBehavior : ACastBehavior
    {
        /// <summary>
        /// Hit points given to the caster per removed modifier; the next field is the energy per
        /// modifier. Both are set by the config.
        /// </summary>
        public int HitPointsPerDispell;
        public int EnergyPointsPerDispell;

        public DarkRitualBehavior(Entities.Components.Control.Commanded commanded) : base(commanded)
        {
            SetMicroTrigger(new Micro.DarkRitualTrigger(Commanded, this));
            SetAutoTrigger(new Micro.DarkRitualTrigger(Commanded, this));
        }

        protected override BehaviorValidation ValidateTarget(Entity target)
        {
            var loyalty = Commanded.GetComponent<Loyal>();
            if (target == null)
            {
                return new BehaviorValidation(Assemblies.Common.Enums.Error.InvalidTarget);
            }

            var targetModifiable = target.GetComponent<Modifiable>();
            var targetLoyalty = target.GetComponent<Loyal>();
            // Rejects a target or caster lacking Modifiable or Loyal. Then rejects allies with no
            // negative modifier and enemies with no positive one.
            if (targetModifiable == null || targetLoyalty == null || loyalty == null)
            {
                return new BehaviorValidation(Assemblies.Common.Enums.Error.InvalidTarget);
            }

            // Writes the target's negative modifier count to the Unity console on every
            // validation.
            Debug.Log(targetModifiable.GetNegativeModifierCount(true));
            
            if (loyalty.IsOwnedOrAlly(targetLoyalty) && targetModifiable.GetNegativeModifierCount(true) == 0)
            {
                return new BehaviorValidation(Assemblies.Common.Enums.Error.InvalidTarget);
            }
            
            if (!loyalty.IsOwnedOrAlly(targetLoyalty) && targetModifiable.GetPositiveModifierCount(true) == 0)
            {
                return new BehaviorValidation(Assemblies.Common.Enums.Error.InvalidTarget);
            }

            return new BehaviorValidation(Assemblies.Common.Enums.Error.None);
        }

        protected override void DoDamage(Vector2 position, List<Entity> affectedEntities)
        {
            OnDoTargetSpellEffect(position);
            var loyalty = Commanded.GetComponent<Loyal>();
            var targetLoyalty = Target.GetComponent<Loyal>();
            var targetModifiable = Target.GetComponent<Modifiable>();
            if (targetModifiable != null)
            {
                // The count is taken before the modifiers are removed, and it drives the payout
                // below.
                var modifierCount = 0;
                if (loyalty.IsOwnedOrAlly(targetLoyalty))
                {
                    modifierCount = targetModifiable.GetNegativeModifierCount(true);
                    targetModifiable.RemoveAllNegativeModifiers(true);
                }
                else
                {
                    modifierCount = targetModifiable.GetPositiveModifierCount(true);
                    targetModifiable.RemoveAllPositiveModifiers(true);
                }
                var healthy = Commanded.GetComponent<Healthy>();
                var energized = Commanded.GetComponent<Energized>();
                
                if (healthy != null)
                {
                    // The payout scales with the count: removing 3 modifiers with
                    // HitPointsPerDispell 10 heals the caster by 30. A missing Healthy or
                    // Energized component skips that part.
                    healthy.ChangeHitpoints(modifierCount * HitPointsPerDispell);
                }
                    
                if (energized != null)
                {
                    energized.ChangeEnergy(modifierCount * EnergyPointsPerDispell);
                }
            }
        }
    }
}

/*
 * Filters entities for an attack by running each one through mask and loyalty checks, all of which
 * must pass. ValidateTargets returns a new list holding only the targets for which ValidateTarget
 * is true, so the input list is left unchanged. ValidateTarget joins the checks with short-circuit
 * &&, so the Loyal component is fetched only after every mask check has passed.
 */
using System;
using System.Collections.Generic;
using Abilities.Spells;
using Assemblies.Common.Enums;
using UnityEngine;

namespace Entities.Components.Attack
{
    [Serializable]
    public class TargetValidator
    {
        public int ArmorTypeMaskIncl;
        public int EntityTypeMaskIncl;

        public List<Entity> ValidateTargets(Player player, List<Entity> targets, AttackType attackType) {
            List<Entity> validates = new List<Entity>();
            foreach (var target in targets) {
                if (ValidateTarget(player, target, attackType)) {
                    validates.Add(target);
                }
            }
            return validates;
        }

        public int NatureTypeMaskIncl;
        public int LayerMaskIncl;
        public LoyalityAffect Loyalty = LoyalityAffect.All;

        public bool ValidateTarget(Player player, Entity target, AttackType attackType) {
            return ValidateEntityType(target) 
                   && ValidateLayer(target) 
                   && ValidateNatureType(target) 
                   && ValidateArmorType(target)
                   && ValidateLoyalty(player, target.GetComponent<Loyal>());
        }

        protected bool ValidateEntityType(Entity target) {
            // The entity's type bits must all be inside the include mask. For example, TypeMask
            // 0b0110 with mask 0b0010 gives 0b0010, which is not 0b0110, so the target is
            // rejected. A TypeMask of 0 always passes.
            int typeMask = target.TypeMask & EntityTypeMaskIncl;
            return typeMask == target.TypeMask;
        }

        protected bool ValidateNatureType(Entity target) {
            // Shift binds tighter than &, so this tests bit NatureType of the mask. A zero mask
            // rejects every target here, and the layer check below works the same way.
            return ((1 << (int)target.NatureType & NatureTypeMaskIncl) == 0) == false;
        }

        protected bool ValidateLayer(Entity target) {
            return ((1 << (int)target.Layer & LayerMaskIncl) == 0) == false;
        }

        protected bool ValidateArmorType(Entity target) {
            // Unlike the nature and layer masks, a zero armor mask means no restriction.
            if (ArmorTypeMaskIncl == 0) {
                return true;
            }
            return (((1 << (int)target.ArmorType) & ArmorTypeMaskIncl) == 0) == false;
        }

        private bool ValidateLoyalty(Player player, Loyal target) {
            // A target without a Loyal component is rejected even when Loyalty is All.
            if (target == null) {
                return false;
            }
            if (Loyalty == LoyalityAffect.All) {
                return true;
            }
            if (Loyalty == LoyalityAffect.Allies) {
                return player.IsOwnedOrAlly(target);
            }
            if(Loyalty == LoyalityAffect.Enemies) {
                return player.IsHostile(target);
            }
            return false;
        }
    }
}

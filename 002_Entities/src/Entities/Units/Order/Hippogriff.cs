/*
 * Unit that swaps attack methods when its mount state changes: Mounted activates ranged methods
 * and deactivates melee ones, and Dismounted does the reverse.
 */
using Entities.Components.Attack;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Events;

namespace Entities.Units.Order
{
    public class Hippogriff : Unit
    {
        [UsedImplicitly]
        public void Mounted()
        {
            _switchToRanged();
        }
        
        [UsedImplicitly]
        public void Dismounted()
        {
            _switchToMelee();
        }

        /// <summary>
        /// Walks active and inactive methods alike. Methods that are neither RangedMethod nor
        /// MeleeMethod are left as they are.
        /// </summary>
        private void _switchToRanged()
        {
            foreach (var attackMethod in GetComponent<Components.Attacker>().GetActiveAndInactiveAttackMethods())
            {
                if(attackMethod is RangedMethod)
                    GetComponent<Components.Attacker>().ActivateAttackMethod(attackMethod);
                if(attackMethod is MeleeMethod)
                    GetComponent<Components.Attacker>().DeactivateAttackMethod(attackMethod);
            }
        }
        
        private void _switchToMelee()
        {
            foreach (var attackMethod in GetComponent<Components.Attacker>().GetActiveAndInactiveAttackMethods())
            {
                if(attackMethod is RangedMethod)
                    GetComponent<Components.Attacker>().DeactivateAttackMethod(attackMethod);
                if(attackMethod is MeleeMethod)
                    GetComponent<Components.Attacker>().ActivateAttackMethod(attackMethod);
            }
        }
    }
}

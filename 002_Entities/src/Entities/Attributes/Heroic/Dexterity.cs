/*
 * Dexterity adds 0.01 attack speed per point to every attack method of the hero's Attacker.
 * Initialization resets each method's attack speed base value and then adds 0.5 plus the per-point
 * bonus, so the base starts from that fixed amount. Later point and modifier changes add only the
 * difference.
 */
namespace Entities.Attributes.Heroic
{
    using System;
    using Components;
    using Components.Attack;
    using UnityEngine;

    [Serializable]
    public class Dexterity : AbstractHeroicAttribute
    {
        /// <summary>
        /// Stays null when the hero has no Attacker; AddAttributeValue then changes only the stat
        /// itself.
        /// </summary>
        private Attacker _attacker;

        public Dexterity(float value) : base(value)
        {
        }

        public override void AddAttributeValue(int change, Heroic heroic)
        {
            this.ApplyModifierPermanently(new AbsoluteRelativeFloat(change, 0f));
            if (this._attacker != null)
            {
                foreach (AttackMethod method in this._attacker.GetActiveAndInactiveAttackMethods())
                {
                    method.AttackSpeed.ApplyModifierPermanently(new AbsoluteRelativeFloat(change * AttackSpeedPerUnit(), 0f));
                }
            }
        }

        public static float AttackSpeedPerUnit()
        {
            return 0.01f;
        }

        public override void AddModifier(AbsoluteRelativeFloat modifier, Heroic heroic)
        {
            float modifiedValue = this.GetModifiedValue();
            this.AddModifier(modifier);
            // AddAttackSpeed looks up the Attacker itself rather than using the cached field;
            // going from 20 to 25 adds 0.05.
            AddAttackSpeed((this.GetModifiedValue() - modifiedValue) * AttackSpeedPerUnit(), heroic);
        }

        public override string GetDescription()
        {
            return "Each dexterity point grants: \n+2% to base attack speed";
        }

        public override string GetLabel()
        {
            return "Dexterity";
        }

        protected override void OnInitialize(Heroic heroic)
        {
            this._attacker = heroic.GetComponent<Attacker>();
            if (this._attacker != null)
            {
                foreach (AttackMethod method in this._attacker.GetActiveAndInactiveAttackMethods())
                {
                    method.AttackSpeed.Reset();
                }
                // For example, 30 dexterity gives 0.5 + 0.3 = 0.8 base attack speed on each
                // method.
                AddAttackSpeed(0.5f + (this.GetModifiedValue() * AttackSpeedPerUnit()), heroic);
            }
        }

        public override void RemoveModifier(AbsoluteRelativeFloat modifier, Heroic heroic)
        {
            float modifiedValue = this.GetModifiedValue();
            this.RemoveModifier(modifier);
            AddAttackSpeed((this.GetModifiedValue() - modifiedValue) * AttackSpeedPerUnit(), heroic);
        }
    }
}

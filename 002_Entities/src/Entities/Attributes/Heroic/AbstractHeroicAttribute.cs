/*
 * Base for hero stats that push their effect into other components of the hero. Initialize must
 * run first: it caches the Energized component and then calls the subclass OnInitialize, which
 * applies the stat's starting effects. After that, the AddAttributeValue, AddModifier and
 * RemoveModifier overloads that take the hero pass each change on to those components. The static
 * helpers permanently add a flat amount to the attack speed or damage of every attack method,
 * active or not, and the hit, kill and update hooks do nothing by default.
 */
namespace Entities.Attributes.Heroic
{
    using Components;
    using Components.Attack;
    using Components.Bars;
    using UnityEngine;

    public abstract class AbstractHeroicAttribute : SingleAttribute, IHeroicAttribute
    {
        public AbstractHeroicAttribute(float value) : base(value)
        {
        }

        protected Energized Energized { get; private set; }

        public abstract void AddAttributeValue(int change, Heroic heroic);
        public abstract void AddModifier(AbsoluteRelativeFloat modifier, Heroic heroic);

        protected static void AddAttackSpeed(float speedChange, Heroic heroic)
        {
            // The new modifier is folded in permanently, so it is never stored in any modifier
            // list.
            var attackSpeedModifier = new AbsoluteRelativeFloat(speedChange, 0);
            foreach (AttackMethod method in heroic.GetComponent<Attacker>().GetActiveAndInactiveAttackMethods())
            {
                method.AttackSpeed.ApplyModifierPermanently(attackSpeedModifier);
            }
        }

        protected static void AddDamage(float damageChange, Heroic heroic)
        {
            // Damage is a ranged attribute, so the flat amount is added to both its min and its
            // max.
            var damageModifier = new AbsoluteRelativeFloat(damageChange, 0);
            foreach (AttackMethod method in heroic.GetComponent<Attacker>().GetActiveAndInactiveAttackMethods())
            {
                method.Damage.ApplyModifierPermanently(damageModifier);
            }
        }

        public void Initialize(Heroic heroic)
        {
            this.Energized = heroic.GetComponent<Energized>();
            this.OnInitialize(heroic);
        }

        	public virtual void OnBeignHit()
	{
	}

        	public virtual void OnHitTarget()
	{
	}

        	public virtual void OnKillingTarget()
	{
	}

        public virtual void OnUpdate(Heroic heroic)
        {
        }

        protected abstract void OnInitialize(Heroic heroic);
        public abstract void RemoveModifier(AbsoluteRelativeFloat modifier, Heroic heroic);
    }
}

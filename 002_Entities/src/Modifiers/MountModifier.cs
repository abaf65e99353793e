/*
 * Adds a mounted unit's health to its carrier's health while applied and splits it back on
 * removal. Applying adds a bonus equal to the mounted unit's max hitpoints to the carrier's health
 * attribute and sets current hitpoints to the sum of both units' hitpoints. Removing takes the
 * bonus off and shares the pooled hitpoints in proportion to each unit's max. Both steps send
 * HealthModified and AttributeModified messages.
 */
using Effects;
using Entities;
using Entities.Attributes;
using Entities.Components;
using Entities.Components.Attack;
using Entities.Components.Bars;
using UnityEngine;

namespace Modifiers
{
    public class MountModifier : Modifier
    {
        /// <summary>
        /// The bonus added to the carrier's health attribute; the same object is passed to
        /// RemoveModifier so that this bonus is the one taken off.
        /// </summary>
        private AbsoluteRelativeFloat _health;

        public override Effect Effect
        {
            get { return null; }
        }

        public override void ApplyModifier(Modifiable modifiable)
        {
            var mount = modifiable.GetComponent<Mount>();
            // If there is no Mount, no mounted unit, or no Healthy component on it, the modifier
            // has no effect and _health stays unset.
            var healthMounted = mount != null && mount.Mounted != null ? mount.Mounted.GetComponent<Healthy>() : null;
            if (healthMounted == null)
            {
                return;
            }

            _health = new AbsoluteRelativeFloat(healthMounted.MaxHitpoints, 0f);

            var healthy = modifiable.GetComponent<Healthy>();

            // The sum is read before the bonus is added, so it counts both units' current
            // hitpoints.
            var hp = healthMounted.CurrentHitpoints + healthy.CurrentHitpoints;
            if (healthy.HealthAttribute.AddModifier(_health))
            {
                healthy.ChangeHitpoints(hp, true);

                modifiable.gameObject.SendMessage("HealthModified", this, SendMessageOptions.DontRequireReceiver);
                modifiable.gameObject.SendMessage("AttributeModified", this, SendMessageOptions.DontRequireReceiver);
            }
        }

        public override void RemovedModifier(Modifiable modifiable)
        {
            var mount = modifiable.GetComponent<Mount>();
            if (mount == null)
            {
                return;
            }

            var health = modifiable.GetComponent<Healthy>();

            var hp = modifiable.GetComponent<Healthy>().CurrentHitpoints;
            if (health.HealthAttribute.RemoveModifier(_health))
            {
                modifiable.gameObject.SendMessage("HealthModified", this, SendMessageOptions.DontRequireReceiver);
                modifiable.gameObject.SendMessage("AttributeModified", this, SendMessageOptions.DontRequireReceiver);

                var healthMounted = mount.Mounted.GetComponent<Healthy>();
                if (healthMounted == null)
                {
                    return;
                }

                // health.MaxHitpoints is read after the bonus is removed. Example: with 150 pooled
                // hitpoints, carrier max 200 and mounted max 100, the mount gets 150 × 100 / 300 =
                // 50 and the carrier gets the remaining 100.
                var pointsMounted = hp * healthMounted.MaxHitpoints / (health.MaxHitpoints + healthMounted.MaxHitpoints);
                var pointsUnit = hp - pointsMounted;
                healthMounted.ChangeHitpoints(pointsMounted, true);
                health.ChangeHitpoints(pointsUnit, true);
            }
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

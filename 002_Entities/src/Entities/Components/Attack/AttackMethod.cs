/*
 * Holds one configured attack of an entity and turns it into damage. Attack takes a target or a
 * point and runs any SecondaryAttack first. It then gathers the entities hit according to
 * Distribution (the given target alone, every collider containing the point, or every collider
 * within Radius) and sends each a freshly rolled AttackData through DoDamage. DoDamage lets the
 * attacker's components adjust the data, then the target's components, and applies the enchantment
 * last. Init must run after AttackOn is set, because both the physics query mask and the
 * validation mask are built from it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assemblies.Common.Enums;
using Entities.Attributes;
using Entities.Buildings;
using Entities.Components.Attack.Configs;
using Entities.Components.Bars;
using Entities.Units;
using JetBrains.Annotations;
using Maps;
using UnityEngine;
using UnityEngine.Serialization;

namespace Entities.Components.Attack
{
    [Serializable]
    public class AttackMethod
    {
        /// <summary>
        /// Bit mask passed to the Physics2D queries in GetAffectedEntities; it is only built in
        /// Init.
        /// </summary>
        protected int CollisionMask;
        /// <summary>
        /// Bits of the Layer values this method may hit, tested by CanAttackLayer during Validate.
        /// </summary>
        protected int LayerMask;

        /// <summary>
        /// Chained attack fired before this one on each base or ranged Attack call, at the same
        /// target or point.
        /// </summary>
        [SerializeField]
        public AttackMethod SecondaryAttack;


        [SerializeField]
        public bool Active = true;
        [SerializeField]
        public string Name;
        [SerializeField]
        [FormerlySerializedAs("SplashRadius")]
        public float Radius;
        public AttackDamageDistribution Distribution;

        [SerializeField]
        public bool CanAttackPosition;
        [SerializeField]
        public bool RotateTowardsTarget = true;
        /// <summary>
        /// Fraction of damage lost at the edge of Radius in the splash falloff computed in
        /// DistributeDamageToEntities.
        /// </summary>
        [SerializeField]
        public float RadiusDamageDegradation = 0.75f;
        [SerializeField]
        public List<Layer> AttackOn = new List<Layer>();
        [SerializeField]
        public AttackType AttackType;
        [SerializeField]
        public Damage Damage;
        [SerializeField]
        [UsedImplicitly]
        public AttackSpeed AttackSpeed;
        public float RangeMin;
        [SerializeField]
        [FormerlySerializedAs("Range")]
        public float RangeMax;

        [SerializeField]
        public List<AttackMethodAnimation> Animations = new List<AttackMethodAnimation>();

        [SerializeField]
        public AttackEnchantment Enchantment;

        [SerializeField]
        public Vector2 AttackOffset;

        /// <summary>
        /// Restricts Validate to buildings or units; any other value skips the type check.
        /// </summary>
        public AttackEntityType AttackEntityType;

        /// <summary>
        /// Owning entity: it is the Attacker in AttackData, the origin for GetDirection and the
        /// receiver of ModifyAttack.
        /// </summary>
        [SerializeField]
        [UsedImplicitly]
        protected Entity Entity;

        /// <summary>
        /// Sets only speed, damage and owner; both masks stay zero until Init is called.
        /// </summary>
        public AttackMethod(AttackSpeed attackSpeed, Damage damage, Entity entity)
        {
            AttackSpeed = attackSpeed;
            Damage = damage;
            Entity = entity;
        }

        public AttackEnchantment GetEnchantment()
        {
            return Enchantment;
        }

        public bool IsEnchanted()
        {
            return GetEnchantment() != null;
        }

        public virtual void Init()
        {
            /*
             * we cannot directly map layers to raycasts cause unity masks index with base 2, do the calculation here
             * we just need the targetable layers in the mask then
             * both layer & collision masks can be defined as use case requires for the raycast
             * layermask is the what is actually set on the entities
             */
            if (AttackOn.Count == 0)
            {
                CollisionMask = 1 << 23 | 1 << 9 | 1 << 10;
                LayerMask = 1 << 0 | 1 << 2;
            }

            // Each listed layer adds its own bit to LayerMask and fixed physics bits to
            // CollisionMask: Air adds bit 23, Ground adds bits 9 and 10. Any other layer throws
            // after its LayerMask bit is already set. Masks are ORed, so calling Init again keeps
            // the earlier bits.
            foreach (var layer in AttackOn)
            {
                LayerMask |= 1 << (int)layer;
                switch (layer)
                {
                    case Layer.Air:
                        CollisionMask |= 1 << 23;
                        break;
                    case Layer.Ground:
                        CollisionMask |= 1 << 9 | 1 << 10;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        public virtual void OnStart()
        {
        }

        protected Vector3 GetDirection(Vector3 toPosition)
        {
            return (toPosition - Entity.transform.position).normalized;
        }

        public AttackMethodAnimation GetAnimation()
        {
            // The int overload of Random.Range excludes its max, so the index runs from 0 to
            // Count-1; null when no animations are set.
            return Animations.Count == 0 ? null : Animations[UnityEngine.Random.Range(0, Animations.Count)];
        }

        public Damage GetDamage()
        {
            return Damage;
        }

        /// <summary>
        /// With a null target the impact point is the origin. Under Target distribution the list
        /// then holds null, so DoDamage skips damage and enchantment through IsTargetAlive.
        /// </summary>
        public virtual void Attack(Entity target)
        {
            if (SecondaryAttack != null)
                SecondaryAttack.Attack(target);

            var impactPosition = target != null ? target.transform.position : Vector3.zero;
            DistributeDamageToEntities(GetAffectedEntities(target, impactPosition), impactPosition);
        }

        public virtual void Attack(Vector3 position)
        {
            if (SecondaryAttack != null)
                SecondaryAttack.Attack(position);

            DistributeDamageToEntities(GetAffectedEntities(null, position), position);
        }

        /// <summary>
        /// SendMessage calls every ModifyAttack method on the attacker's GameObject, and those
        /// methods may change attackData in place. The call is skipped when the owner is missing or
        /// dead.
        /// </summary>
        protected void ModifyAttack(AttackData attackData)
        {
            if (Entity != null && Entity.IsAlive)
                Entity.SendMessage("ModifyAttack", attackData, SendMessageOptions.DontRequireReceiver);
        }

        /// <summary>
        /// Order matters: the attacker's modifiers run first, then the target's ModifyDefense sees
        /// the modified data, then Attacked applies it, and the enchantment comes last.
        /// </summary>
        public void DoDamage(AttackData attackData)
        {
            ModifyAttack(attackData);
            InflictDamage(attackData);
            InflictEnchantment(attackData);
        }

        protected bool IsTargetAlive(AttackData attackData)
        {
            return attackData != null && attackData.Target != null && attackData.Target.IsAlive;
        }

        public void InflictDamage(AttackData attackData)
        {
            if (!IsTargetAlive(attackData))
                return;

            attackData.Target.SendMessage("ModifyDefense", attackData, SendMessageOptions.DontRequireReceiver);
            attackData.Target.SendMessage("Attacked", attackData, SendMessageOptions.DontRequireReceiver);
        }

        protected void InflictEnchantment(AttackData attackData)
        {
            // Aliveness is checked again after the damage messages, so the enchantment lands only
            // if the target still counts as alive.
            if (!IsTargetAlive(attackData))
                return;

            if (IsEnchanted())
                GetEnchantment().Hit(Entity, attackData);
        }

        /// <summary>
        /// Splash takes every collider overlapping a circle of Radius around the impact point, and
        /// Raycast every collider containing the point. Both use CollisionMask and keep only
        /// entities that have Loyal and pass Validate. Any other distribution returns the passed
        /// entity alone, unvalidated and possibly null.
        /// </summary>
        protected List<Entity> GetAffectedEntities(Entity entity, Vector2 impactPosition)
        {
            switch (Distribution)
            {
                case AttackDamageDistribution.Splash:
                    return Physics2D.OverlapCircleAll(impactPosition, Radius, CollisionMask)
                        .Select(x => x.GetComponent<Entity>())
                        .Where(x => x != null &&
                                    x.GetComponent<Loyal>() != null &&
                                    Validate(x) == Error.None).ToList();
                case AttackDamageDistribution.Raycast:
                    return Physics2D.OverlapPointAll(impactPosition, CollisionMask)
                        .Select(x => x.GetComponent<Entity>())
                        .Where(x => x != null &&
                                    x.GetComponent<Loyal>() != null &&
                                    Validate(x) == Error.None).ToList();
                default:
                    return new List<Entity> { entity };
            }
        }

        protected void DistributeDamageToEntities(List<Entity> targetList, Vector2 impactPosition)
        {
            foreach (var target in targetList)
            {
                switch (Distribution)
                {
                    case AttackDamageDistribution.Raycast:
                    case AttackDamageDistribution.Target:
                        DoDamage(CreateAttackData(target));
                        break;
                    case AttackDamageDistribution.Splash:
                        var attackData = CreateAttackData(target);
                        // Falloff is linear. With Radius 2, degradation 0.75 and a target 1 away,
                        // the factor is 1 - 0.5*0.75 = 0.625, so 40 damage becomes 25. Distance is
                        // measured to the target's transform, which can lie past Radius when only
                        // its collider overlaps, so the result is clamped at 0. Math.Round sends
                        // halves to even (12.5 gives 12). A Radius under 0.1 skips falloff.
                        if (Radius >= 0.1f)
                        {
                            var distance = UnityEngine.Vector2.Distance(target.transform.position, impactPosition);
                            var damageReduction = 1 - distance / Radius * RadiusDamageDegradation;
                            attackData.Damage = (int)Math.Max(0, Math.Round(attackData.Damage * damageReduction));
                        }

                        DoDamage(attackData);

                        break;
                }
            }
        }

        /// <summary>
        /// Rolls a new value from Damage on each call, so each entity hit gets its own roll.
        /// </summary>
        public AttackData CreateAttackData(Entity target = null)
        {
            return new AttackData
            {
                AttackMethod = this,
                Target = target,
                AttackType = AttackType,
                Attacker = Entity,
                Damage = Damage.GetRandomValue()
            };
        }

        protected bool CanAttackLayer(Layer layer)
        {
            // Shift binds tighter than &, so this tests bit (int)layer of LayerMask.
            return (LayerMask & 1 << (int)layer) != 0;
        }

        /// <summary>
        /// Checks run in this order: enabled Healthy, layer bit, entity type, then magic immunity,
        /// which is the only check that yields ImmuneTarget.
        /// </summary>
        public Error Validate(Entity target)
        {
            Healthy healthy = target.GetComponent<Healthy>();
            if (healthy == null || !healthy.enabled)
                return Error.InvalidTarget;

            if (!CanAttackLayer(target.Layer))
                return Error.InvalidTarget;

            switch (AttackEntityType)
            {
                case AttackEntityType.Building:
                    if (target.GetComponent<Building>() == null)
                        return Error.InvalidTarget;

                    break;
                case AttackEntityType.Unit:
                    if (target.GetComponent<Unit>() == null)
                        return Error.InvalidTarget;

                    break;
            }

            if (target.HasTrait(EntityTrait.MagicImmune) && AttackType == AttackType.Magic)
                return Error.ImmuneTarget;

            return Error.None;
        }

        public Error Validate(Vector2 position)
        {
            // Depends only on AttackOn containing Ground, not on the position given.
            return AttackOn.Contains(Layer.Ground) ? Error.None : Error.InvalidTarget;
        }

        public virtual void Enchant(AttackEnchantment enchantment)
        {
            // Clearing through the virtual Disenchant lets overrides undo the old enchantment
            // before the new one is stored.
            Disenchant();

            Enchantment = enchantment;
        }

        public virtual void Disenchant()
        {
            Enchantment = null;
        }
    }
}

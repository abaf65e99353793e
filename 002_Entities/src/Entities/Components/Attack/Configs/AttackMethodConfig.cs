/*
 * Asset that describes an attack in editable fields and turns it into a live AttackMethod for a
 * given entity. ConfigureMethod builds the method through the overridable CreateMethod factory and
 * copies the fields onto it. It runs Init once AttackOn is in place, then builds any
 * SecondaryAttack config the same way for the same entity. Subclasses override CreateMethod to
 * pick the method type and extend ConfigureMethod to copy their extra fields.
 */
using System;
using System.Collections.Generic;
using Entities.Attributes;
using Entities.Components.Attack;
using Maps;
using UnityEngine;
using UnityEngine.Serialization;

namespace Entities.Components.Attack.Configs
{
    [CreateAssetMenu(menuName = "AttackMethods/MeleeConfig")]
    public class AttackMethodConfig : ScriptableObject
    {
        [HideInInspector]
        public TargetValidator TargetValidator;
        public AttackMethodConfig SecondaryAttack;
        public bool CanAttackPosition;
        [UnityEngine.Range(0f, 1f)]
        public float RadiusDamageDegradation = 0.75f;
        public bool RotateTowardsTarget = true;
        public int DamageMin;
        public int DamageMax;
        public AttackType AttackType;
        public float AttackSpeed;
        public float RangeMin;
        [FormerlySerializedAs("Range")]
        public float RangeMax;
        [FormerlySerializedAs("SplashRadius")]
        public float Radius;
        public AttackDamageDistribution Distribution;
        public List<Layer> AttackOn = new List<Layer>();
        public List<AttackMethodAnimation> Animations = new List<AttackMethodAnimation>();
        public Vector2 AttackOffset;
        public AttackEntityType AttackEntityType;

        /// <summary>
        /// Factory hook; subclasses return their own method type, which their ConfigureMethod casts
        /// back.
        /// </summary>
        protected virtual AttackMethod CreateMethod(AttackSpeed attackSpeed, Damage damage, Entity entity)
        {
            return new MeleeMethod(attackSpeed, damage, entity);
        }

        public virtual AttackMethod ConfigureMethod(Entity entity)
        {
            var attackMethod = CreateMethod(new AttackSpeed(AttackSpeed), new Damage(DamageMin, DamageMax), entity);
            attackMethod.RotateTowardsTarget = RotateTowardsTarget;
            attackMethod.RangeMin = RangeMin;
            attackMethod.RangeMax = RangeMax;
            // Lists are assigned by reference, so every method built from this asset shares the
            // asset's AttackOn and Animations lists.
            attackMethod.AttackOn = AttackOn;
            attackMethod.Animations = Animations;
            attackMethod.AttackType = AttackType;
            attackMethod.CanAttackPosition = CanAttackPosition;
            attackMethod.Radius = Radius;
            attackMethod.AttackOffset = AttackOffset;
            attackMethod.AttackEntityType = AttackEntityType;
            attackMethod.RadiusDamageDegradation = RadiusDamageDegradation;
            attackMethod.Distribution = Distribution;
            // The method's name comes from the asset's object name.
            attackMethod.Name = name;
            // Init must follow the AttackOn assignment, because both masks are derived from it.
            attackMethod.Init();
            // Recurses with the same entity; the chain of secondary configs must end, since a
            // cycle would never return.
            if (SecondaryAttack != null)
                attackMethod.SecondaryAttack = SecondaryAttack.ConfigureMethod(entity);

            return attackMethod;
        }
    }
}

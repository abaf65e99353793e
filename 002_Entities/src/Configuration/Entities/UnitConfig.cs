/*
 * Extends the entity setup with unit-specific components. OnCreate resolves a concrete Unit
 * subclass from the asset name and race, attaches it with a Modifiable, then runs the shared
 * EntityConfig setup. Afterwards it adds energy, trait, summoner, mount, audio, backpack, veteran,
 * effect, formation and micro-management parts according to the asset's fields. When no Unit type
 * resolves, the GameObject is destroyed and setup stops. CreateCollider adds a circular collider
 * and placeable base unless a placeable base is already present.
 */
using System;
using System.Collections.Generic;
using Abilities;
using Effects;
using Entities;
using Entities.Buildings;
using Entities.Components;
using Entities.Components.Bars;
using Entities.Attributes;
using Entities.Units;
using Entities.Units.Chaos;
using Entities.Units.Neutral;
using Entities.Units.Order;
using JetBrains.Annotations;
using Pathfinding.Agents;
using UnityEngine;
using UnityEngine.Serialization;
using Utils;

namespace Configuration.Entities
{
    /// <summary>
    /// Serialisable wrapper around a size that is assigned as is to the unit's SetOut; it defaults
    /// to 1 by 1.
    /// </summary>
    [Serializable]
    public class SetOut
    {
        public Vector2 Size = new Vector2(1, 1);
    }
    
    [CreateAssetMenu(menuName = "Units/UnitConfig")]
    public class UnitConfig : EntityConfig
    {
        [UsedImplicitly]
        public SetOut SetOut;
        public int Upkeep;
        public bool IsVeteran;
        [UsedImplicitly]
        [SerializeField, FormerlySerializedAs("Summoner")] public bool IsSummoner;
        public bool Mount;
        public bool IsWorker;
        public bool CanCollectResources;
        public bool HasBackpack;
        public List<EntityTrait> Traits = new List<EntityTrait>();
        public Assemblies.Common.Enums.UnitNatureType NatureType;
        public AudioConfig AudioConfig;
        [UsedImplicitly, SerializeField] public EffectConfig DieEffect;
        [UsedImplicitly, SerializeField] public EffectConfig CorpseEffect;
        [UsedImplicitly, SerializeField] public GameObject UnitEffect;
        // Used to determine how the speed of the unit affects the animation. 
        // Bigger value -> Speed has lesser effect on animation speed. 
        public float SpeedToAnimationRatio = 2.5f;
        /// <summary>
        /// Read only when CanCollectResources is also set; each entry is registered on the
        /// ResourceCollector.
        /// </summary>
        public List<ResourceConfig> ResourceConfigs = new List<ResourceConfig>();

        protected override LayerMask LayerMask => Flier ? LayerMaskUtils.AirUnitLayer() : LayerMaskUtils.GroundUnitLayer();

        protected override void OnCreate(GameObject go, Configuration defaultConfiguration, AssetData assetData)
        {
            // Only a subclass of Unit is accepted, so a name that maps to some other type fails
            // the same way as an unknown one.
            Type type = GetUnitType();

            Unit unit = null;

            if (type != null && type.IsSubclassOf(typeof(Unit)))
            {
                unit = go.AddComponent(type) as Unit;
            }

            // Without a Unit the object is destroyed at once, and the rest of setup, base.OnCreate
            // included, is skipped.
            if (unit == null)
            {
                Debug.LogErrorFormat("UnitConfig failed to add an Unit component for UnitConfig named: {0}", name);
                DestroyImmediate(go);
                return;
            }
            
            unit.NatureType = NatureType;

            if (CanCollectResources && ResourceConfigs.Count > 0)
            {
                ResourceCollector collector = ResourceCollector.AddTo(unit);
                
                foreach (ResourceConfig resourceConfig in ResourceConfigs)
                {
                    collector.AddResourceConfig(resourceConfig);
                }
            }
            
            // The Unit and Modifiable are added before base.OnCreate, so its shared setup runs on
            // a GameObject that already has them.
            Modifiable.AddTo(unit);
            
            base.OnCreate(go, defaultConfiguration, assetData);

            // A zero unmodified max energy means no Magical component.
            if (Energy.GetUnmodifiedMax() > 0)
            {
                Magical.AddTo(unit.GetComponent<Entity>(), new Energy(Energy), assetData.ManaBarSprites, assetData.BarBackgroundSprite, ManaRate);
            }

            unit.SetOut = SetOut;

            foreach (EntityTrait entityTrait in Traits)
            {
                // Each trait sets the bit at its enum value. For example, a trait with value 3 ORs
                // in 1 << 3 = 8, and a repeated trait leaves the mask unchanged.
                unit.TraitMask |= 1 << (int)entityTrait;
            }

            if (IsSummoner)
            {
                Summoner.AddTo(unit, assetData.TimeBarSprites, assetData.BarBackgroundSprite);
            }

            if (Mount)
            {
                unit.gameObject.AddComponent<Mount>();
            }

            unit.Upkeep = Upkeep;

            if (AudioConfig != null)
            {
                UnitAudible.AddTo(unit, AudioConfig);
            }

            if (HasBackpack)
            {
                unit.gameObject.AddComponent<Backpacker>();
            }

            if (IsVeteran)
            {
                Experienced.AddTo(unit, false); // Don't do effects initially.
                Veteran veteran = Veteran.AddTo(unit, SelectMarkerSize * 2f, assetData.VeteranIcons, assetData.VeteranLevelUpEffect);

                foreach (AbilityMeta meta in VeteranAbilities)
                {
                    veteran.AbilityMetas.Add(meta);
                }
            }

            if (DieEffect != null)
            {
                unit.DieEffect = DieEffect;
            }

            if (CorpseEffect != null)
            {
                unit.CorpseEffect = CorpseEffect;
            }

            if (UnitEffect != null)
            {
                // Instantiate adds "(Clone)" to the name, so the prefab's name is copied back
                // before the instance is parented under the unit.
                var effect = Instantiate(UnitEffect);
                effect.name = UnitEffect.name;
                effect.transform.SetParent(unit.transform);
            }

            // Type-based extras run after all the components driven by fields are in place.
            SetupSpecials(unit);

            unit.gameObject.AddComponent<FormationAgent>();
            unit.gameObject.AddComponent<MicroManager>();
            // Movable exists only when base.OnCreate saw a positive speed, hence the null check.
            var movable = unit.GetComponent<Movable>();
            if (movable != null)
            {
                movable.SpeedToAnimationRatio = SpeedToAnimationRatio;
            }
        }
        
        /// <summary>
        /// Strips everything from the last "Illusion" onward and maps any name containing
        /// "BloodGolem" to it. For example, "PeasantIllusion" with race R looks up
        /// "Entities.Units.R.Peasant". Type.GetType returns null when nothing matches.
        /// </summary>
        [CanBeNull]
        public Type GetUnitType()
        {
            string realType = name;

            if (realType.Contains("Illusion"))
            {
                realType = realType.Substring(0, realType.LastIndexOf("Illusion", StringComparison.Ordinal));
            }
            
            if (realType.Contains("BloodGolem"))
            {
                realType = "BloodGolem";
            }

            return Type.GetType($"Entities.Units.{Race.ToString()}.{realType}");
        }

        private static void SetupSpecials(Unit unit)
        {
            // Peasant and Goblin get a Worker component whatever the value of IsWorker.
            if (unit is Peasant || unit is Goblin)
            {
                Worker.AddTo(unit);
            }

            // These unit types have NoCorpse called on them when they are created.
            if (unit is Gargoyle || unit is Manticore || unit is BloodGolem || unit is Gunship || unit is Hippogriff
                || unit is SkeletonWarrior || unit is SkeletonMage || unit is ArcaneWard)
            {
                unit.NoCorpse();
            }
        }

        /// <summary>
        /// Skips collider creation when a placeable base already exists on the GameObject.
        /// </summary>
        protected override void CreateCollider(GameObject go)
        {
            // Disable collider if we are going to create a placeable.
            if (go.GetComponent<Placeables.Base>() != null)
            {
                return;
            }

            // A radius of zero or less means no collider and no CircleBase. The radius is cut by
            // 0.1 with a floor of 0.1, so 0.5 gives 0.4 and 0.15 gives 0.1.
            if (ColliderRadius > 0)
            {
                float size = ColliderRadius;

                CircleCollider2D collider = go.AddComponent<CircleCollider2D>();
                collider.radius = Mathf.Max(size - 0.1f, 0.1f);
                Debug.Log(collider.radius);
                collider.offset = ColliderOffset;
                
                Placeables.CircleBase.AddTo(go, collider, ColliderMask, AffectsPathfinding);
            }
        }
    }
}

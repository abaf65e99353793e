/*
 * Builds entities from an asset by turning its fields into components on a GameObject. OnCreate
 * runs the base placeable setup first. It then reads the stat fields and, where the values call
 * for them, adds movement, flight, morphing, fog-of-war, health, minimap, selection, attack and
 * command components. PostCreate then feeds CommandedAbilities into the Commanded component that
 * OnCreate made sure exists. The other methods edit the CommandedAbilities and VeteranAbilities
 * lists, matching entries by position, display group and ability reference or identifier. Several
 * of them first drop entries whose ability no longer resolves to an object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Abilities;
using AI.Behaviors.Configs;
using Entities;
using Entities.Attributes;
using Entities.Buildings;
using Entities.Components;
using Entities.Components.Attack.Configs;
using Entities.Components.Bars;
using Entities.Components.Control;
using Entities.Units;
using Entities.Units.Order;
using Fow;
using JetBrains.Annotations;
using Pathfinding;
using Pathfinding.Agents;
using UI.BottomPanel.MiniMapPanel;
using UnityEngine;
using UnityEngine.Serialization;
using Utils;

namespace Configuration.Entities
{
    /// <summary>
    /// Shared configuration for spawned entities; UnitConfig extends it and runs its own steps
    /// before and after base.OnCreate.
    /// </summary>
    [CreateAssetMenu(menuName = "Units/EntityConfig")]
    public class EntityConfig : PlaceableConfig
    {
        public Health Health;
        /// <summary>
        /// HealthRate is passed to Healthy below; ManaRate is read only by UnitConfig when it adds
        /// Magical.
        /// </summary>
        public float HealthRate = 15;
        public float ManaRate = 20;
        /// <summary>
        /// Lets assets saved under the old field name still load into Energy.
        /// </summary>
        [FormerlySerializedAs("Magic")]
        [NotNull]
        public Energy Energy;
        [NotNull]
        public Sight Sight;
        [NotNull]
        public Speed Speed;
        [NotNull]
        public Armor Armor;
        public ArmorType ArmorType;
        /// <summary>
        /// Passed as is to Selectable, and doubled before being passed to Healthy here and to
        /// Veteran in UnitConfig; a value of 1 hands those bars 2.
        /// </summary>
        public float SelectMarkerSize = 1;
        public int Power = 1;
        public float Threat = 1;
        public Assemblies.Common.Enums.Race Race;
        public float HealthBarVerticalOffset;
        public float XpValue;
        [NotNull]
        public List<AttackMethodConfig> AttackMethods = new List<AttackMethodConfig>();
        public List<AbilityMeta> CommandedAbilities = new List<AbilityMeta>();
        public List<AbilityMeta> VeteranAbilities = new List<AbilityMeta>();
        public bool Flier;
        public List<Morph> Morphs = new List<Morph>();
        /// <summary>
        /// Starting form given to Morphable, used only when Morphs has at least one entry.
        /// </summary>
        public string MorphForm = "Default";

        /// <summary>
        /// Fliers go on the air unit layer; every other entity goes on the ground unit layer.
        /// </summary>
        protected override LayerMask LayerMask => Flier ? LayerMaskUtils.AirUnitLayer() : LayerMaskUtils.GroundUnitLayer();

        /// <summary>
        /// Expects the GameObject to carry an Entity and a SpriteRenderer once base.OnCreate
        /// returns, since both are read without a null check.
        /// </summary>
        protected override void OnCreate(GameObject go, Configuration defaultConfiguration, AssetData assetData)
        {
            base.OnCreate(go, defaultConfiguration, assetData);

            Entity entity = go.GetComponent<Entity>();

            entity.RenderedCollectionConfig = RenderedCollectionConfig;

            // Land is the default; it is replaced by Air below only for fliers that can move.
            go.GetComponent<SpriteRenderer>().sortingLayerName = RenderingLayer.Land.SortingLayerName();

            // A speed of zero marks a static entity, so it gets no Movable, no route agent and no
            // CircleCastModifier.
            if (Speed.GetUnmodifiedValue() > 0)
            {
                var movable = Movable.AddTo(entity, Speed);

                entity.gameObject.AddComponent<CircleCastModifier>();
                
                if (Flier)
                {
                    movable.Flies = true;
                    go.GetComponent<SpriteRenderer>().sortingLayerName = RenderingLayer.Air.SortingLayerName();

                    go.AddComponent<FlyRouteAgent>();
                }
                else
                {
                    go.gameObject.AddComponent<RouteAgent>();
                }
            }

            // Applies to every flier, even one with zero speed. It must come before
            // FogOfWarUnit.AddTo, which reads entity.Layer.
            if (Flier)
            {
                go.AddComponent<Boid>();
                go.GetComponent<Entity>().Layer = Maps.Layer.Air;
            }

            if (Morphs.Count > 0)
            {
                Morphable morphable = Morphable.AddTo(go.GetComponent<Entity>());
                morphable.Morphs = Morphs;
                morphable.Form = MorphForm;
            }

            entity.Name = name;
            // Armor, and below Sight and Health, are handed over as new instances built from the
            // config fields rather than as the config objects themselves.
            entity.Armor = new Armor(Armor);
            entity.ArmorType = ArmorType;
            entity.Power = Power;
            entity.Race = Race;
            entity.Threat = Threat;
            entity.XpValue = XpValue;

            go.AddComponent<AbilityCollector>();

            FogOfWarUnit.AddTo(entity.gameObject, entity.Layer, new Sight(Sight));
            HideAble hideAble = HideAble.AddTo(entity);
            hideAble.RegisterObject(entity.GetComponent<SpriteRenderer>());

            Loyal.AddTo(entity, assetData.ColorShiftMaterial);

            // An entity whose unmodified max health is zero gets no Healthy component at all.
            if (Health.GetUnmodifiedMax() > 0)
            {
                Healthy.AddTo(entity, new Health(Health), SelectMarkerSize * 2f, HealthBarVerticalOffset, assetData.HealthBarSprites, assetData.BarBackgroundSprite, HealthRate);
            }

            // minimap
            Minimaped.AddTo(entity.gameObject, entity is Building ? assetData.MinimapBuildingSprite : assetData.MinimapUnitSprite);

            float selectMarkerSize = SelectMarkerSize;
            Selectable.AddTo(entity, selectMarkerSize, assetData.SelectableSprite, assetData.SelectableMaterial);

            if (AttackMethods.Count > 0)
            {
                Attacker.AddTo(entity, AttackMethods);
            }

            // An existing Commanded on the GameObject is kept, so the entity never ends up with
            // two.
            if (go.GetComponent<Commanded>() == null)
            {
                Commanded.AddTo(entity);
            }
        }

        /// <summary>
        /// Needs a Commanded component on the GameObject, which OnCreate makes sure of; the entries
        /// are added in list order.
        /// </summary>
        protected override void PostCreate(GameObject go, Configuration defaultConfiguration, AssetData assetData)
        {
            foreach (AbilityMeta meta in CommandedAbilities)
            {
                go.GetComponent<Commanded>().AddAbilityMeta(meta);
            }
        }

        /// <summary>
        /// Returns 1 for a direct identifier match and 2 when the ability is a BehaviorConfig
        /// inside a commanded BehaviorGroupConfig, compared by reference. It returns 0 otherwise.
        /// The scan stops at the first entry that gives either result.
        /// </summary>
        public int ContainsAbility([NotNull] IAbility ability)
        {
            foreach (AbilityMeta meta in CommandedAbilities)
            {
                if (meta.GetAbility().Identifier == ability.Identifier)
                {
                    return 1;
                }

                if (meta.GetAbility() is BehaviorGroupConfig)
                {
                    foreach (BehaviorConfig behaviorConfig in ((BehaviorGroupConfig)meta.GetAbility()).Behaviors)
                    {
                        if (behaviorConfig == ability as BehaviorConfig)
                        {
                            return 2;
                        }
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// Removes every veteran entry at this position whose ability has the same identifier, so
        /// duplicates go together.
        /// </summary>
        public void RemoveVeteranAbility([NotNull] IAbility ability, int position)
        {
            VeteranAbilities.RemoveAll(m => m.Position == position && m.GetAbility().Identifier == ability.Identifier);
        }

        /// <summary>
        /// Appends without checking for an existing entry; the new entry is shown by default,
        /// inclusive, action-sourced and has no shortcut.
        /// </summary>
        public void AddVeteranAbility([NotNull] IAbility ability, int position)
        {
            VeteranAbilities.Add(new AbilityMeta(ability)
            {
                Display = DisplayGroup.Default,
                DisplayStrategy = DisplayStrategy.Inclusive,
                Position = position,
                Source = AbilitySource.Action,
                Shortcut = KeyCode.None
            });
        }

        /// <summary>
        /// Uses the same position and identifier test as RemoveVeteranAbility.
        /// </summary>
        public bool HasVeteranAbilityOnPosition([NotNull] IAbility ability, int position)
        {
            return VeteranAbilities.Any(m => m.Position == position && m.GetAbility().Identifier == ability.Identifier);
        }

        /// <summary>
        /// Drops entries whose ability resolves to null before filtering, so calling it also edits
        /// CommandedAbilities.
        /// </summary>
        [NotNull]
        public List<AbilityMeta> GetAbilityOnPosition(int position, DisplayGroup displayGroup)
        {
            // ToList takes a snapshot, so removing entries doesn't change the sequence being
            // enumerated.
            foreach (AbilityMeta meta in CommandedAbilities.Where(meta => meta.GetAbility() == null).ToList())
            {
                CommandedAbilities.Remove(meta);
            }

            return CommandedAbilities.Where(m => m.Position == position && m.Display == displayGroup).ToList();
        }

        /// <summary>
        /// Like GetAbilityOnPosition but also requires the same ability object, compared by
        /// reference rather than identifier.
        /// </summary>
        [NotNull]
        public List<AbilityMeta> GetAbilitiesOnPosition(int position, DisplayGroup displayGroup, IAbility ability)
        {
            foreach (AbilityMeta meta in CommandedAbilities.Where(meta => meta.GetAbility() == null).ToList())
            {
                CommandedAbilities.Remove(meta);
            }

            var m = new List<AbilityMeta>();

            foreach (AbilityMeta meta in CommandedAbilities)
            {
                if (meta.Position == position && meta.Display == displayGroup && ability == meta.GetAbility())
                {
                    m.Add(meta);
                }
            }

            return m;
        }

        /// <summary>
        /// Matches by reference, so an ability with an equal identifier but a different instance
        /// stays.
        /// </summary>
        public void RemoveAbility([NotNull] IAbility ability)
        {
            foreach (AbilityMeta meta in CommandedAbilities.Where(meta => meta.GetAbility() == ability).ToList())
            {
                CommandedAbilities.Remove(meta);
            }
        }

        /// <summary>
        /// Removes every entry that shares the meta's position, display group and ability, not just
        /// this meta instance; stale null entries are purged on the way.
        /// </summary>
        public void RemoveAbilityMeta([NotNull] AbilityMeta meta)
        {
            List<AbilityMeta> abilities = GetAbilitiesOnPosition(meta.Position, meta.Display, meta.GetAbility());
            
            if (abilities.Count > 0)
            {
                foreach (AbilityMeta m in abilities)
                {
                    CommandedAbilities.Remove(m);
                }
            }
        }

        /// <summary>
        /// Replaces rather than adds: any entry in the same slot with the same ability is removed
        /// before the new meta is appended.
        /// </summary>
        public void SetAbilityMeta([NotNull] AbilityMeta meta)
        {
            RemoveAbilityMeta(meta);
            CommandedAbilities.Add(meta);
        }
    }
}

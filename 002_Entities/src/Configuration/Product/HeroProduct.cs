/*
 * Configures a hero unit on top of the unit product. Serialized per-hero attribute points and
 * ability levels are added to an optional HeroicConfig base and applied to the unit in
 * CreatePrefabPrototype. OnValidate copies the unspent attribute and skill points into serialized
 * fields, and creation assigns the same derived values to the Heroic component. Production rules
 * allow a hero only when it isn't already queued or owned and the player's hero tier has room; the
 * ability-driven check also requires the player to allow this hero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Abilities;
using Configuration.Entities;
using Economy;
using Entities;
using Entities.Attributes.Heroic;
using Entities.Components;
using Entities.Components.Bars;
using Entities.Units;
using Inventory.Configs;
using UnityEngine;
using UnityEngine.Serialization;
using Cunning = Entities.Attributes.Heroic.Cunning;
using Dexterity = Entities.Attributes.Heroic.Dexterity;
using Experienced = Entities.Components.Experienced;
using Intelligence = Entities.Attributes.Heroic.Intelligence;
using Stamina = Entities.Attributes.Heroic.Stamina;

namespace Configuration.Product
{
    [CreateAssetMenu(menuName = "Product/Hero")]
    public class HeroProduct : UnitProduct
    {
        [SerializeField]
        [JetBrains.Annotations.UsedImplicitly]
        private HeriocType _heroicType;
        [SerializeField]
        [JetBrains.Annotations.UsedImplicitly]
        private bool _skirmish;
        [SerializeField]
        [JetBrains.Annotations.UsedImplicitly]
        private HeroicConfig _base;
        /// <summary>
        /// This is the starting level. Each level above 1 grants 5 attribute points and each level
        /// grants one skill point; see AttributePoints and SkillPoints.
        /// </summary>
        [SerializeField]
        [JetBrains.Annotations.UsedImplicitly]
        private int _level = 1;
        
        [SerializeField]
        [JetBrains.Annotations.UsedImplicitly]
        private int _maxLevel = 10;
        /// <summary>
        /// These points are added on top of the base config's values, and they are the only values
        /// subtracted from the attribute point budget.
        /// </summary>
        [SerializeField]
        [JetBrains.Annotations.UsedImplicitly]
        private int _constitution;
        [SerializeField]
        [JetBrains.Annotations.UsedImplicitly]
        private int _dexterity;
        [SerializeField]
        [JetBrains.Annotations.UsedImplicitly]
        private int _stamina;
        [SerializeField]
        [JetBrains.Annotations.UsedImplicitly]
        private int _rage;
        [SerializeField]
        [JetBrains.Annotations.UsedImplicitly]
        private int _cunning;
        [SerializeField]
        [JetBrains.Annotations.UsedImplicitly]
        private int _intelligence;

        /// <summary>
        /// Only OnValidate writes these fields. Creation recomputes the values from the properties
        /// instead of reading them.
        /// </summary>
        [SerializeField]
        [JetBrains.Annotations.UsedImplicitly]
        private int _attributePoints;
        [SerializeField]
        [JetBrains.Annotations.UsedImplicitly]
        private int _skillPoints;

        /// <summary>
        /// These are the starting levels for the abilities at positions 8, 9, 10 and 11 of the base
        /// config, in that order.
        /// </summary>
        [SerializeField]
        [JetBrains.Annotations.UsedImplicitly]
        private int _qLevel;
        [SerializeField]
        [JetBrains.Annotations.UsedImplicitly]
        private int _wLevel;
        [SerializeField]
        [JetBrains.Annotations.UsedImplicitly]
        private int _eLevel;
        [SerializeField]
        [JetBrains.Annotations.UsedImplicitly]
        private int _rLevel;

        /// <summary>
        /// Handed to the Backpacker as starting items when the unit has one.
        /// </summary>
        [SerializeField]
        [JetBrains.Annotations.UsedImplicitly]
        private List<ItemConfig> _items = new List<ItemConfig>();

        public HeroicConfig HeroicConfig
        {
            get { return _base; }
        }
        
        /// <summary>
        /// Each stat is the product's own points plus the base config's value, or only the own
        /// points when no base is set. For example, 2 own Constitution on a base of 10 gives 12.
        /// </summary>
        public int Constitution
        {
            get { return _constitution + (_base != null ? _base.Constitution : 0); }
        }

        public int Dexterity
        {
            get { return _dexterity + (_base != null ? _base.Dexterity : 0); }
        }

        public int Stamina
        {
            get { return _stamina + (_base != null ? _base.Stamina : 0); }
        }

        public int Rage
        {
            get { return _rage + (_base != null ? _base.Rage : 0); }
        }

        public int Cunning
        {
            get { return _cunning + (_base != null ? _base.Cunning : 0); }
        }

        public int Intelligence
        {
            get { return _intelligence + (_base != null ? _base.Intelligence : 0); }
        }
        
        /// <summary>
        /// The budget is (level − 1) × 5 minus the points spent. At level 3 with 4 Constitution and
        /// 2 Dexterity this gives 10 − 6 = 4, and it goes negative when more points are assigned
        /// than the level allows.
        /// </summary>
        private int AttributePoints
        {
            get
            {
                var points = (_level - 1)*5;
                points -= _constitution;
                points -= _dexterity;
                points -= _stamina;
                points -= _rage;
                points -= _cunning;
                points -= _intelligence;

                return points;
            }
        }

        /// <summary>
        /// One point per level minus the assigned ability levels. Level 3 with _qLevel 1 and
        /// _wLevel 1 leaves 1.
        /// </summary>
        private int SkillPoints
        {
            get
            {
                var points = _level;
                points -= _qLevel;
                points -= _wLevel;
                points -= _eLevel;
                points -= _rLevel;

                return points;
            }
        }

        /// <summary>
        /// Runs whenever the asset is enabled and overwrites the serialized build time and cost
        /// with 60 and a fixed InGameResources value.
        /// </summary>
        private void OnEnable()
        {
            BuildTime = 60f;
            Cost = new InGameResources(325,100);
        }

        public override void OnValidate()
        {
            base.OnValidate();

            _attributePoints = AttributePoints;
            _skillPoints = SkillPoints;
        }

        public override Unit CreatePrefabPrototype(AssetData assetData)
        {
            var unit = base.CreatePrefabPrototype(assetData);

            // Components are added only when missing, so a prefab that already carries
            // Experienced, Heroic or a bar keeps its own.
            if (unit.GetComponent<global::Entities.Components.Experienced>() == null)
            {
                 global::Entities.Components.Experienced.AddTo(unit, true);   
            }
            
            var heroic = unit.GetComponent<Heroic>();
            if (heroic == null)
                heroic = global::Entities.Components.Heroic.AddTo(unit.gameObject, _heroicType, assetData.HeroSelectSprite,
                             assetData.HeroLevelUpEffect, assetData.GameItems);

            // The stats replace whatever Heroic held, using the combined own-plus-base totals.
            heroic.MaxLevel = _maxLevel;
            heroic.Constitution = new Constitution(Constitution);
            heroic.Dexterity = new Dexterity(Dexterity);
            heroic.Stamina = new Stamina(Stamina);
            heroic.Rage = new Rage(Rage);
            heroic.Cunning = new Cunning(Cunning);
            heroic.Intelligence = new Intelligence(Intelligence);
            
            unit.GetComponent<Selectable>().SetHeroic(assetData.HeroSelectSprite);
            unit.GetComponentInChildren<UI.BottomPanel.MiniMapPanel.Minimaped>().SetHeroic(assetData.MinimapHeroSprite);
            
            // Without a base config the hero gets no abilities from this product.
            if (_base != null)
            foreach (var ability in _base.GetHeroAbilities())
            {
                var meta = new AbilityMeta(ability.GetAbility())
                {
                    Position = ability.Position,
                    Display = ability.Display,
                    DisplayStrategy = ability.DisplayStrategy,
                    Owner = ability.Owner,
                    Source = ability.Source,
                    Shortcut = ability.Shortcut
                };
                
                // Positions 8 to 11 take their starting level from _qLevel, _wLevel, _eLevel and
                // _rLevel. Abilities at any other position are added without a level reset.
                switch (meta.Position)
                {
                    case 8:
                        meta.ResetLevel(_qLevel);
                        break;
                    case 9:
                        meta.ResetLevel(_wLevel);
                        break;
                    case 10:
                        meta.ResetLevel(_eLevel);
                        break;
                    case 11:
                        meta.ResetLevel(_rLevel);
                        break;
                }

                heroic.AddAbilityMeta(meta);
            }

            // Each bar is tied to one stat: a positive unmodified Rage adds Enraged, Intelligence
            // adds Magical and Cunning adds Focused. Each bar starts from an Energy of (0, 0).
            if (heroic.Rage.GetUnmodifiedValue() > 0 && unit.GetComponent<global::Entities.Components.Bars.Enraged>() == null)
            {
                global::Entities.Components.Bars.Enraged.AddTo(unit.GetComponent<Entity>(), new global::Entities.Attributes.Energy(0,0), 
                    assetData.RageBarSprites, assetData.BarBackgroundSprite);

            }
            
            if (heroic.Intelligence.GetUnmodifiedValue() > 0 && unit.GetComponent<global::Entities.Components.Bars.Magical>() == null)
            {
                global::Entities.Components.Bars.Magical.AddTo(unit.GetComponent<Entity>(), new global::Entities.Attributes.Energy(0,0), 
                    assetData.ManaBarSprites, assetData.BarBackgroundSprite, 0f);
            }
            
            if (heroic.Cunning.GetUnmodifiedValue() > 0 && unit.GetComponent<global::Entities.Components.Bars.Focused>() == null)
            {
                global::Entities.Components.Bars.Focused.AddTo(unit.GetComponent<Entity>(), new global::Entities.Attributes.Energy(0,0), 
                    assetData.FocusBarSprites, assetData.BarBackgroundSprite);
            }
            
            var experienced = unit.GetComponent<Experienced>();
            if (experienced != null)
            {
                // The level is forced before skill points are set, and skill points are set only
                // when Experienced exists. A negative budget is clamped to 0; for example, level 2
                // with 3 ability levels gives 0 rather than −1.
                experienced.ForceLevelUp(_level);
                
                if (SkillPoints < 0)
                {
                    heroic.SkillPoints = 0;
                }
                else
                {
                    heroic.SkillPoints = SkillPoints;
                }
            }

            
            // Attribute points are set whether or not the unit is Experienced, with the same clamp
            // at 0.
            if (AttributePoints < 0)
            {
                heroic.AttributePoints = 0;
            }
            else
            {
                heroic.AttributePoints = AttributePoints;
            }

            var backpack = unit.GetComponent<global::Entities.Components.Backpacker>();
            if (backpack != null)
            {
                backpack.SetStartingItems(_items);
            }

            return unit;
        }

        public override bool IsAvailable(AbilityMeta meta)
        {
            // Availability depends only on the owner's allowed heroes list, not on the tech tree
            // used by the base class.
            var player = meta.Owner.GetComponent<global::Entities.Components.Loyal>().Player;
            return player.AllowdHeroes.Contains(this);
        }

        public override bool CanProduce(Player player, Entity entity)
        {
            // The three hero guards reject a hero that is already being produced, a full hero
            // tier, and a hero that the player already has a unit of with this ID.
            if (player.IsProductInProduction(this))
            {
                return false;
            }
            
            if (GetUnmetTier(player) != -1)
            {
                return false;
            }
            
            if (player.GetLoyals<Unit>().Any(unit => unit.ID == ID))
            {
                return false;
            }
            
            // UnitProduct's own check decides the rest.
            return base.CanProduce(player, entity);
        }

        public override bool CanProduce(AbilityMeta meta)
        {
            var player = meta.Owner.GetComponent<global::Entities.Components.Loyal>().Player;

            if (player.IsProductInProduction(this))
            {
                return false;
            }
            if (GetUnmetTier(player) != -1)
            {
                return false;
            }
            
            if (player.GetLoyals<Unit>().Any(unit => unit.ID == ID))
            {
                return false;
            }
            
            // Unlike the player overload, this one ends on the allowed heroes list instead of the
            // base class check.
            return player.AllowdHeroes.Contains(this);
        }

        /// <summary>
        /// Returns -1 when the tier does not block this hero, and otherwise the number of heroes
        /// counted against it; a hero already in MaintainedHeroes is never blocked. Example: Tier 2
        /// with one maintained and one produced hero gives 2 for a new hero, so CanProduce returns
        /// false, while Tier 3 gives -1.
        /// </summary>
        public int GetUnmetTier(Player player)
        {
            return !player.MaintainedHeroes.Contains(this) && 
                   player.MaintainedHeroes.Count + player.ProducedHeroes.Count >= player.Tier 
                ? player.MaintainedHeroes.Count + player.ProducedHeroes.Count 
                : -1;
        }
    }
}

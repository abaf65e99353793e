using System.Collections.Generic;
using Abilities;
using AI.Behaviors;
using AI.Behaviors.Attack;
using AI.Behaviors.Configs;
using AI.Behaviors.ExtractResource;
using AI.Behaviors.Move;
using Animations;
using Assemblies.Common.Enums;
using Configuration;
using Configuration.Entities;
using Configuration.Product;
using Dependencies;
using Economy;
using Entities.Attributes;
using Entities.Components.Attack;
using Entities.Components.Attack.Configs;
using Placeables;
using Supplies;
using UnityEngine;
using Layer = Maps.Layer;

namespace Host.Configs
{
    /// <summary>
    /// The products of the skirmish races in their plainest working form: a worker, a soldier, a main building, a farm,
    /// a barracks, and an altar with the hero it trains. Their prefabs are made by the project's own prototype path (Product.CreatePrefabPrototype, which
    /// runs UnitConfig/BuildingConfig.OnCreate) and kept outside the scenes.
    /// Chaos uses the same products as Order (one plain set of configs). The casters and the other special units are in
    /// Races.Spells.cs.
    /// </summary>
    public static partial class Races
    {
        private static bool _built;
        private static AssetData _assetData;
        private static DefaultBehaviorGroupConfig _defaultOrders;
        private static Effects.EffectConfig _collapse;
        private static Effects.EffectConfig _fire;
        private static AudioConfig _sounds;

        public static UnitProduct Worker { get; private set; }
        public static UnitProduct Soldier { get; private set; }
        public static HeroProduct Hero { get; private set; }
        public static UnitProduct Veteran { get; private set; }
        public static UnitProduct Captain { get; private set; }
        public static Modifiers.ModifierConfig Leadership { get; private set; }
        public static UnitProduct Gunship { get; private set; }
        public static UnitProduct Summoner { get; private set; }
        public static UnitProduct Skeleton { get; private set; }
        public static BuildingProduct MainBuilding { get; private set; }
        public static BuildingProduct Farm { get; private set; }
        public static BuildingProduct Barracks { get; private set; }
        public static BuildingProduct Altar { get; private set; }
        public static BuildingProduct GoldMine { get; private set; }
        public static BuildingProduct Shop { get; private set; }
        public static ItemProduct PotionProduct { get; private set; }
        public static Inventory.Configs.ItemConsumableConfig Potion { get; private set; }
        public static Configuration.Product.Upgrades.GenericUpgradeProduct ArmorUpgrade { get; private set; }
        public static Configuration.Product.Upgrades.TierUpgradeProduct TierUpgrade { get; private set; }
        public static TechTreeConfig TechTree { get; private set; }
        public static SkirmishAgentConfig Agent { get; private set; }
        public static ResourceConfig GoldResource { get; private set; }
        public static ResourceConfig WoodResource { get; private set; }
        public static IconConfig BlankIcon { get; private set; }
        public static Material ColorShiftMaterial { get; private set; }

        public static AssetData AssetData
        {
            get
            {
                Build();
                return _assetData;
            }
        }

        public static void Build()
        {
            if (_built)
            {
                return;
            }

            _built = true;
            BlankIcon = Icon("BlankIcon");
            ColorShiftMaterial = new Material(Shader.Find("Sprites/Default")) { name = "ColorShift" };
            _assetData = MakeAssetData();
            GoldResource = Resource("GoldResource", EResourceType.Gold);
            WoodResource = Resource("WoodResource", EResourceType.Wood);
            // ChopCommand plays this clip on the worker and takes wood on its "Perform" trigger.
            WoodResource.Animation = "Chop";

            var melee = Melee("Melee", 6, 9, 1.5f);

            var move = Behavior<MoveBehaviorConfig>("Move", true, AbilityGroupable.All).Set("_voiceResponse", Abilities.VoiceResponse.Command);
            var attack = Behavior<AttackTargetBehaviorConfig>("Attack", true, AbilityGroupable.All);
            var autoAttack = Behavior<AutoAttackBehaviorConfig>("AutoAttack", true, AbilityGroupable.All);
            var attackMove = Behavior<AttackMoveBehaviorConfig>("AttackMove", false, AbilityGroupable.All);
            // The soldier's Guard button (slot 4): patrols between where it stands and the clicked point.
            var guard = Behavior<GuardBehaviorConfig>("Guard", false, AbilityGroupable.Group).Set("_label", "Guard").Set("_iconConfig", Icon("GuardIcon"));
            // The hero picks up items lying on the ground with a right click.
            var pickup = Behavior<PickupBehaviorConfig>("Pickup", true, AbilityGroupable.Group);
            // ... and interacts with doors and chests.
            var interact = Behavior<InteractBehaviorConfig>("Interact", true, AbilityGroupable.Group);
            var extractGold = Behavior<ExtractGoldConfig>("ExtractGold", true, AbilityGroupable.Group);
            var extractWood = Behavior<ExtractWoodConfig>("ExtractWood", true, AbilityGroupable.Group);
            var repair = Behavior<RepairBehaviorConfig>("Repair", true, AbilityGroupable.Group);
            // The right-click setup: the first default ability of a selection answers a right click with the unit's default
            // behaviours, highest priority first.
            _defaultOrders = Behavior<DefaultBehaviorGroupConfig>("DefaultOrders", true, AbilityGroupable.All);

            // Buildings first: the worker's build abilities name them. XpValue: the experience a hero (or veteran) gets for
            // the kill (a creep's doubles; a hero's own follows its level).
            MainBuilding = Building("MainBuilding", "Town Hall", 400, 200, 60, 1500, 4, config =>
            {
                config.IsProduction = true;
                config.IsDepository = true;
                config.DepositResources = new List<EResourceType> { EResourceType.Gold, EResourceType.Wood };
                config.Population = 10;
                config.XpValue = 200;
            });
            Farm = Building("Farm", "Farm", 80, 40, 20, 400, 2, config =>
            {
                config.Population = 8;
                config.XpValue = 50;
            });
            Barracks = Building("Barracks", "Barracks", 160, 80, 30, 800, 3, config =>
            {
                config.IsProduction = true;
                config.XpValue = 100;
            });
            // The hero altar (Entities.Buildings.Order.Altar): offers one produce button per allowed hero. It and the hero (325
            // gold, 100 wood, as HeroProduct prices every hero) fit the 500 gold and 250 wood a player starts with.
            Altar = Building("Altar", "Altar", 150, 50, 30, 800, 3, config =>
            {
                config.IsProduction = true;
                config.XpValue = 100;
            });

            var build = new List<BuildBehaviorConfig>();
            // The worker's build page: Town Hall 0, Farm 1, Barracks 2, Altar 3.
            foreach (var product in new[] { MainBuilding, Farm, Barracks, Altar })
            {
                build.Add(Build(product));
            }

            Worker = Unit("Peasant", "Peasant", 50, 0, 12, 220, config =>
            {
                config.IsWorker = true;
                config.CanCollectResources = true;
                config.ResourceConfigs = new List<ResourceConfig> { GoldResource, WoodResource };
                config.Upkeep = 1;
                config.XpValue = 40;
                config.RenderedCollectionConfig.DefaultConfig.AnimationCollection.AddAnimationSet("Default", ChopSet());
            }, melee, new BehavioralConfig[] { move, attack, autoAttack, attackMove, extractGold, extractWood, repair }, build);
            Soldier = Unit("Swordsman", "Swordsman", 90, 20, 18, 420, config =>
                {
                    config.Upkeep = 2;
                    config.XpValue = 120;
                },
                melee, new BehavioralConfig[] { move, attack, autoAttack, attackMove, guard }, null);

            // A hero: a swordsman-like unit made a HeroProduct, on a plain heroic base (three attributes, no spells), strong
            // enough to clear the creep camp alone: 1000 hit points (25 a Constitution point), 1 attack a second (0.5 and
            // 0.01 a Dexterity point) of a heavier blade, armour 3 (0.1 a Stamina point).
            var heroBase = ConfigUtil.Asset<HeroicConfig>("HeroBase");
            heroBase.Constitution = 40;
            heroBase.Dexterity = 50;
            heroBase.Stamina = 30;
            var blade = Melee("HeroBlade", 30, 40, 1f);
            Hero = (HeroProduct)Unit("Cyran", "Cyran", 325, 100, 60, 1000, config =>
                {
                    config.Upkeep = 5;
                    config.HasBackpack = true;
                }, blade,
                new BehavioralConfig[] { move, attack, autoAttack, attackMove, pickup, interact }, null, Product<HeroProduct>("Cyran", "Cyran", 325, 100, 60));
            Hero.Set("_base", heroBase);
            // Its one levelable spell, Toughness (passive, +2 armour a level), at the Q slot; the hero learns it from the
            // skill page, opened by a Learn Skills switch at slot 7 (shown while it has skill points), where its learn
            // button sits 8 slots before the spell (slot 0).
            var toughness = ConfigUtil.Asset<Abilities.Spells.ModifierAbility>("Toughness").Set("_label", "Toughness")
                .Set("_iconConfig", Icon("ToughnessIcon"))
                .Set("_levels", new List<Abilities.Spells.ModifierAbilityAttributes>
                {
                    new Abilities.Spells.ModifierAbilityAttributes { Modifier = ArmorModifier("Toughness1", 2) },
                    new Abilities.Spells.ModifierAbilityAttributes { Modifier = ArmorModifier("Toughness2", 2) }
                });
            var learnSkills = ConfigUtil.Asset<Abilities.Switch.SwitchSkillsAbility>("LearnSkills").Set("_label", "Learn Skills")
                .Set("_abilityGroupable", AbilityGroupable.Single)
                .Set("_iconConfig", Icon("LearnSkillsIcon"));
            learnSkills.SwitchToGroup = DisplayGroup.Skill;
            heroBase.HeroAbilities.Add(new AbilityMeta(toughness) { Position = 8, Display = DisplayGroup.Default, Source = AbilitySource.Action });
            heroBase.HeroAbilities.Add(new AbilityMeta(learnSkills) { Position = 7, Display = DisplayGroup.Default, Source = AbilitySource.Action });

            // A veteran unit: a swordsman that earns ranks (3 at most) from experience, worth 50 (ranks at 100, 300 and
            // 600 points); each of the first two ranks grants a passive armour bonus (+1) at slots 4 and 5.
            Veteran = Unit("Knight", "Knight", 120, 20, 20, 420, config =>
            {
                config.Upkeep = 2;
                config.XpValue = 50;
                config.IsVeteran = true;
                config.AddVeteranAbility(VeteranBonus("Hardened"), 0);
                config.AddVeteranAbility(VeteranBonus("Seasoned"), 1);
            }, melee, new BehavioralConfig[] { move, attack, autoAttack, attackMove }, null);
            // A transport (Entities.Units.Order.Gunship by its class name): carries units and drops them one by one.
            Gunship = Unit("Gunship", "Gunship", 200, 50, 30, 500, config =>
            {
                config.Upkeep = 3;
                config.XpValue = 100;
            }, melee, new BehavioralConfig[] { move }, null);
            // A summoner (Entities.Units.Order.Cleric by its class name), 100 mana: Raise Dead at slot 4 calls a skeleton
            // (Entities.Units.Neutral.SkeletonWarrior, of no race) from a corpse within 2 of the clicked point, for 25 mana,
            // one at a time (a second one replaces the first); the AI's Clerics raise one where enemies are near a corpse.
            Skeleton = Unit("SkeletonWarrior", "Skeleton", 0, 0, 0, 250, config =>
            {
                config.Race = Race.Neutral;
                config.XpValue = 40;
            }, melee, new BehavioralConfig[] { move, attack, autoAttack, attackMove }, null);
            var raise = new Abilities.Spells.CastSummonAttributes().Set("SummonProducts", new List<Product> { Skeleton })
                .Set("MaximumSummons", 1).Set("RequiresCorpse", true);
            var raiseDead = ConfigUtil.Asset<Abilities.Spells.CastSummonAbility>("RaiseDead").Set("_label", "Raise Dead")
                .Set("_abilityGroupable", AbilityGroupable.Group)
                .Set("_iconConfig", Icon("RaiseDeadIcon")).Set("Range", 6f).Set("Radius", 2f).Set("ManaCost", 25)
                .Set("_summonLevels", new List<Abilities.Spells.CastSummonAttributes> { raise })
                .Set("Trigger", "SummonFromCorpseTrigger").Set("IsMicroTrigger", true);
            Summoner = Unit("Cleric", "Cleric", 150, 50, 25, 300, config =>
            {
                config.Upkeep = 2;
                config.IsSummoner = true;
                config.XpValue = 100;
                config.Energy = new Energy(100, 100);
            }, melee, new BehavioralConfig[] { move, attack, autoAttack, attackMove, raiseDead }, null);

            // A captain: a swordsman whose passive aura (level 1) gives its own and allied units within 4 cells +3 armour,
            // renewed each second and lasting 2 s (so it fades once they leave); the modifier shows the Leadership icon.
            Leadership = AuraModifier("Leadership", 3);
            Leadership.Expiration = 2;
            Leadership.IconConfig = Icon("LeadershipIcon");
            var leadershipAura = ConfigUtil.Asset<Modifiers.AuraConfig>("LeadershipAura").Set("ModifierConfig", Leadership)
                .Set("Affects", Relation.Ally).Set("Radius", 4f);
            var leadershipAbility = ConfigUtil.Asset<Abilities.Spells.AuraAbility>("LeadershipAbility").Set("_label", "Leadership")
                .Set("_iconConfig", Icon("LeadershipIcon")).Set("_levels", new List<Abilities.Spells.LevelableAuraAbilityAttributes>
                {
                    new Abilities.Spells.LevelableAuraAbilityAttributes { Modifier = Leadership }
                });
            leadershipAbility.AuraConfig = leadershipAura;
            Captain = Unit("Captain", "Captain", 120, 20, 20, 420, config =>
            {
                config.Upkeep = 2;
                config.XpValue = 120;
                config.CommandedAbilities.Add(new AbilityMeta(leadershipAbility) { Position = 4, Display = DisplayGroup.Default, Source = AbilitySource.Action });
            }, melee, new BehavioralConfig[] { move, attack, autoAttack, attackMove }, null);
            Captain.UnitConfig.CommandedAbilities.Find(a => a.GetAbility() == leadershipAbility).ResetLevel(1);

            // Production abilities: the main building trains workers, the barracks soldiers.
            AddAbility(MainBuilding.BuildingConfig, SerializableAbility.Create<ProduceUnitAbility>(Worker), 0);
            AddAbility(Barracks.BuildingConfig, SerializableAbility.Create<ProduceUnitAbility>(Soldier), 0);
            AddCommandCard(attackMove, repair);

            GoldMine = Building("GoldMine", "Gold Mine", 0, 0, 0, 100000, 3, config =>
            {
                config.Race = Race.Neutral;
            });

            TechTree = ConfigUtil.Asset<TechTreeConfig>("TechTree");
            TechTree.Nodes = new List<TechNodeConfig>
            {
                // Not a PopulationBuilding: the AI builds the first node so tagged when it needs population (the farm).
                Node(MainBuilding, null, DependencyTag.Building, DependencyTag.MainBuilding, DependencyTag.GoldDepository, DependencyTag.WoodDepository),
                Node(Farm, null, DependencyTag.Building, DependencyTag.PopulationBuilding),
                Node(Barracks, null, DependencyTag.Building, DependencyTag.ProductionBuilding),
                Node(Altar, null, DependencyTag.Building),
                Node(Worker, MainBuilding, DependencyTag.Worker),
                Node(Soldier, Barracks, DependencyTag.Soldier)
            };
            TechTree.Nodes[2].Dependencies.Add(new TechNodeDependency { Product = Farm, DependencyType = DependencyType.Global });
            AddUpgrades();

            Agent = ConfigUtil.Asset<SkirmishAgentConfig>("PlainAgent");
            Agent.Race = Race.Order;
            Agent.UnitPreferences = new List<UnitPreference> { new UnitPreference { Product = Soldier, Preference = 1 } };
            Agent.HeroPreferences = new List<HeroPreference>();
            // Priorities above the gatherers' (2-4, ResourceAgent): requests take workers highest first, and a
            // build may take a gatherer only when its priority is more than 2 below the build's.
            Agent.BuildingPreferences = new List<BuildingPreference>
            {
                new BuildingPreference { Product = Farm, Preference = 1, Priority = 5 },
                new BuildingPreference { Product = Barracks, Preference = 1, Priority = 4 }
            };

            AddCastersAndSpecialUnits(move, attack, autoAttack, attackMove, melee);
            foreach (var product in new Product[] { MainBuilding, Farm, Barracks, Altar, GoldMine })
            {
                MakePrefab((BuildingProduct)product);
            }

            MakePrefab(Worker);
            MakePrefab(Soldier);
            MakePrefab(Hero);
            MakePrefab(Veteran);
            MakePrefab(Captain);
            MakePrefab(Gunship);
            MakePrefab(Summoner);
            MakePrefab(Skeleton);
            GoldMine.Prefab.tag = "Mine";
            AddShop();
        }

        /// <summary>
        /// A neutral shop selling one potion (100 gold, 5 s cooldown a slot; it heals 200) to a hero that stands within 5
        /// of it.
        /// </summary>
        private static void AddShop()
        {
            Potion = ConfigUtil.Asset<Inventory.Configs.ItemConsumableConfig>("Potion");
            Potion.Set("_iconConfig", Icon("PotionIcon")).Set("_label", "Potion").Set("_description", "A healing draught.")
                .Set("_hitPointsAbsolute", 200);
            Potion.Charges = 1;
            Potion.ItemPrefab = ItemPrefab(Potion);
            PotionProduct = Product<ItemProduct>("Potion", "Potion", 100, 0, 0);
            PotionProduct.Item = Potion;
            var items = ConfigUtil.Asset<Configuration.Entities.ShopConfig>("ShopItems");
            items.Items = new List<Configuration.Entities.ShopItem> { new Configuration.Entities.ShopItem { Product = PotionProduct, CooldownTime = 5 } };
            var highlight = ConfigUtil.Asset<Effects.SpriteEffectConfig>("ShopHighlight");
            highlight.RenderConfig = Rendered("ShopHighlight").DefaultConfig;

            Shop = Building("Shop", "Shop", 0, 0, 0, 1000, 3, config => config.Race = Race.Neutral);
            MakePrefab(Shop);
            var shop = Shop.Prefab.GetComponent<Entities.Buildings.Neutral.Shop>();
            shop.Inventory = items;
            shop.SelectedEffect = highlight;
        }

        /// <summary>An item as it lies on the ground (ItemConfig.ItemPrefab): a small circle on the Item layer that a hero picks up.</summary>
        public static GameObject ItemPrefab(Inventory.Configs.ItemConfig config)
        {
            return GameObject.CreatePrefab(config.name, prefab =>
            {
                prefab.layer = 14;
                prefab.AddComponent<SpriteRenderer>().sprite = Blank.Sprite;
                prefab.AddComponent<Placeable>();
                var collider = prefab.AddComponent<CircleCollider2D>();
                collider.radius = 0.3f;
                prefab.AddComponent<CircleBase>().Set("_baseCollider", collider).Set("_maskEnum", Utils.Mask.Item);
                prefab.AddComponent<Placeables.Components.Pickable>().Ability = config;
            });
        }

        /// <summary>
        /// The command-card buttons beyond the default orders: Stop, the build-menu switch, a Repair button (its
        /// auto-repair toggled by a right click), a rally point on the production buildings.
        /// </summary>
        private static void AddCommandCard(AttackMoveBehaviorConfig attackMove, RepairBehaviorConfig repair)
        {
            attackMove.Set("_label", "Attack Move").Set("_iconConfig", Icon("AttackMoveIcon"));
            var stop = ConfigUtil.Asset<StopAbility>("Stop").Set("_label", "Stop").Set("_iconConfig", Icon("StopIcon"));
            var buildMenu = ConfigUtil.Asset<Abilities.Switch.SwitchAbility>("BuildMenu").Set("_label", "Build")
                .Set("_abilityGroupable", AbilityGroupable.Group)
                .Set("_iconConfig", Icon("BuildMenuIcon"));
            buildMenu.SwitchToGroup = DisplayGroup.Build;
            var repairButton = Behavior<RepairBehaviorConfig>("RepairButton", false, AbilityGroupable.Group).Set("_label", "Repair")
                .Set("_iconConfig", Icon("RepairIcon"));
            AddAbility(Worker.UnitConfig, stop, 7, DisplayGroup.Default, KeyCode.S);
            AddAbility(Worker.UnitConfig, buildMenu, 8, DisplayGroup.Default, KeyCode.B);
            AddAbility(Worker.UnitConfig, repairButton, 9);
            AddAbility(Soldier.UnitConfig, stop, 7, DisplayGroup.Default, KeyCode.S);
            var rally = SerializableAbility.Create<SetRallyPointAbility>(Icon("RallyIcon"));
            AddAbility(MainBuilding.BuildingConfig, rally, 8, DisplayGroup.Default, KeyCode.Y);
            AddAbility(Barracks.BuildingConfig, rally, 8, DisplayGroup.Default, KeyCode.Y);
        }

        /// <summary>
        /// Research at the Town Hall (slots 3 and 4): Iron Plating, +2 armour for every unit and building of the player
        /// (Global, so later units get it too), and the Keep, a tier upgrade of the hall itself (Local) that raises
        /// the player's tier to 2.
        /// </summary>
        private static void AddUpgrades()
        {
            ArmorUpgrade = Product<Configuration.Product.Upgrades.GenericUpgradeProduct>("IronPlating", "Iron Plating", 100, 50, 20)
                .Set("_armor", new AbsoluteRelativeFloat(2, 0));
            TierUpgrade = Product<Configuration.Product.Upgrades.TierUpgradeProduct>("Keep", "Keep", 200, 100, 30);
            TierUpgrade.Research = Configuration.Product.Upgrades.UpgradeResearch.Local;
            TierUpgrade.Tier = "Keep";
            TierUpgrade.Level = 2;
            TechTree.Nodes.Add(Node(ArmorUpgrade, MainBuilding));
            TechTree.Nodes.Add(Node(TierUpgrade, MainBuilding));
            AddAbility(MainBuilding.BuildingConfig, SerializableAbility.Create<ProduceUpgradeAbility>(ArmorUpgrade), 3, DisplayGroup.Default, KeyCode.I);
            AddAbility(MainBuilding.BuildingConfig, SerializableAbility.Create<ProduceUpgradeAbility>(TierUpgrade), 4, DisplayGroup.Default, KeyCode.K);
        }

        /// <summary>A permanent modifier that raises armour.</summary>
        private static Modifiers.ModifierConfig ArmorModifier(string name, int armor)
        {
            var trait = new Modifiers.Traits.UnitModifierTrait();
            // Its unset amounts zero, as the engine's serializer leaves them.
            foreach (var field in typeof(Modifiers.Traits.UnitModifierTrait).GetFields())
            {
                if (field.FieldType == typeof(AbsoluteRelativeFloat))
                {
                    field.SetValue(trait, new AbsoluteRelativeFloat(0, 0));
                }
            }

            trait.Armor = new AbsoluteRelativeFloat(armor, 0);
            var modifier = ConfigUtil.Asset<Modifiers.Config.UnitModifierConfig>(name).Set("AffectingType", Modifiers.ModifierAffect.All);
            modifier.UnitModifierTrait = trait;
            ModifierConfigs.Add(modifier);
            return modifier;
        }

        /// <summary>An aura's modifier (the kind an AuraConfig carries) that raises armour.</summary>
        private static Modifiers.UnitModifierConfig AuraModifier(string name, int armor)
        {
            var modifier = ConfigUtil.Asset<Modifiers.UnitModifierConfig>(name).Set("AffectingType", Modifiers.ModifierAffect.All);
            // Its unset amounts zero, as the engine's serializer leaves them.
            foreach (var field in typeof(Modifiers.UnitModifierConfig).GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic))
            {
                if (field.FieldType == typeof(AbsoluteRelativeFloat))
                {
                    field.SetValue(modifier, new AbsoluteRelativeFloat(0, 0));
                }
            }

            ModifierConfigs.Add(modifier);
            return modifier.Set("_armor", new AbsoluteRelativeFloat(armor, 0));
        }

        private static Abilities.Spells.ModifierAbility VeteranBonus(string name)
        {
            return ConfigUtil.Asset<Abilities.Spells.ModifierAbility>(name).Set("_label", name).Set("_iconConfig", Icon(name + "Icon"))
                .Set("_levels", new List<Abilities.Spells.ModifierAbilityAttributes>
                {
                    new Abilities.Spells.ModifierAbilityAttributes { Modifier = ArmorModifier(name, 1) }
                });
        }

        /// <summary>The veteran badges, one sprite a rank (named Rank1..Rank3) for each race.</summary>
        private static IconConfig RankIcons()
        {
            var icon = ConfigUtil.Asset<IconConfig>("VeteranIcons");
            icon.Icons = new List<Icon>();
            foreach (var race in new[] { Race.Order, Race.Chaos })
            {
                for (var rank = 1; rank <= 3; rank++)
                {
                    var sprite = Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f));
                    sprite.name = "Rank" + rank;
                    icon.Icons.Add(new Icon { Race = race, Environment = Environment.None, Sprite = sprite });
                }
            }

            return icon;
        }

        public static SkirmishRaceConfig RaceConfig(Race race)
        {
            Build();
            return new SkirmishRaceConfig
            {
                Race = race,
                MainBuildingProduct = MainBuilding,
                WorkerProduct = Worker,
                AllowedHeroes = new List<HeroProduct> { Hero },
                TechTreeConfig = TechTree,
                AgentConfigs = new List<SkirmishAgentConfig> { Agent }
            };
        }

        public static IconConfig Icon(string name)
        {
            var icon = ConfigUtil.Asset<IconConfig>(name);
            icon.Icons = new List<Icon> { new Icon { Race = Race.Neutral, Environment = Environment.None, Sprite = Blank.Sprite } };
            return icon;
        }

        private static AssetData MakeAssetData()
        {
            // The health, focus and mana bars pick one of three sprites by fill (full, half, low).
            var bars = new[] { Blank.Sprite, Blank.Sprite, Blank.Sprite };
            return new AssetData(new Dictionary<string, object>
            {
                { AssetData.HeroSelectSpriteKey, Blank.Sprite },
                { AssetData.HeroLevelUpEffectKey, null },
                { AssetData.MinimapBuildingSpriteKey, Blank.Sprite },
                { AssetData.MinimapUnitSpriteKey, Blank.Sprite },
                { AssetData.MinimapHeroSpriteKey, Blank.Sprite },
                { AssetData.SelectableSpriteKey, Blank.Sprite },
                { AssetData.SelectableMaterialKey, new Material(Shader.Find("Sprites/Default")) { name = "Selectable" } },
                { AssetData.VeteranIconsKey, RankIcons() },
                { AssetData.VeteranLevelUpEffectKey, null },
                { AssetData.ColorShiftMaterialKey, ColorShiftMaterial },
                { AssetData.GameItemsKey, new List<Inventory.Configs.ItemConfig>() },
                { AssetData.BarBackgroundSpriteKey, Blank.Sprite },
                { AssetData.HealthBarSpritesKey, bars },
                { AssetData.FocusBarSpritesKey, bars },
                { AssetData.ManaBarSpritesKey, bars },
                { AssetData.RageBarSpritesKey, bars },
                { AssetData.TimeBarSpritesKey, bars }
            });
        }

        private static ResourceConfig Resource(string name, EResourceType type)
        {
            var config = ConfigUtil.Asset<ResourceConfig>(name);
            config.ResourceType = type;
            config.Capacity = 10;
            config.CollectPerSecond = 2;
            return config;
        }

        /// <summary>The sixteen directions a unit can face (all but None).</summary>
        private static readonly Direction[] UnitDirections = System.Linq.Enumerable.ToArray(
            System.Linq.Enumerable.Where((Direction[])System.Enum.GetValues(typeof(Direction)), d => d != Direction.None));

        /// <summary>
        /// The worker's chop clip, blank: two frames of half a second, the swing ("Perform") on the second, one for each
        /// direction a unit can face.
        /// </summary>
        private static AnimationSet ChopSet()
        {
            var set = ConfigUtil.Asset<AnimationSet>("ChopSet");
            set.Name = "Chop";
            foreach (var direction in UnitDirections)
            {
                var clip = ConfigUtil.Asset<Animations.AnimationClip>("Chop");
                clip.Direction = direction;
                clip.Group = "Chop";
                clip.Frames = new List<Frame> { new Frame(Blank.Sprite, 0.5f), new Frame(Blank.Sprite, 0.5f) };
                clip.Triggers.Add(new AnimationClipTrigger(clip, "Perform", 1));
                set.AddClip(direction, clip);
            }

            return set;
        }

        /// <summary>A behaviour; grouping All for the orders every unit shares, Group for those of its own sub-group (Tab).</summary>
        private static T Behavior<T>(string name, bool isDefault, AbilityGroupable grouping) where T : BehavioralConfig
        {
            var config = ConfigUtil.Asset<T>(name);
            // The default orders answer a right click; only the others, armed from the command card, wait for a target
            // (while one waits, a left click goes to it instead of selecting).
            config.Set("_default", isDefault).Set("_actionSetup", !isDefault).Set("_abilityGroupable", grouping);
            return config;
        }

        private static RenderedCollectionConfig Rendered(string name)
        {
            var rendered = ConfigUtil.Asset<RenderedConfig>(name + "Skin");
            rendered.AnimationCollection = ConfigUtil.Asset<AnimationCollection>(name + "Animations");
            rendered.AddSprite("Default", Direction.DownRight, "Idle", Blank.Sprite);
            var collection = ConfigUtil.Asset<RenderedCollectionConfig>(name + "Rendered");
            collection.DefaultConfig = rendered;
            collection.DependsOn = RenderDependant.Independent;
            return collection;
        }

        private static void Entity(EntityConfig config, int hp, int armor, float sight, float speed)
        {
            config.Health = new Health(hp, hp);
            config.Energy = new Energy(0, 0);
            config.Sight = new Sight((int)sight);
            config.Speed = new Speed(speed);
            config.Armor = new Armor(armor);
            config.Race = Race.Order;
            config.IsAnimated = true;
            config.RenderedCollectionConfig = Rendered(config.name);
        }

        /// <summary>
        /// The buildings' collapse, one shared asset: a particle effect whose BuildingCollapse shakes and sinks the building,
        /// then removes it from the map; the effect goes back to the pool after two seconds, once that is done.
        /// </summary>
        private static Effects.EffectConfig CollapseEffect()
        {
            if (_collapse == null)
            {
                var collapse = ConfigUtil.Asset<Effects.ParticleEffectConfig>("Collapse");
                collapse.Prefab = GameObject.CreatePrefab("Collapse", typeof(ParticleSystem), typeof(Effects.ParticleEffect),
                    typeof(Entities.Buildings.BuildingCollapse));
                collapse.AutoReturnTime = 2f;
                _collapse = collapse;
            }

            return _collapse;
        }

        /// <summary>The buildings' fire: a blank sprite effect looping its "Effect" clip (two frames of a quarter second), one shared asset.</summary>
        private static Effects.EffectConfig FireEffect()
        {
            if (_fire == null)
            {
                var fire = ConfigUtil.Asset<Effects.SpriteEffectConfig>("Fire");
                fire.RenderConfig = Rendered("Fire").DefaultConfig;
                fire.Continous = true;
                var set = ConfigUtil.Asset<AnimationSet>("FireSet");
                set.Name = "Effect";
                var clip = ConfigUtil.Asset<Animations.AnimationClip>("Effect");
                clip.Direction = Direction.DownRight;
                clip.Group = "Effect";
                clip.Frames = new List<Frame> { new Frame(Blank.Sprite, 0.25f), new Frame(Blank.Sprite, 0.25f) };
                set.AddClip(Direction.DownRight, clip);
                fire.RenderConfig.AnimationCollection.AddAnimationSet("Default", set);
                _fire = fire;
            }

            return _fire;
        }

        /// <summary>
        /// The units', buildings' and missiles' sounds, blank, one shared asset: the voice's answers to a select, an order
        /// and an attack order, a death (cry and grunt) or a building's collapse, a missile's impact.
        /// </summary>
        private static AudioConfig Sounds()
        {
            if (_sounds == null)
            {
                _sounds = ConfigUtil.Asset<AudioConfig>("Sounds");
                _sounds.AddSet(SoundSet("Voice", "V", "Select", "Command", "Attack"));
                _sounds.AddSet(SoundSet("Die", "I", "Death", "Grunt", "Collapse"));
                _sounds.AddSet(SoundSet("Attack", "I", "Impact"));
            }

            return _sounds;
        }

        private static Utils.Audio.AudioSet SoundSet(string name, string source, params string[] triggers)
        {
            var set = new Utils.Audio.AudioSet { Name = name };
            foreach (var trigger in triggers)
            {
                var clip = new Utils.Audio.AudioClipItem { Name = trigger, Clip = Blank.Clip(trigger) };
                set.Events.Add(new Utils.Audio.AudioEvent { Name = trigger, Source = source, Clips = { clip } });
            }

            return set;
        }

        private static BuildingProduct Building(string className, string label, int gold, int wood, float buildTime, int hp, int size,
            System.Action<BuildingConfig> setup)
        {
            var config = ConfigUtil.Asset<BuildingConfig>(className);
            Entity(config, hp, 2, 8, 0);
            config.GridConfinedSize = GridSize(size);
            // Workers approach depositories and mines by their circle base.
            config.ColliderRadius = size / 2f - 0.1f;
            config.SelectMarkerSize = size / 2f;
            // BuildingConstruction shows the skin's "Build" sprites for the chosen direction while it is built.
            config.RenderedCollectionConfig.DefaultConfig.AddSprite("Build", Direction.DownRight, "Build", Blank.Sprite);
            // A dying building (and a cancelled scaffold, which copies it) plays this effect and leaves the map.
            config.CollapseConfig = CollapseEffect();
            // ... and one burning below two thirds of its hit points shows this fire until it is mended.
            config.FireConfig = FireEffect();
            config.AudioConfig = Sounds();
            setup(config);

            var product = Product<BuildingProduct>(className, label, gold, wood, buildTime);
            var baseMap = new Entities.Buildings.BaseMapConfig { Grid = new List<MutableContexts.BuildableOn>() };
            for (var i = 0; i < size * size; i++)
            {
                baseMap.Grid.Add(MutableContexts.BuildableOn.Land);
            }

            product.BaseMaps = new List<Entities.Buildings.BaseMapConfig> { baseMap };
            product.BuildingConfig = config;
            product.DefaultBuildingConfig = config;
            return product;
        }

        /// <summary>A slashing blow on the ground layer, within reach (1.2).</summary>
        private static AttackMethodConfig Melee(string name, int damageMin, int damageMax, float attackSpeed)
        {
            var method = ConfigUtil.Asset<AttackMethodConfig>(name);
            method.DamageMin = damageMin;
            method.DamageMax = damageMax;
            method.AttackType = AttackType.Slashing;
            method.AttackSpeed = attackSpeed;
            method.RangeMax = 1.2f;
            method.AttackOn = new List<Layer> { Layer.Ground };
            return method;
        }

        /// <summary>The worker's build button of a building (its own sub-group's, on the build page).</summary>
        private static BuildBehaviorConfig Build(BuildingProduct product)
        {
            var build = ConfigUtil.Asset<BuildBehaviorConfig>("Build" + product.ID).Set("_abilityGroupable", AbilityGroupable.Group);
            build.Product = product;
            return build;
        }

        private static UnitProduct Unit(string className, string label, int gold, int wood, float buildTime, int hp,
            System.Action<UnitConfig> setup, AttackMethodConfig attack, IEnumerable<BehavioralConfig> behaviors, IEnumerable<BuildBehaviorConfig> builds,
            UnitProduct product = null)
        {
            var config = ConfigUtil.Asset<UnitConfig>(className);
            Entity(config, hp, 1, 8, 3);
            // Units turn: their skin has an idle sprite for every direction (buildings keep the one).
            foreach (var direction in UnitDirections)
            {
                if (direction != Direction.DownRight)
                {
                    config.RenderedCollectionConfig.DefaultConfig.AddSprite("Default", direction, "Idle", Blank.Sprite);
                }
            }

            // A dying unit's corpse plays its "Die" clip, which sounds the death's cry and grunt.
            config.RenderedCollectionConfig.DefaultConfig.AnimationCollection.AddAnimationSet("Default", ClipSet("Die", UnitDirections, "Death", "Grunt"));
            config.SetOut = new SetOut();
            config.ColliderRadius = 0.4f;
            // What the unit's base collides with when it looks for a free spot (hugging a depository, leaving a
            // building); the default (Selectable) only meets the selectors, which ring every building.
            config.ColliderMask = Utils.Mask.GroundAny;
            config.AttackMethods = new List<AttackMethodConfig> { attack };
            config.AudioConfig = Sounds();
            setup(config);
            // Listed first, so it is the selection's default group; position -1 keeps it off the card and its orders unforced.
            AddAbility(config, _defaultOrders, -1);
            var position = 0;
            foreach (var behavior in behaviors)
            {
                AddAbility(config, behavior, position++);
            }

            var buildPosition = 0;
            if (builds != null)
            {
                foreach (var buildConfig in builds)
                {
                    // The build menu page: its own display group, opened by the BuildMenu switch.
                    AddAbility(config, buildConfig, buildPosition++, DisplayGroup.Build);
                }
            }

            product = product ?? Product<UnitProduct>(className, label, gold, wood, buildTime);
            product.UnitConfig = config;
            return product;
        }

        private static void AddAbility(EntityConfig config, IAbility ability, int position, DisplayGroup display = DisplayGroup.Default,
            KeyCode shortcut = KeyCode.None)
        {
            config.CommandedAbilities.Add(new AbilityMeta(ability)
            {
                Position = position,
                Shortcut = shortcut,
                Display = display,
                DisplayStrategy = DisplayStrategy.Inclusive,
                Source = AbilitySource.Action
            });
        }

        private static T Product<T>(string id, string label, int gold, int wood, float buildTime) where T : Product
        {
            var product = ConfigUtil.Asset<T>(id);
            product.Set("_id", id).Set("_name", label).Set("_description", label).Set("_iconConfig", Icon(id + "Icon"))
                .Set("_buildTime", buildTime).Set("_cost", new InGameResources(gold, wood));
            return product;
        }

        private static GridConfinedSize GridSize(int size)
        {
            object boxed = new GridConfinedSize();
            boxed.Set("_width", size).Set("_height", size);
            return (GridConfinedSize)boxed;
        }

        private static TechNodeConfig Node(Product product, Product production, params DependencyTag[] tags)
        {
            return new TechNodeConfig
            {
                Name = product.ID,
                Product = product,
                Production = production,
                Tag = new List<DependencyTag>(tags),
                Available = true,
                Complexity = 1
            };
        }

        private static void MakePrefab(UnitProduct product)
        {
            GameObject.CreatePrefab(product.ID + "Prefab", root => product.Prefab = product.CreatePrefabPrototype(_assetData).gameObject);
        }

        private static void MakePrefab(BuildingProduct product)
        {
            GameObject.CreatePrefab(product.ID + "Prefab", root => product.Prefab = product.CreatePrefabPrototype(_assetData).gameObject);
        }
    }
}

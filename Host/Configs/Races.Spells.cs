using System.Collections.Generic;
using Abilities;
using Abilities.Spells;
using AI.Behaviors;
using AI.Behaviors.Attack;
using AI.Behaviors.Configs;
using AI.Behaviors.Spells;
using Animations;
using Assemblies.Common.Enums;
using Configuration;
using Configuration.Entities;
using Configuration.Product;
using Dependencies;
using Effects;
using Entities.Attributes;
using Entities.Components;
using Entities.Components.Attack;
using Entities.Components.Attack.Configs;
using UnityEngine;
using Layer = Maps.Layer;

namespace Host.Configs
{
    /// <summary>
    /// The casters and the other units of the skirmish races that do more than fight, beside Races.cs. The Magic Hallow
    /// (slot 4 of the worker's build page) trains the Cleric (slot 0), the Mage (1) and the Priestess (2); each cast kind
    /// of AI/Behaviors/Spells is a spell of theirs, with mana to cast it and, where its behaviour does not set one
    /// itself, the Micro trigger written for it, so the AI's copies cast on their own. The Barracks trains the Knight
    /// (slot 1), the Captain (2), the Ranger (3) and the Hippogriff that mounts him (4), the Phoenix that changes form (5),
    /// the Catapult that shoots the ground (6) and the Gunship (7); the worker builds a Tower (build page slot 5) that
    /// shoots at enemies in its range. The skirmish AI builds the Hallow and trains the casters too.
    /// </summary>
    public static partial class Races
    {
        public static UnitProduct Mage { get; private set; }
        public static UnitProduct Priestess { get; private set; }
        public static UnitProduct Ranger { get; private set; }
        public static UnitProduct Hippogriff { get; private set; }
        public static UnitProduct Phoenix { get; private set; }
        public static UnitProduct Catapult { get; private set; }
        public static BuildingProduct MagicHallow { get; private set; }
        public static BuildingProduct Tower { get; private set; }

        /// <summary>Every modifier config the Races make: the spells', auras', ranks' and skills' (the asset provider lists them, as a save names them).</summary>
        public static List<Modifiers.ModifierConfig> ModifierConfigs { get; } = new List<Modifiers.ModifierConfig>();

        /// <summary>The units of this file and the ones of Races.cs it trains or summons, for the asset provider.</summary>
        public static IEnumerable<UnitProduct> SpecialUnits => new[] { Skeleton, Summoner, Mage, Priestess, Veteran, Captain, Ranger, Hippogriff, Phoenix, Catapult, Gunship };

        public static IEnumerable<BuildingProduct> SpecialBuildings => new[] { MagicHallow, Tower };

        private static Services.AoeIndicator _areaIndicator;

        private static void AddCastersAndSpecialUnits(BehavioralConfig move, BehavioralConfig attack, BehavioralConfig autoAttack,
            BehavioralConfig attackMove, AttackMethodConfig melee)
        {
            MagicHallow = Building("MagicHallow", "Magic Hallow", 150, 100, 30, 700, 3, config =>
            {
                config.IsProduction = true;
                config.XpValue = 100;
            });
            Tower = Building("Tower", "Tower", 120, 80, 25, 600, 2, config =>
            {
                // The static attack: it never turns (its skin has the one direction) and never moves.
                var arrow = Ranged("TowerArrow", 8, 12, 6, false);
                arrow.RotateTowardsTarget = false;
                config.AttackMethods = new List<AttackMethodConfig> { arrow };
                config.XpValue = 100;
            });
            var staticAttack = Behavior<StaticAttackTargetBehaviorConfig>("StaticAttack", true, AbilityGroupable.All);
            AddAbility(Tower.BuildingConfig, staticAttack, -1);
            AddBuildButton(MagicHallow, 4);
            AddBuildButton(Tower, 5);

            AddCorpseSpells();
            AddMage(move, attack, autoAttack, attackMove);
            AddPriestess(move, attack, autoAttack, attackMove, melee);
            AddRiders(move, attack, autoAttack, attackMove, melee);
            AddPhoenix(move, attack, autoAttack, attackMove, melee);

            // The Catapult: its boulders (range 2 to 8, 1.5 around the point) hit units or the ground its Shoot order
            // (slot 4) names.
            var boulder = Ranged("Boulder", 25, 35, 8, true);
            boulder.RangeMin = 2;
            boulder.Radius = 1.5f;
            boulder.Distribution = AttackDamageDistribution.Splash;
            boulder.AttackSpeed = 3;
            var shoot = Behavior<ShootBehaviorConfig>("Shoot", false, AbilityGroupable.Group).Set("_label", "Shoot").Set("_iconConfig", Icon("ShootIcon"));
            Catapult = Unit("Catapult", "Catapult", 180, 120, 30, 350, config =>
            {
                config.Upkeep = 3;
                config.XpValue = 100;
            }, boulder,
                new BehavioralConfig[] { move, attack, autoAttack, attackMove, shoot }, null);

            var produced = new List<(UnitProduct Unit, BuildingProduct At, int Slot)>
            {
                (Summoner, MagicHallow, 0), (Mage, MagicHallow, 1), (Priestess, MagicHallow, 2),
                (Veteran, Barracks, 1), (Captain, Barracks, 2), (Ranger, Barracks, 3), (Hippogriff, Barracks, 4),
                (Phoenix, Barracks, 5), (Catapult, Barracks, 6), (Gunship, Barracks, 7)
            };
            foreach (var (unit, at, slot) in produced)
            {
                AddAbility(at.BuildingConfig, SerializableAbility.Create<ProduceUnitAbility>(unit), slot);
                TechTree.Nodes.Add(Node(unit, at, DependencyTag.Soldier));
            }

            AddAbility(MagicHallow.BuildingConfig, SerializableAbility.Create<SetRallyPointAbility>(Icon("RallyIcon")), 8, DisplayGroup.Default, KeyCode.Y);
            TechTree.Nodes.Add(Node(MagicHallow, null, DependencyTag.Building));
            TechTree.Nodes.Add(Node(Tower, null, DependencyTag.Building, DependencyTag.DefensiveBuilding));

            // The AI builds a Hallow after its Barracks and trains the casters beside its soldiers.
            Agent.BuildingPreferences.Add(new BuildingPreference { Product = MagicHallow, Preference = 1, Priority = 3 });
            foreach (var caster in new[] { Summoner, Mage, Priestess })
            {
                Agent.UnitPreferences.Add(new UnitPreference { Product = caster, Preference = 1 });
            }

            foreach (var product in new[] { Mage, Priestess, Ranger, Hippogriff, Phoenix, Catapult })
            {
                MakePrefab(product);
            }

            MakePrefab(MagicHallow);
            MakePrefab(Tower);
        }

        /// <summary>
        /// The Cleric's corpse spells beside its Raise Dead: Corpse Explosion (slot 5) blasts a corpse, hurting all near it
        /// (its own side a third) and leaving them rotting; Drain Blood (6) and Blood to Mana (7) consume a corpse to heal
        /// it or refill its mana over a few seconds; Dark Ritual (8) takes the curses off an own or allied unit, or the
        /// blessings off an enemy, and gives the Cleric health and mana for each.
        /// </summary>
        private static void AddCorpseSpells()
        {
            var rot = SpellModifier("Rot", 5, Modifiers.ModifierEffect.Negative).Set("_healthPerSecond", -4f);
            var explosion = Spell<CorpseExplosionBehaviorConfig>("CorpseExplosion", "Corpse Explosion", 30, 8, 6f)
                .Set("_explosionLevels", new List<CorpseExplosionBehaviorAttributes>
                {
                    new CorpseExplosionBehaviorAttributes { Radius = 2.5f }.Set("Damage", 60).Set("ModifierConfig", rot)
                });
            explosion.TargetValidator = Targets(LoyalityAffect.All, true);
            explosion.Set("AoeIndicatorPrefab", AreaIndicator());

            var drain = Behavior<DrainBloodBehaviorConfig>("DrainBlood", false, AbilityGroupable.Group).Set("_label", "Drain Blood")
                .Set("_iconConfig", Icon("DrainBloodIcon")).Set("_range", 6f).Set("_manaCost", 20)
                .Set("_modifierConfig", SpellModifier("BloodDrained", 5, Modifiers.ModifierEffect.Positive).Set("_healthPerSecond", 10f))
                .Set("_corpseEffect", SpellEffect("CorpseDrained"));

            var bloodToMana = Behavior<BloodToManaBehaviorConfig>("BloodToMana", false, AbilityGroupable.Group).Set("_label", "Blood to Mana")
                .Set("_iconConfig", Icon("BloodToManaIcon")).Set("_range", 6f).Set("_castEffect", new EffectSetup { Config = SpellEffect("BloodDrawn") })
                .Set("_levels", new List<CastAbilityAttributes>
                {
                    new CastAbilityAttributes().Set("ModifierConfig", SpellModifier("BloodToMana", 3, Modifiers.ModifierEffect.Positive).Set("_energyPerSecond", 10f))
                });

            var ritual = Behavior<DarkRitualBehaviorConfig>("DarkRitual", false, AbilityGroupable.Group).Set("_label", "Dark Ritual")
                .Set("_iconConfig", Icon("DarkRitualIcon")).Set("_range", 5f).Set("_manaCost", 20).Set("_cooldown", 10)
                .Set("_hitPointsPerDispell", 40).Set("_energyPointsPerDispell", 30);

            AddAbility(Summoner.UnitConfig, explosion, 5);
            AddAbility(Summoner.UnitConfig, drain, 6);
            AddAbility(Summoner.UnitConfig, bloodToMana, 7);
            AddAbility(Summoner.UnitConfig, ritual, 8);
        }

        /// <summary>
        /// The Mage, 200 mana, casts at a point: Shockwave (slot 4) strikes the enemies in a band before it; Energy Orb (5)
        /// grows an orb while it channels mana (up to 4 times its damage) that bursts on all around; Void Lightning (6) strikes
        /// a random enemy near the point twice a second for 3 s; Ghost Storm (7) sends ghosts that way for 3 s, each bursting
        /// on the first enemy it meets. The channelled spells play its Cast clip, each loop a Perform; the area spells show
        /// their circle under the pointer while they are aimed.
        /// </summary>
        private static void AddMage(BehavioralConfig move, BehavioralConfig attack, BehavioralConfig autoAttack, BehavioralConfig attackMove)
        {
            var shockwave = Spell<ShockwaveBehaviorConfig>("Shockwave", "Shockwave", 40, 8, 3f).Set("_levels", Damage(30))
                .Set("Trigger", "ShockwaveTrigger").Set("IsMicroTrigger", true);
            shockwave.TargetValidator = Targets(LoyalityAffect.Enemies, true);

            var orb = Spell<EnergyOrbBehaviorConfig>("EnergyOrb", "Energy Orb", 10, 10, 6f).Set("Channeled", true).Set("Animation", "Cast")
                .Set("_energyOrbLevels", new List<EnergyOrbBehaviorAttributes> { new EnergyOrbBehaviorAttributes { Radius = 2.5f, Damage = 20 } });
            orb.Effect = new EffectSetup { Config = SpellEffect("EnergyOrb") };
            orb.Set("AoeIndicatorPrefab", AreaIndicator());

            var lightning = Spell<VoidLightingBehaviorConfig>("VoidLightning", "Void Lightning", 50, 12, 6f).Set("Radius", 3f)
                .Set("Channeled", true).Set("EndAfterTime", 3f).Set("Animation", "Cast").Set("_levels", Damage(15))
                .Set("Trigger", "VoidLightningTrigger").Set("IsMicroTrigger", true);
            lightning.TargetValidator = Targets(LoyalityAffect.Enemies, true);
            lightning.Set("AoeIndicatorPrefab", AreaIndicator());

            var ghost = ConfigUtil.Asset<PhysicsMissileConfig>("Ghost");
            ghost.RenderConfig = Rendered("Ghost").DefaultConfig;
            ghost.TargetValidator = Targets(LoyalityAffect.Enemies, true);
            var storm = Spell<GhostStormBehaviorConfig>("GhostStorm", "Ghost Storm", 60, 15, 6f).Set("Radius", 1f)
                .Set("Channeled", true).Set("EndAfterTime", 3f).Set("Animation", "Cast").Set("_levels", Damage(12))
                .Set("_missileConfig", ghost).Set("Trigger", "GhostStormTrigger").Set("IsMicroTrigger", true);
            storm.TargetValidator = Targets(LoyalityAffect.Enemies, true);

            Mage = Unit("Mage", "Mage", 160, 60, 25, 280, config =>
            {
                config.Upkeep = 2;
                config.XpValue = 100;
                config.Energy = new Energy(200, 200);
                config.RenderedCollectionConfig.DefaultConfig.AnimationCollection.AddAnimationSet("Default", ClipSet("Cast", UnitDirections, "Perform"));
            }, Ranged("MageBolt", 8, 12, 5, false), new BehavioralConfig[] { move, attack, autoAttack, attackMove, shockwave, orb, lightning, storm }, null);
        }

        /// <summary>
        /// The Priestess, 150 mana: Seduction (slot 4) wins an enemy unit over to her side (no hero, demon or unit of no
        /// race); Shadow Strike (5) takes her to a point out of the fog in a blink and strikes the enemies around it.
        /// </summary>
        private static void AddPriestess(BehavioralConfig move, BehavioralConfig attack, BehavioralConfig autoAttack, BehavioralConfig attackMove,
            AttackMethodConfig melee)
        {
            var seduction = Spell<SeductionAbility>("Seduction", "Seduction", 75, 30, 5f).Set("RequiresTarget", true)
                .Set("Trigger", "SeductionTrigger").Set("IsMicroTrigger", true);
            seduction.TargetValidator = Targets(LoyalityAffect.Enemies, false);

            var strike = Spell<ShadowStrikeBehaviorConfig>("ShadowStrike", "Shadow Strike", 40, 10, 8f).Set("Radius", 2f).Set("_levels", Damage(40))
                .Set("Trigger", "ShadowStrikeTrigger").Set("IsMicroTrigger", true);
            strike.TargetValidator = Targets(LoyalityAffect.Enemies, true);
            strike.Set("AoeIndicatorPrefab", AreaIndicator());

            Priestess = Unit("Priestess", "Priestess", 140, 40, 25, 260, config =>
            {
                config.Upkeep = 2;
                config.XpValue = 100;
                config.Energy = new Energy(150, 150);
            }, melee, new BehavioralConfig[] { move, attack, autoAttack, attackMove, seduction, strike }, null);
        }

        /// <summary>
        /// The Ranger, an archer, and the Hippogriff: its Mount (slot 4) walks it to the nearest own Ranger and takes him on
        /// its back (he leaves the map, his health joins its own, it shows its "Mounted" sprites and shoots instead of
        /// biting); its Dismount (slot 5) sets him down where it stands.
        /// </summary>
        private static void AddRiders(BehavioralConfig move, BehavioralConfig attack, BehavioralConfig autoAttack, BehavioralConfig attackMove,
            AttackMethodConfig melee)
        {
            Ranger = Unit("Ranger", "Ranger", 100, 30, 20, 300, config =>
            {
                config.Upkeep = 2;
                config.XpValue = 50;
            }, Ranged("Arrow", 6, 10, 6, false),
                new BehavioralConfig[] { move, attack, autoAttack, attackMove }, null);

            var mount = ConfigUtil.Asset<Abilities.Mount.MountAbility>("Mount").Set("_label", "Mount").Set("_iconConfig", Icon("MountIcon"))
                .Set("_abilityGroupable", AbilityGroupable.Group);
            var dismount = ConfigUtil.Asset<DismountAbility>("Dismount").Set("_label", "Dismount").Set("_iconConfig", Icon("DismountIcon"))
                .Set("_abilityGroupable", AbilityGroupable.Group);
            Hippogriff = Unit("Hippogriff", "Hippogriff", 150, 50, 25, 450, config =>
            {
                config.Upkeep = 3;
                config.XpValue = 100;
                config.Mount = true;
                config.AttackMethods.Add(Ranged("RiderArrow", 6, 10, 6, false));
                foreach (var direction in UnitDirections)
                {
                    config.RenderedCollectionConfig.DefaultConfig.AddSprite("Mounted", direction, "Idle", Blank.Sprite);
                }
            }, melee, new BehavioralConfig[] { move, attack, autoAttack, attackMove, mount, dismount }, null);
        }

        /// <summary>
        /// The Phoenix, a unit of three forms (Morphs), each with its skin (a RenderedDefinition of the form's name) and its
        /// attack: Flame (the first; a fire bolt) and Frost (a claw) change into each other by the form's button (slot 4 in
        /// Flame, 5 in Frost); below 100 HP it turns to Bio by itself (Entities.Units.Order.Phoenix), a form with no button.
        /// </summary>
        private static void AddPhoenix(BehavioralConfig move, BehavioralConfig attack, BehavioralConfig autoAttack, BehavioralConfig attackMove,
            AttackMethodConfig melee)
        {
            var toFrost = Transform("Frost");
            var toFlame = Transform("Flame");
            var toBio = Transform("Bio");
            var flameBolt = Ranged("FlameBolt", 10, 14, 5, false);
            var frostClaw = Melee("FrostClaw", 12, 16, 1.5f);
            Phoenix = Unit("Phoenix", "Phoenix", 220, 80, 30, 400, config =>
            {
                config.Upkeep = 3;
                config.XpValue = 120;
                config.AttackMethods.Add(frostClaw);
                config.AttackMethods.Add(melee);
                config.MorphForm = "Flame";
                config.Morphs = new List<Morph>
                {
                    new Morph { Form = "Flame", AttackMethods = { flameBolt }, Abilities = { toFrost } },
                    new Morph { Form = "Frost", AttackMethods = { frostClaw }, Abilities = { toFlame } },
                    new Morph { Form = "Bio", AttackMethods = { melee }, Abilities = { toFlame } }
                };
                var rendered = config.RenderedCollectionConfig;
                rendered.DefaultConfig = FormSkin("Flame");
                foreach (var form in new[] { "Flame", "Frost", "Bio" })
                {
                    rendered.Definitions.Add(new RenderedDefinition { Name = form, Config = form == "Flame" ? rendered.DefaultConfig : FormSkin(form) });
                }
            }, flameBolt, new BehavioralConfig[] { move, attack, autoAttack, attackMove, toFrost, toFlame }, null);
            // The buttons of the other forms start off; each form turns on its own (Morph.Abilities).
            Phoenix.UnitConfig.CommandedAbilities.Find(meta => meta.GetAbility() == toFlame).Disabled = true;
            AddAbility(Phoenix.UnitConfig, toBio, -1);
            Phoenix.UnitConfig.CommandedAbilities.Find(meta => meta.GetAbility() == toBio).Disabled = true;
        }

        private static TransformAbility Transform(string form)
        {
            var transform = Behavior<TransformAbility>(form + "Form", false, AbilityGroupable.Group).Set("_label", form + " Form")
                .Set("_iconConfig", Icon(form + "FormIcon"));
            transform.Form = form;
            return transform;
        }

        /// <summary>A form's skin: its idle sprite for every direction and its Transform clip (one frame of half a second).</summary>
        private static RenderedConfig FormSkin(string form)
        {
            var skin = ConfigUtil.Asset<RenderedConfig>("Phoenix" + form + "Skin");
            skin.AnimationCollection = ConfigUtil.Asset<AnimationCollection>("Phoenix" + form + "Animations");
            skin.AnimationCollection.AddAnimationSet("Default", ClipSet("Transform", UnitDirections));
            foreach (var direction in UnitDirections)
            {
                skin.AddSprite("Default", direction, "Idle", Blank.Sprite);
            }

            return skin;
        }

        /// <summary>A ranged attack on the ground layer, its missile a blank sprite; with ground, it may aim at a point.</summary>
        private static RangedMethodConfig Ranged(string name, int damageMin, int damageMax, float range, bool ground)
        {
            var missile = ConfigUtil.Asset<MissileConfig>(name + "Missile");
            missile.RenderConfig = Rendered(name + "Missile").DefaultConfig;
            missile.AudioConfig = Sounds();
            var method = ConfigUtil.Asset<RangedMethodConfig>(name);
            method.DamageMin = damageMin;
            method.DamageMax = damageMax;
            method.AttackType = AttackType.Piercing;
            method.AttackSpeed = 2;
            method.RangeMax = range;
            method.AttackOn = new List<Layer> { Layer.Ground };
            method.MissileConfig = missile;
            method.CanAttackPosition = ground;
            return method;
        }

        private static void AddBuildButton(BuildingProduct product, int position)
        {
            AddAbility(Worker.UnitConfig, Build(product), position, DisplayGroup.Build);
        }

        /// <summary>A spell cast from the command card (armed, then aimed with a click).</summary>
        private static T Spell<T>(string name, string label, int mana, int cooldown, float range) where T : CastAbility
        {
            return Behavior<T>(name, false, AbilityGroupable.Group).Set("_label", label).Set("_iconConfig", Icon(name + "Icon"))
                .Set("ManaCost", mana).Set("Cooldown", cooldown).Set("Range", range);
        }

        private static List<CastAbilityAttributes> Damage(int damage)
        {
            return new List<CastAbilityAttributes> { new CastAbilityAttributes().Set("Damage", damage) };
        }

        /// <summary>
        /// Whom a spell may target or hurt: units of every nature and layer, of the side named; with heroesAndBuildings
        /// also heroes and buildings (Entity.TypeMask or's the EntityType: 0 a unit, 1 a hero, 2 a building).
        /// </summary>
        private static TargetValidator Targets(LoyalityAffect loyalty, bool heroesAndBuildings)
        {
            return new TargetValidator
            {
                EntityTypeMaskIncl = heroesAndBuildings ? 3 : 0,
                NatureTypeMaskIncl = (1 << (int)UnitNatureType.Organic) | (1 << (int)UnitNatureType.Mechanical) | (1 << (int)UnitNatureType.Demon),
                LayerMaskIncl = (1 << (int)Layer.Ground) | (1 << (int)Layer.Water) | (1 << (int)Layer.Air),
                Loyalty = loyalty
            };
        }

        /// <summary>A spell's modifier for some seconds, which Dark Ritual can take off.</summary>
        private static Modifiers.UnitModifierConfig SpellModifier(string name, float seconds, Modifiers.ModifierEffect alignment)
        {
            var modifier = AuraModifier(name, 0).Set("AlignmentType", alignment).Set("Dispellable", true);
            modifier.Expiration = seconds;
            modifier.IconConfig = Icon(name + "Icon");
            return modifier;
        }

        /// <summary>The circle under the pointer while an area spell is aimed (the spell sizes it to its radius); one prefab.</summary>
        private static Services.AoeIndicator AreaIndicator()
        {
            if (_areaIndicator == null)
            {
                _areaIndicator = GameObject.CreatePrefab("AoeIndicator", prefab =>
                {
                    prefab.AddComponent<SpriteRenderer>().sprite = Blank.Sprite;
                    prefab.AddComponent<Services.AoeIndicator>().Set("_aoeTexture", new Texture2D(4, 4));
                }).GetComponent<Services.AoeIndicator>();
            }

            return _areaIndicator;
        }

        /// <summary>A spell's blank effect: its Effect clip plays once, then it goes back to the pool.</summary>
        private static SpriteEffectConfig SpellEffect(string name)
        {
            var effect = ConfigUtil.Asset<SpriteEffectConfig>(name);
            effect.RenderConfig = Rendered(name).DefaultConfig;
            effect.RenderConfig.AnimationCollection.AddAnimationSet("Default", ClipSet("Effect", new[] { Direction.DownRight }));
            effect.AutoReturn = true;
            return effect;
        }

        /// <summary>A blank clip of two frames of a quarter second for each direction given, with the triggers given on the second.</summary>
        private static AnimationSet ClipSet(string name, IEnumerable<Direction> directions, params string[] triggers)
        {
            var set = ConfigUtil.Asset<AnimationSet>(name + "Set");
            set.Name = name;
            foreach (var direction in directions)
            {
                var clip = ConfigUtil.Asset<Animations.AnimationClip>(name);
                clip.Direction = direction;
                clip.Group = name;
                clip.Frames = new List<Frame> { new Frame(Blank.Sprite, 0.25f), new Frame(Blank.Sprite, 0.25f) };
                foreach (var trigger in triggers)
                {
                    clip.Triggers.Add(new AnimationClipTrigger(clip, trigger, 1));
                }

                set.AddClip(direction, clip);
            }

            return set;
        }
    }
}

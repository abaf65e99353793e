/*
 * Defines a levelled cast spell as a Unity asset. Its serialized fields describe range, area,
 * mana, cooldown, channelling, effects, audio and triggers. SetupBehavior copies them onto the
 * ACastBehavior listed by GetBehaviorTypes under the asset's name. Per-level values live in
 * CastAbilityAttributes, whose Apply writes modifier, effector and damage onto the owner's first
 * behavior for the ability; these are fields SetupBehavior never touches. GetDescription joins the
 * base text with the current level's text. Subclasses change the behavior type or the level list
 * and extend SetupBehavior.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AI.Behaviors;
using AI.Behaviors.Spells;
using AI.Behaviors.Triggers;
using Configuration;
using Effects;
using Effectors;
using Services;
using UnityEngine;
using UnityEngine.Serialization;
using JetBrains.Annotations;
using Entities.Components.Attack;
using Entities.Components.Attack.Configs;
using Assemblies.Common.Enums;
using Entities.Components;
using Modifiers;
using Assemblies.Common;


namespace Abilities.Spells
{
    [CreateAssetMenu(menuName = "Ability/Cast")]
    public class CastAbility : LevelableBehaviorConfig
    {
        /// <summary>
        /// Entry 0 is level 1; GetDescription reads entry Level - 1 through GetLevels.
        /// </summary>
        [SerializeField]
        private List<CastAbilityAttributes> _levels;

        /// <summary>
        /// FormerlySerializedAs on this and the fields below lets assets saved under the old
        /// underscore names still load into them.
        /// </summary>
        [SerializeField, FormerlySerializedAs("_range")]
        protected float Range;

        [SerializeField]
        protected float Radius;

        [SerializeField]
        protected AoeIndicator AoeIndicatorPrefab;

        [SerializeField, FormerlySerializedAs("_manaCost")]
        protected int ManaCost;

        [SerializeField, FormerlySerializedAs("_cooldown")]
        protected int Cooldown = 0;

        [SerializeField, FormerlySerializedAs("_animation")]
        protected string Animation;

        [SerializeField]
        protected bool RequiresTarget;

        [SerializeField] protected bool Immediate;

        [SerializeField]
        public EffectSetup CastEffect;

        [SerializeField]
        public EffectSetup Effect;

        [SerializeField, HideInInspector]
        public TargetValidator TargetValidator;

        [SerializeField]
        protected bool Channeled = false;

        [SerializeField]
        protected bool RecastOnChannel = false;

        [SerializeField]
        protected bool ManaOnChannel = false;

        [SerializeField]
        protected bool EndWithEffector = false;

        [SerializeField]
        protected int EndOnRecast = 0;

        [SerializeField]
        protected float EndAfterTime = 0f;

        [SerializeField]
        protected AttackType AttackType = AttackType.Magic;

        /// <summary>
        /// Unity's Range attribute limits the Inspector value to 0..1; here it is only passed
        /// through to the behavior.
        /// </summary>
        [SerializeField, FormerlySerializedAs("RadiusCoefficient"), UnityEngine.Range(0, 1)]
        protected float RadiusDamageDegradation = 0.5f;

        [SerializeField]
        protected List<AudioClip> PerformAudioClips;

        [SerializeField]
        protected bool Interruptable;

        [SerializeField]
        protected bool TurnTowards = true;

        [SerializeField]
        protected bool IsMicroTrigger;

        [SerializeField]
        protected bool IsAutoTrigger;

        [SerializeField]
        protected string Trigger;

        [SerializeField]
        protected Vector2 PositionOffset = new Vector2(0, 0);

        /// <summary>
        /// An Immediate cast needs no target input; every other cast asks for one.
        /// </summary>
        public override bool RequiresInput
        {
            get { return !Immediate; }
        }

        /// <summary>
        /// Copies the configured fields onto the behavior. Each cast requires the behavior to
        /// derive from ACastBehavior, as GetBehaviorTypes guarantees here; a subclass returning a
        /// different type must keep that true or the cast throws InvalidCastException.
        /// </summary>
        protected override void SetupBehavior(ABehavior behavior)
        {
            ((ACastBehavior) behavior).Interruptable = Interruptable;
            ((ACastBehavior) behavior).ManaCost = ManaCost;
            ((ACastBehavior) behavior).Animation = Animation;
            ((ACastBehavior) behavior).Range = Range;
            ((ACastBehavior) behavior).CooldownTime = Cooldown;
            ((ACastBehavior) behavior).RequiresTarget = RequiresTarget;
            ((ACastBehavior) behavior).Immediate = Immediate;
            ((ACastBehavior) behavior).Radius = Radius;
            ((ACastBehavior) behavior).AoeIndicatorPrefab = AoeIndicatorPrefab;
            ((ACastBehavior) behavior).RadiusDamageDegradation = RadiusDamageDegradation;
            ((ACastBehavior) behavior).TargetValidator = TargetValidator;
            ((ACastBehavior) behavior).Channeled = Channeled;
            ((ACastBehavior) behavior).RecastOnChannel = RecastOnChannel;
            ((ACastBehavior) behavior).ManaOnChannel = ManaOnChannel;
            ((ACastBehavior) behavior).EndWithEffector = EndWithEffector;
            ((ACastBehavior) behavior).EndAfterTime = EndAfterTime;
            ((ACastBehavior) behavior).EndOnRecast = EndOnRecast;
            ((ACastBehavior) behavior).TurnTowards = TurnTowards;
            ((ACastBehavior) behavior).PositionOffset = PositionOffset;
            ((ACastBehavior) behavior).AttackType = AttackType;
            ((ACastBehavior) behavior).PerformAudioClips = PerformAudioClips;
            // Effect and CastEffect are only assigned when they carry a Config, so an empty
            // EffectSetup in the asset leaves the behavior's own value in place.
            if (Effect != null && Effect.Config != null)
            {
                ((ACastBehavior) behavior).EffectSetup = Effect;
            }
            if (CastEffect != null && CastEffect.Config != null)
            {
                ((ACastBehavior) behavior).CastEffectSetup = CastEffect;
            }
            // Trigger names a class in AI.Behaviors.Spells.Micro; for example, "Foo" resolves to
            // AI.Behaviors.Spells.Micro.Foo. Because no assembly name is given, Type.GetType
            // searches only the calling assembly and mscorlib.
            if (!string.IsNullOrEmpty(Trigger))
            {
                Type type = Type.GetType(string.Format("AI.Behaviors.Spells.Micro.{0}", Trigger));
                if (type != null)
                {
                    // The trigger class needs a constructor taking the commanded entity and the
                    // behavior. The as-cast gives null for a type that is not an ABehaviorTrigger.
                    // When both flags are set, one instance serves as both auto and micro trigger.
                    var trigger = Activator.CreateInstance(type, behavior.GetCommanded(), behavior) as ABehaviorTrigger;
                    if (IsAutoTrigger)
                    {
                        behavior.SetAutoTrigger(trigger);
                    }
                    if (IsMicroTrigger)
                    {
                        behavior.SetMicroTrigger(trigger);
                    }
                }
                else
                {
                    Debug.LogWarning(string.Format("Trying to attach microtrigger {0} but none was found", Trigger));
                }
            }
        }

        /// <summary>
        /// Keeps the ability hidden until CanUse allows it.
        /// </summary>
        public override bool CanShow(AbilityMeta meta)
        {
            return CanUse(meta);
        }

        public override List<ILevelableAttributes> GetLevels()
        {
            return _levels.Cast<ILevelableAttributes>().ToList();
        }

        /// <summary>
        /// Keyed by asset name, so each cast asset yields its own entry.
        /// </summary>
        public override Dictionary<string, Type> GetBehaviorTypes()
        {
            var result = new Dictionary<string, Type>();
            result.Add(name, typeof(ACastBehavior));
            return result;
        }

        /// <summary>
        /// Example: base text "Fireball" at level 2 with level text "Deals 40 damage" gives
        /// "Fireball\nDeals 40 damage". Empty base text returns the level text alone. At level 0,
        /// or past the list's end, ElementAtOrDefault gives null and the base text stands alone.
        /// </summary>
        public override string GetDescription(AbilityMeta meta)
        {
            string description = base.GetDescription(meta);
            ILevelableAttributes attributes = GetLevels().ElementAtOrDefault(meta.Level - 1);
            if (attributes == null)
            {
                return description;
            }

            string attributesDescription = attributes.GetDescription();

            description = string.IsNullOrEmpty(description) ? attributesDescription : description + "\n" + attributesDescription;

            return description;
        }

        public void SetPerformAudioClips(List<AudioClip> spellPerformAudioClips)
        {
            PerformAudioClips = spellPerformAudioClips;
        }
    }

    [System.Serializable]
    public class CastAbilityAttributes : ILevelableAttributes
    {
        [SerializeField, UsedImplicitly]
        protected ModifierConfig ModifierConfig;

        [SerializeField, UsedImplicitly]
        protected EffectorConfig EffectorConfig;

        [SerializeField, UsedImplicitly]
        protected int Damage;

        /// <summary>
        /// Writes onto the first behavior the ability built for the owner; each call overwrites the
        /// previous level's values rather than adding to them.
        /// </summary>
        public virtual void Apply(AbilityMeta meta)
        {
            LevelableBehaviorConfig ability = (LevelableBehaviorConfig) meta.GetAbility();
            ABehavior behavior = ability.GetBehaviors(meta.Owner).First();
            ((ACastBehavior)behavior).ModifierConfig = this.ModifierConfig;
            ((ACastBehavior)behavior).EffectorConfig = this.EffectorConfig;
            ((ACastBehavior)behavior).Damage = this.Damage;
        }

        /// <summary>
        /// Damage text comes first: Damage 30 with modifier text "Slows" gives "Deals 30
        /// damage\nSlows". With Damage 0 only the modifier text remains, and with neither the
        /// result is empty.
        /// </summary>
        public virtual string GetDescription()
        {
            string description = string.Empty;
            if (ModifierConfig != null)
            {
                description += ModifierConfig.GetDescription();
            }
            if (Damage > 0)
            {
                description = string.IsNullOrEmpty(description) ? string.Format("Deals {0} damage", Damage) : string.Format("Deals {0} damage\n{1}", Damage, description); 
            }
            return description;
        }
    }
}

/*
 * Scriptable ability configs that drive an entity's AI behaviors. Each config names behavior types
 * by key, finds the matching ABehavior instances on the owner's Commanded component, and turns
 * ability calls such as auto-cast, cooldown, cursor and activation into calls on those behaviors.
 * Activation and performing walk the behaviors from highest to lowest Priority and stop at the
 * first one that validates. A validated behavior is wrapped in a BehaviorTask and queued on
 * SelectionTaskQueue.Default. LabeledBehaviorConfig adds the serialized label, description and
 * icon, BehaviorGroupConfig merges several configs into one ability and creates their behaviors
 * when attached, and DefaultBehaviorGroupConfig works on whatever behaviors the Commanded lists as
 * its defaults.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AI.Commands;
using AI.Control;
using AI.Move;
using Assemblies.Common.Enums;
using Configuration;
using Control;
using Entities;
using Entities.Components;
using Entities.Components.Control;
using UnityEngine;
using UnityEngine.Serialization;

namespace AI.Behaviors.Configs {
    /// <summary>
    /// Subclasses supply the behavior types through GetBehaviorTypes and a SetupBehavior hook that
    /// CreateBehavior runs on every new instance.
    /// </summary>
    public abstract class BehaviorConfig : BehavioralConfig {
        protected abstract void SetupBehavior(ABehavior behavior);
        protected BehaviorConfig() { }

        /// <summary>
        /// Hook run on every bag built by GetParameterBag, after the behavior has filled it; the
        /// bag it receives can be null, which the positional Perform checks for.
        /// </summary>
        protected virtual void PopulateParameterBag(ParameterBag parameterBag) { }

        /// <summary>
        /// Auto-cast is switched on or off for every matching behavior on the owner, not just the
        /// highest-priority one.
        /// </summary>
        public override void EnableAutoCast(Abilities.AbilityMeta meta) {
            foreach (ABehavior behavior in GetBehaviors(meta.Owner)) {
                behavior.SetAutoTrigger(true);
            }
        }
        public override void DisableAutoCast(Abilities.AbilityMeta meta) {
            foreach (ABehavior behavior in GetBehaviors(meta.Owner)) {
                behavior.SetAutoTrigger(false);
            }
        }
        /// <summary>
        /// True if any matching behavior supports auto-trigger; the next line checks whether any
        /// has it enabled; both are false when the owner has no matching behaviors.
        /// </summary>
        public override bool HasAutoCast(Abilities.AbilityMeta meta) { return GetBehaviors(meta.Owner).Any(behavior => behavior.HasAutoTrigger()); }
        public override bool IsAutoCastEnabled(Abilities.AbilityMeta meta) { return GetBehaviors(meta.Owner).Any(behavior => behavior.HasAutoTriggerEnabled()); }

        /// <summary>
        /// The type needs a public constructor taking a single Commanded, because Activator passes
        /// exactly that argument.
        /// </summary>
        protected override ABehavior CreateBehavior(Type type, Commanded commanded) {
            ABehavior behavior = Activator.CreateInstance(type, new object[]{ commanded }) as ABehavior;
            SetupBehavior(behavior);
            return behavior;
        }

        /// <summary>
        /// Types are added only once even when several configs fill the same data, but behaviors
        /// are appended without a duplicate check. The list is sorted ascending by Priority and
        /// then reversed, so it ends highest first: priorities 5, 20, 10 sort to 5, 10, 20 and
        /// reverse to 20, 10, 5, the order UpdateCursor walks.
        /// </summary>
        public override void CollectData(Abilities.AbilityMeta meta, Abilities.AbilityGroupData data) {
            foreach (KeyValuePair<string, Type> behaviorType in GetBehaviorTypes()) {
                if (!data.BehaviorTypes.Contains(behaviorType.Value)) { data.BehaviorTypes.Add(behaviorType.Value); }
            }
            foreach (ABehavior behavior in GetBehaviors(meta.Owner)) {
                data.Behaviors.Add(behavior);
            }
            data.Behaviors.Sort((behavior, aBehavior) => behavior.Priority.CompareTo(aBehavior.Priority));
            data.Behaviors.Reverse();
        }

        /// <summary>
        /// Looks up the owner's Commanded behaviors by the keys of GetBehaviorTypes and orders them
        /// highest Priority first; the ordering runs each time the result is enumerated.
        /// </summary>
        public virtual IEnumerable<ABehavior> GetBehaviors(AbilityCollector owner)
        {
            return owner.GetComponent<Commanded>().GetBehaviors(GetBehaviorTypes().Keys.ToList()).OrderByDescending(behavior => behavior.Priority);
        }

        /// <summary>
        /// Null entries are skipped; true as soon as one behavior has its requisites.
        /// </summary>
        public override bool HasRequisites(Abilities.AbilityMeta meta)
        {
            return GetBehaviors(meta.Owner).Any(behavior => behavior != null && behavior.HasRequisites());
        }

        /// <summary>
        /// Unlike the Any checks around it, this needs every behavior to have a cooldown, and All
        /// returns true when there are no matching behaviors.
        /// </summary>
        public bool HasCooldown(Abilities.AbilityMeta meta) {
            return GetBehaviors(meta.Owner).All(behavior => behavior != null && behavior.HasCooldown());
        }

        public override bool IsCooledDown(Abilities.AbilityMeta meta) {
            return GetBehaviors(meta.Owner).Any(behavior => behavior != null && behavior.IsCooledDown());
        }

        /// <summary>
        /// Reads the cooldown of the highest-priority behavior only; First throws
        /// InvalidOperationException when the owner has no matching behavior, and
        /// SetCooldownPercentage below does the same.
        /// </summary>
        public override float GetCooldownPercentage(Abilities.AbilityMeta meta) {
            return GetBehaviors(meta.Owner).First().GetCooldownPercentage();
        }

        public override void SetCooldownPercentage(Abilities.AbilityMeta meta, float percentage) {
            GetBehaviors(meta.Owner).First().SetCooldownPercentage(percentage);
        }

        /// <summary>
        /// Stops at the first behavior whose UpdateCursor returns true, so a lower-priority
        /// behavior sets the cursor only when every higher one has declined.
        /// </summary>
        public override void UpdateCursor(Abilities.AbilityMeta meta, Abilities.AbilityGroupData data, CursorControl cursorControl, Vector2 position,
            RaycastHit2D[] hits, int hitCount) {
            foreach (ABehavior behavior in data.Behaviors) {
                ParameterBag parameterBag = GetParameterBag(behavior, position, hits, hitCount);
                if (!behavior.UpdateCursor(cursorControl, parameterBag)) { continue; }
                return;
            }
        }

        /// <summary>
        /// Only the first behavior, by priority, whose ValidateAction accepts the bag shows its
        /// visual response.
        /// </summary>
        public override void VisualResponse(AbilityCollector owner, ParameterBag bag) {
            foreach (ABehavior behavior in GetBehaviors(owner)) {
                if (!behavior.ValidateAction(bag)) { continue; }
                behavior.VisualResponse(bag);
                break;
            }
        }

        /// <summary>
        /// Configs that require input only run the validation pass here; the rest perform straight
        /// away without a position or hits.
        /// </summary>
        public override AbilityValidation Activate(Abilities.AbilityMeta meta) { return RequiresInput ? ValidateActivation(meta) : Perform(meta); }
        /// <summary>
        /// Each behavior validates a bag built from a zero position and no hits. The latest Error
        /// and Break overwrite the running result, which is returned as soon as it converts to
        /// true; otherwise the last behavior's result is returned, or the initial one holding only
        /// owner, ability and perform mode when there are no behaviors.
        /// </summary>
        protected AbilityValidation ValidateActivation(Abilities.AbilityMeta meta) {
            AbilityValidation lastValidation = new AbilityValidation{Owner = meta.Owner, Ability = this, Perform = AbilityPerform};
            foreach (ABehavior behavior in GetBehaviors(meta.Owner)) {
                BehaviorValidation validation = behavior.ValidateActivation(GetParameterBag(behavior, Vector2.zero, new RaycastHit2D[0], 0));
                lastValidation.Error = validation.Error;
                lastValidation.Break = validation.ShouldBreak;
                if(lastValidation)
                    return lastValidation;
            }
            return lastValidation;
        }

        /// <summary>
        /// Same walk as the positional overload but with a zero position and no hits, stopping on
        /// the bool conversion of the result rather than on Error.None or Break.
        /// </summary>
        public override AbilityValidation Perform(Abilities.AbilityMeta meta) {
            AbilityValidation lastValidation = new AbilityValidation();
            foreach (ABehavior behavior in GetBehaviors(meta.Owner)) {
                lastValidation = Process(meta.Owner, behavior, GetParameterBag(behavior, Vector2.zero, new RaycastHit2D[0], 0));
                if (lastValidation)
                    return lastValidation;
            }
            return lastValidation;
        }

        public override AbilityValidation Perform(Abilities.AbilityMeta meta, Vector2 position, RaycastHit2D[] hits, int hitCount) {
            AbilityValidation lastValidation = new AbilityValidation();
            foreach (ABehavior behavior in GetBehaviors(meta.Owner)) {
                ParameterBag parameterBag = GetParameterBag(behavior, position, hits, hitCount);
                // Force is set whenever meta.Position is not -1.
                if (parameterBag != null)
                    parameterBag.Force = meta.Position != -1;
                lastValidation = Process(meta.Owner, behavior, parameterBag);
                // Stops at the first behavior that succeeds or whose validation asks to break;
                // otherwise falls through to the next lower-priority behavior and finally returns
                // the last result.
                if (lastValidation.Error == Error.None || lastValidation.Break)
                    return lastValidation;
            }
            return lastValidation;
        }

        /// <summary>
        /// Builds the ability-level result from the behavior's validation, carrying the behavior's
        /// Perform mode and the bag; a task is created only when that result converts to true.
        /// </summary>
        private AbilityValidation Process(AbilityCollector owner, ABehavior behavior, ParameterBag bag)
        {
            BehaviorValidation validation = behavior.ValidateAction(bag);
            AbilityValidation abilityValidation = new AbilityValidation {
                Error = validation.Error,
                Break = validation.ShouldBreak,
                Ability = this,
                Perform = behavior.Perform,
                Owner = owner,
                Bag = bag
            };
            if (!abilityValidation) return abilityValidation;
            CreateTask(behavior, bag);
            return abilityValidation;
        }

        /// <summary>
        /// The behavior builds the bag from the cursor data, then this config's
        /// PopulateParameterBag hook adds its own values to the same object.
        /// </summary>
        private ParameterBag GetParameterBag(ABehavior behavior, Vector2 position, RaycastHit2D[] hits, int hitCount)
        {
            ParameterBag parameterBag = behavior.GetParameterBag(position, hits, hitCount);
            PopulateParameterBag(parameterBag);
            return parameterBag;
        }

        /// <summary>
        /// The task goes to the default selection queue for the behavior's Commanded; the third
        /// argument is false while Left Shift is held, and Fluent comes from the config.
        /// </summary>
        protected virtual void CreateTask(ABehavior behavior, ParameterBag bag)
        {
            var task = new Abilities.Response.BehaviorTask(behavior, bag);

            SelectionTaskQueue.Default.Add(task, behavior.GetCommanded(), !Input.GetKey(KeyCode.LeftShift), Fluent);
        }
    }

    /// <summary>
    /// FormerlySerializedAs lets assets saved under the old public field names load into these
    /// private fields.
    /// </summary>
    public abstract class LabeledBehaviorConfig : BehaviorConfig
    {

        [Header("UI")]
        [SerializeField] [FormerlySerializedAs("IconConfig")] private IconConfig _iconConfig;
        [SerializeField] [FormerlySerializedAs("Label")] private string _label;
        [TextArea] [SerializeField] [FormerlySerializedAs("Description")] private string _description;

        protected LabeledBehaviorConfig() { }
        
        /// <summary>
        /// The label is formatted with the shortcut, then levelable abilities on heroic owners get
        /// the level appended, so a level 3 ability gains the suffix (Level 3).
        /// </summary>
        public override string GetLabel(Abilities.AbilityMeta meta) {
            string label = Abilities.AbilityMeta.FormatLabel(_label, meta.Shortcut);
            if (meta.GetAbility() is Abilities.ILevelableAbility && meta.Owner.GetComponent<Heroic>() != null) label += string.Format(" (Level {0})", meta.Level);
            return label;
        }
        
        public override string GetDescription(Abilities.AbilityMeta meta)
        {
            return Abilities.AbilityMeta.FormatDescription(_description);
        }

        /// <summary>
        /// Race falls back to Race.Order when the meta, owner or entity is missing; without an icon
        /// config the icon is null.
        /// </summary>
        public override Icon GetSprite(Abilities.AbilityMeta meta)
        {
            Race unitRace = Race.Order;
            if (meta != null && meta.Owner != null && meta.Owner.GetEntity() != null)            
                unitRace = meta.Owner.GetEntity().Race;
            return _iconConfig != null ? _iconConfig.GetIcon(unitRace) : null;
        }
    }

    /// <summary>
    /// Combines several configs into one ability; its type dictionary is the union of theirs, and
    /// their behaviors are created on attach.
    /// </summary>
    [CreateAssetMenu(menuName = "Behaviors/Group")]
    public class BehaviorGroupConfig : LabeledBehaviorConfig {
        public List<BehaviorConfig> Behaviors;

        public BehaviorGroupConfig() { }

        /// <summary>
        /// Dictionary.Add throws ArgumentException if two child configs use the same key, so keys
        /// must be unique across the group.
        /// </summary>
        public override Dictionary<string, Type> GetBehaviorTypes() {
            Dictionary<string, Type> types = new Dictionary<string, Type>();
            foreach (BehaviorConfig behaviorConfig in Behaviors) {
                foreach (KeyValuePair<string, Type> behaviorType in behaviorConfig.GetBehaviorTypes()) {
                    types.Add(behaviorType.Key, behaviorType.Value);
                }
            }
            return types;
        }

        public override void OnAttached(AbilityCollector owner, Abilities.AbilityMeta meta) {
            CreateBehaviors(owner.GetComponent<Commanded>());
        }

        /// <summary>
        /// A key the Commanded already has, from any source, is not created again; each new
        /// behavior is named after its key and registered with the owning child config's Default
        /// flag.
        /// </summary>
        public override void CreateBehaviors(Commanded commanded) {
            foreach (BehaviorConfig behaviorConfig in Behaviors) {
                foreach (KeyValuePair<string, Type> behaviorType in behaviorConfig.GetBehaviorTypes()) {
                    if (commanded.HasBehavior(behaviorType.Key)) continue;
                    ABehavior behavior = CreateBehavior(behaviorType.Value, commanded);
                    behavior.Name = behaviorType.Key;
                    commanded.AddBehavior(behavior, behaviorConfig.Default);
                }
            }
        }

        protected override void SetupBehavior(ABehavior behavior) {
        }
    }
    
    /// <summary>
    /// Acts on the Commanded's default behaviors instead of a fixed type list; it has no types,
    /// label, description or icon and creates nothing on attach.
    /// </summary>
    public class DefaultBehaviorGroupConfig : BehaviorConfig
    {
        public DefaultBehaviorGroupConfig() { }

        protected override void SetupBehavior(ABehavior behavior)
        {}

        /// <summary>
        /// Not reordered by priority, unlike the base GetBehaviors, so activation and Perform use
        /// the order GetDefaultBehaviors returns.
        /// </summary>
        public override IEnumerable<ABehavior> GetBehaviors(AbilityCollector owner)
        {
            Commanded commanded = owner.GetComponent<Commanded>();
            List<string> defaultBehaviorKeys = commanded.GetDefaultBehaviors();
            return commanded.GetBehaviors(defaultBehaviorKeys);
        }

        /// <summary>
        /// Empty, so CollectData adds no types for this config.
        /// </summary>
        public override Dictionary<string, Type> GetBehaviorTypes() {
            return new Dictionary<string, Type>();
        }
        public override void OnAttached(AbilityCollector owner, Abilities.AbilityMeta meta) {}

        public override string GetLabel(Abilities.AbilityMeta meta)
        {
            return string.Empty;
        }

        public override string GetDescription(Abilities.AbilityMeta meta)
        {
            return string.Empty;
        }

        public override Icon GetSprite(Abilities.AbilityMeta meta)
        {
            return null;
        }
    }
}

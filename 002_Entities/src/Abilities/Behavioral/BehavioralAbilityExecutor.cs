/*
 * Runs abilities whose work is done by AI behaviors on the owner's Commanded component. Each
 * subclass supplies a map from behavior name to behavior type. Attaching the ability creates any
 * missing behaviors under those names, and later queries and actions fetch them by name, highest
 * Priority first. Activation, performing, cursor updates and visual feedback walk that list and
 * stop at the first behavior that accepts its parameters, and a successful perform becomes a
 * BehaviorTask added to SelectionTaskQueue. Virtual hooks let subclasses tune new behaviors, add
 * values to each ParameterBag, mark behaviors as default, and change how tasks and behavior lists
 * are obtained.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AI;
using AI.Behaviors;
using Control;
using Entities.Components;
using Entities.Components.Control;
using UnityEngine;

namespace Abilities.Behavioral
{
    public abstract class BehavioralAbilityExecutor : SerializedAbilityExecutor
    {
        /// <summary>
        /// The key is the behavior's name on Commanded and the value is its type; GetBehaviors
        /// looks behaviors up by key, while CreateBehaviors and CollectData use the types.
        /// </summary>
        protected abstract Dictionary<string, Type> GetBehaviorTypes();

        protected BehavioralAbilityExecutor()
        {
        }

        /// <summary>
        /// Fixed at Single and copied into the result of ValidateActivation.
        /// </summary>
        protected AbilityPerform AbilityPerform
        {
            get { return AbilityPerform.Single; }
        }

        public override bool CanShow(AbilityMeta meta, SerializableAbility serializedAbility)
        {
            return true;
        }

        public override bool CanUse(AbilityMeta meta, SerializableAbility serializedAbility)
        {
            // An inactive meta, with level 0 or below or marked Disabled, can still be shown but
            // cannot be used.
            return meta.Active;
        }

        /// <summary>
        /// Can be called once per owner on shared data. Each type is added only once, while
        /// behaviors from every owner accumulate, and after each call the whole list is re-sorted
        /// with the highest Priority first.
        /// </summary>
        public override void CollectData(AbilityMeta meta, AbilityGroupData data, SerializableAbility serializedAbility)
        {
            foreach (var pair in GetBehaviorTypes())
            {
                if (data.BehaviorTypes.Contains(pair.Value)) continue;
                data.BehaviorTypes.Add(pair.Value);
            }

            foreach (var behavior in GetBehaviors(meta.Owner))
            {
                data.Behaviors.Add(behavior);
            }

            // Sorting ascending and then reversing gives descending Priority; equal priorities
            // have no guaranteed order, because List.Sort is unstable.
            data.Behaviors.Sort((behavior, aBehavior) => behavior.Priority.CompareTo(aBehavior.Priority));
            data.Behaviors.Reverse();
        }

        public override void OnAttached(AbilityCollector owner, AbilityMeta meta, SerializableAbility serializedAbility)
        {
            CreateBehaviors(owner.GetComponent<Commanded>());
        }

        public override void OnDetached(AbilityCollector owner, AbilityMeta meta, SerializableAbility serializedAbility)
        {
        }

        public override int GetWeight(AbilityMeta meta, SerializableAbility serializedAbilityExecutor)
        {
            // The weight is the owner's task weight, whatever the ability.
            return meta.Owner.GetComponent<Commanded>().GetTaskWeight();
        }

        public override bool HasRequisites(AbilityMeta meta, SerializableAbility serializedAbility)
        {
            // One behavior with requisites is enough.
            return GetBehaviors(meta.Owner).Any(behavior => behavior != null && behavior.HasRequisites());
        }

        public bool HasCooldown(AbilityMeta meta, SerializableAbility serializedAbility)
        {
            // All returns true for an empty sequence, so an owner with none of these behaviors
            // counts as having a cooldown.
            return GetBehaviors(meta.Owner).All(behavior => behavior != null && behavior.HasCooldown());
        }

        public override bool IsCooledDown(AbilityMeta meta, SerializableAbility serializedAbility)
        {
            // Counts as cooled down as soon as any one behavior is.
            return GetBehaviors(meta.Owner).Any(behavior => behavior != null && behavior.IsCooledDown());
        }

        public override float GetCooldownPercentage(AbilityMeta meta, SerializableAbility serializedAbility)
        {
            // Reads only the highest-priority behavior; First throws when the owner has none.
            return GetBehaviors(meta.Owner).First().GetCooldownPercentage();
        }

        public override void SetCooldownPercentage(AbilityMeta meta, float percentage, SerializableAbility serializableAbility)
        {
            GetBehaviors(meta.Owner).First().SetCooldownPercentage(percentage);
        }

        public override void UpdateCursor(AbilityMeta meta, AbilityGroupData data, CursorControl cursorControl, Vector2 position, RaycastHit2D[] hits, int hitCount, SerializableAbility serializedAbility)
        {
            // Walks the merged list built by CollectData rather than one owner's behaviors; the
            // first behavior that handles the cursor ends the loop.
            foreach (var behavior in data.Behaviors)
            {
                var parameterBag = GetParameterBag(behavior, position, hits, hitCount, serializedAbility);
                if (!behavior.UpdateCursor(cursorControl, parameterBag))
                    continue;

                break;
            }
        }

        public override void VisualResponse(AbilityCollector owner, ParameterBag bag, SerializableAbility serializedAbility)
        {
            // Only the first behavior whose ValidateAction accepts the bag gives feedback.
            foreach (var behavior in GetBehaviors(owner))
            {
                if (!behavior.ValidateAction(bag))
                    continue;

                behavior.VisualResponse(bag);
                break;
            }
        }

        public override AbilityValidation Activate(AbilityMeta meta, SerializableAbility serializedAbility)
        {
            // Abilities that need input are only validated now and are performed later with a
            // position; the rest are performed at once.
            return serializedAbility.RequiresInput ? ValidateActivation(meta, serializedAbility) : Perform(meta, serializedAbility);
        }

        private AbilityValidation ValidateActivation(AbilityMeta meta, SerializableAbility serializedAbility)
        {
            var res = new AbilityValidation
            {
                Owner = meta.Owner,
                Ability = serializedAbility,
                Perform = AbilityPerform
            };

            foreach (var behavior in GetBehaviors(meta.Owner))
            {
                // Validated with no position and no hits. Each behavior overwrites Error and
                // Break, so when every behavior fails, the lowest-priority behavior's error is
                // reported.
                var validation = behavior.ValidateActivation(GetParameterBag(behavior, Vector2.zero, new RaycastHit2D[0], 0, serializedAbility));

                res.Error = validation.Error;
                res.Break = validation.ShouldBreak;

                if (res)
                    break;
            }

            return res;
        }

        public override AbilityValidation Perform(AbilityMeta meta, SerializableAbility serializedAbility)
        {
            // Returned unchanged when the owner has no behaviors.
            var validation = new AbilityValidation();
            foreach (var behavior in GetBehaviors(meta.Owner))
            {
                // Immediate form, with a zero position and no hits; the first behavior that
                // validates queues its task and ends the loop.
                validation = Process(meta.Owner, behavior, GetParameterBag(behavior, Vector2.zero, new RaycastHit2D[0], 0, serializedAbility), serializedAbility);


                if (validation)
                    break;
            }

            return validation;
        }

        public override AbilityValidation Perform(AbilityMeta meta, Vector2 position, RaycastHit2D[] hits, int hitCount, SerializableAbility serializedAbility)
        {
            var validation = new AbilityValidation();
            foreach (var behavior in GetBehaviors(meta.Owner))
            {
                var parameterBag = GetParameterBag(behavior, position, hits, hitCount, serializedAbility);
                if (parameterBag != null)
                    parameterBag.Force = meta.Position != -1;
                validation = Process(meta.Owner, behavior, parameterBag, serializedAbility);

                if (validation)
                    break;
            }

            return validation;
        }

        private AbilityValidation Process(AbilityCollector owner, ABehavior behavior, ParameterBag bag, SerializableAbility serializedAbility)
        {
            // The result carries the behavior's own Perform value and the bag, and a task is
            // queued only when validation passes.
            var validation = behavior.ValidateAction(bag);
            var errorValidation = new AbilityValidation
            {
                Error = validation.Error,
                Break = validation.ShouldBreak,
                Ability = serializedAbility,
                Perform = behavior.Perform,
                Owner = owner,
                Bag = bag
            };

            if (!errorValidation)
                return errorValidation;

            CreateTask(owner, behavior, bag);

            return errorValidation;
        }

        public void EnableAutoCast(AbilityMeta meta, SerializableAbility serializedAbility)
        {
            // Auto-cast is switched for every behavior of this ability on the owner, not just the
            // first.
            foreach (var behavior in GetBehaviors(meta.Owner))
            {
                behavior.SetAutoTrigger(true);
            }
        }

        public void DisableAutoCast(AbilityMeta meta, SerializableAbility serializedAbility)
        {
            foreach (var behavior in GetBehaviors(meta.Owner))
            {
                behavior.SetAutoTrigger(false);
            }
        }

        public bool HasAutoCast(AbilityMeta meta, SerializableAbility serializedAbility)
        {
            return GetBehaviors(meta.Owner).Any(behavior => behavior.HasAutoTrigger());
        }

        public bool IsAutoCastEnabled(AbilityMeta meta, SerializableAbility serializedAbility)
        {
            return GetBehaviors(meta.Owner).Any(behavior => behavior.HasAutoTriggerEnabled());
        }

        /// <summary>
        /// Hook run on each new behavior before it is named and added to Commanded.
        /// </summary>
        protected virtual void SetupBehavior(ABehavior behavior)
        {
        }

        /// <summary>
        /// Passed to Commanded.AddBehavior for each behavior this executor creates.
        /// </summary>
        protected virtual bool IsDefault()
        {
            return false;
        }

        /// <summary>
        /// Hook for adding ability-specific values to every bag, including the bags used for
        /// validation, cursor updates and performing.
        /// </summary>
        protected virtual void PopulateParameterBag(ParameterBag parameterBag, SerializableAbility serializedAbility)
        {
        }

        private ParameterBag GetParameterBag(ABehavior behavior, Vector2 position, RaycastHit2D[] hits, int hitCount, SerializableAbility serializedAbility)
        {
            var bag = behavior.GetParameterBag(position, hits, hitCount);
            PopulateParameterBag(bag, serializedAbility);
            return bag;
        }

        protected virtual void CreateTask(AbilityCollector owner, ABehavior behavior, ParameterBag bag)
        {
            // The task goes to the behavior's own Commanded; the third argument is true unless
            // Left Shift is held when the task is created.
            SelectionTaskQueue.Default.Add(new Response.BehaviorTask(behavior, bag), behavior.GetCommanded(), !Input.GetKey(KeyCode.LeftShift), false);
        }

        protected virtual IEnumerable<ABehavior> GetBehaviors(AbilityCollector owner)
        {
            // Looks behaviors up by the map's names and orders them by descending Priority.
            return owner.GetComponent<Commanded>().GetBehaviors(GetBehaviorTypes().Keys.ToList()).OrderByDescending(behavior => behavior.Priority);
        }

        protected ABehavior CreateBehavior(Type type, Commanded commanded)
        {
            // The type needs a constructor that takes a Commanded; a type that is not an ABehavior
            // yields null.
            var instance = Activator.CreateInstance(type, commanded) as ABehavior;
            SetupBehavior(instance);
            return instance;
        }

        public virtual void CreateBehaviors(Commanded commanded)
        {
            foreach (var pair in GetBehaviorTypes())
            {
                // Types already on the Commanded are skipped, so attaching again, or two abilities
                // sharing a type, creates no duplicate.
                if (commanded.HasBehavior(pair.Value)) continue;

                var behavior = CreateBehavior(pair.Value, commanded);
                behavior.Name = pair.Key;
                commanded.AddBehavior(behavior, IsDefault());
            }
        }

    }
}

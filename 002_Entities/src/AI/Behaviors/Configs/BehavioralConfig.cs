/*
 * Sets up, as a ScriptableObject asset, an ability that drives AI behaviors: its serialized fields
 * hold category, default flag, voice response, grouping and perform mode, and the read-only
 * properties expose them. Subclasses say which behavior types they need through GetBehaviorTypes,
 * and when the ability is attached to an owner, CreateBehaviors builds one instance of each type
 * missing on the owner's Commanded component. Behaviors are added as defaults when the _default
 * flag is set. Most of the ability interface is left abstract, and the optional callbacks do
 * nothing unless overridden.
 */
using System.Collections.Generic;
using AI.Control;
using Configuration;
using Entities;
using Entities.Components;
using Entities.Components.Control;
using UnityEngine;
using AbilityGroupable = Abilities.AbilityGroupable;
using AbilityMeta = Abilities.AbilityMeta;
using AbilityPerform = Abilities.AbilityPerform;
using VoiceResponse = Abilities.VoiceResponse;
using System;
using UnityEngine.Serialization;

namespace AI.Behaviors.Configs
{
    public abstract class BehavioralConfig : ScriptableObject, Abilities.IAutoCastAbility
    {
        /// <summary>
        /// FormerlySerializedAs lets assets saved under the public field names still load into
        /// these private fields.
        /// </summary>
        [SerializeField] [FormerlySerializedAs("Category")]
        private Abilities.Category _category;

        [SerializeField] [FormerlySerializedAs("Default")]
        private bool _default;

        /// <summary>
        /// Starts as true for new assets.
        /// </summary>
        [SerializeField] [FormerlySerializedAs("ActionSetup")]
        private bool _actionSetup = true;

        /// <summary>
        /// Starts as Attack for new assets.
        /// </summary>
        [SerializeField] [FormerlySerializedAs("VoiceResponse")]
        private VoiceResponse _voiceResponse = VoiceResponse.Attack;

        [SerializeField] [FormerlySerializedAs("AbilityGroupable")]private AbilityGroupable _abilityGroupable;
        [SerializeField] [FormerlySerializedAs("AbilityPerform")] private AbilityPerform _abilityPerform;
        [SerializeField] private bool _fluent;

        public Abilities.Category Category
        {
            get { return _category; }
        }

        public bool Default
        {
            get { return _default; }
        }

        public bool ActionSetup
        {
            get { return _actionSetup; }
        }

        public VoiceResponse VoiceResponse
        {
            get { return _voiceResponse; }
        }

        public AbilityGroupable AbilityGroupable
        {
            get { return _abilityGroupable; }
        }

        public AbilityPerform AbilityPerform
        {
            get { return _abilityPerform; }
        }

        public bool Fluent
        {
            get { return _fluent; }
        }

        /// <summary>
        /// The asset's name serves as its identifier, so renaming the asset changes it.
        /// </summary>
        public string Identifier
        {
            get { return name; }
        }

        public bool IsClickable
        {
            get { return true; }
        }

        /// <summary>
        /// Indicates whether ability is able to correctly reset own target when the owning sector has to return
        /// to guarding on the first place the sector was ordered to attack.
        /// </summary>
        public virtual bool ResetToDefault => true;

        public virtual bool RequiresInput
        {
            get { return true; }
        }

        public virtual void VisualResponse(AbilityCollector owner, ParameterBag bag)
        {
        }

        public virtual void Interrupted()
        {
        }

        public virtual void Failed()
        {
        }

        public virtual void Finished()
        {
        }

        public virtual bool CanShow(AbilityMeta meta)
        {
            return true;
        }

        /// <summary>
        /// By default an ability is usable whenever its meta is active.
        /// </summary>
        public virtual bool CanUse(AbilityMeta meta)
        {
            return meta.Active;
        }

        public abstract System.Collections.Generic.Dictionary<string, Type> GetBehaviorTypes();
        public abstract void CollectData(AbilityMeta meta, Abilities.AbilityGroupData data);
        public abstract string GetLabel(AbilityMeta meta);
        public abstract string GetDescription(AbilityMeta meta);

        public abstract Icon GetSprite(AbilityMeta meta);

        public abstract bool HasRequisites(AbilityMeta meta);

        public abstract bool IsCooledDown(AbilityMeta meta);

        public abstract float GetCooldownPercentage(AbilityMeta meta);
        public abstract void SetCooldownPercentage(AbilityMeta meta, float percentage);

        public abstract AbilityValidation Activate(AbilityMeta meta);
        public abstract AbilityValidation Perform(AbilityMeta meta);
        
        public abstract AbilityValidation Perform(AbilityMeta meta,
            Vector2 position, RaycastHit2D[] hits, int hitCount);

        public abstract void UpdateCursor(AbilityMeta meta, Abilities.AbilityGroupData data, CursorControl cursorControl,
            Vector2 position, RaycastHit2D[] hits, int hitCount);

        public abstract void EnableAutoCast(AbilityMeta meta);
        public abstract void DisableAutoCast(AbilityMeta meta);
        public abstract bool HasAutoCast(AbilityMeta meta);
        public abstract bool IsAutoCastEnabled(AbilityMeta meta);

        /// <summary>
        /// Activator passes commanded to the constructor, so each behavior type needs a public
        /// constructor that takes one Commanded argument.
        /// </summary>
        protected virtual ABehavior CreateBehavior(Type type, Commanded commanded)
        {
            return Activator.CreateInstance(type, commanded) as ABehavior;
        }

        /// <summary>
        /// Behaviors are created when the ability is attached, and OnDetached does not remove them.
        /// </summary>
        public virtual void OnAttached(AbilityCollector owner, AbilityMeta meta)
        {
            CreateBehaviors(owner.GetComponent<Commanded>());
        }

        public virtual void OnDetached(AbilityCollector owner, AbilityMeta meta)
        {
            
        }

        /// <summary>
        /// The weight is the task weight of the owner's Commanded component, not a value set on
        /// this config.
        /// </summary>
        public int GetWeight(AbilityMeta meta)
        {
            return meta.Owner.GetComponent<Commanded>().GetTaskWeight();
        }

        public virtual void CreateBehaviors(Commanded commanded)
        {
            // Each dictionary key becomes the behavior's Name, and each value is the type to
            // create.
            foreach (var abilityBehaviour in GetBehaviorTypes())
            {
                // A type the Commanded already has is skipped, so attaching abilities that share a
                // behavior type does not create duplicates.
                if (!commanded.HasBehavior(abilityBehaviour.Value))
                {
                    ABehavior behavior = CreateBehavior(abilityBehaviour.Value, commanded);
                    behavior.Name = abilityBehaviour.Key;
                    commanded.AddBehavior(behavior, _default);
                }
            }
        }
    }
}

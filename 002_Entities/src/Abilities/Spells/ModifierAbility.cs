using System;
using System.Collections.Generic;
using UnityEngine;
using Modifiers;
using System.Linq;
using Entities.Components;
using AI;
using Assemblies.Common.Enums;
using AI.Behaviors;


namespace Abilities.Spells
{
    /// <summary>
    /// A passive levelable spell. Each level adds its modifier to the owner's Modifiable component.
    /// </summary>
    [CreateAssetMenu(menuName = "Ability/ApplyModifier")]
    public class ModifierAbility : LabeledScriptableObject, IAbility, ILevelableAbility
    {
        public bool Ultimate = false;

        [SerializeField] private List<ModifierAbilityAttributes> _levels;

        [SerializeField] private Category _category = Abilities.Category.Spell;

        /// <summary>
        /// Identifier of the ability, used to save it as a config.
        /// </summary>
        public string Identifier
        {
            get { return name; }
        }

        public Abilities.Category Category
        {
            get { return _category; }
        }

        public bool Default
        {
            get { return false; }
        }

        public bool ActionSetup
        {
            get { return false; }
        }

        public VoiceResponse VoiceResponse
        {
            get { return VoiceResponse.Command; }
        }

        public AbilityGroupable AbilityGroupable
        {
            get { return AbilityGroupable.Single; }
        }

        public AbilityPerform AbilityPerform
        {
            get { return AbilityPerform.Single; }
        }

        public bool ResetToDefault
        {
            get { return false; }
        }

        public bool RequiresInput
        {
            get { return false; }
        }

        public bool IsClickable
        {
            get { return false; }
        }

        /// <summary>
        /// The spell is hidden until it has been learned.
        /// </summary>
        public bool CanShow(AbilityMeta meta)
        {
            return CanUse(meta);
        }

        public bool CanUse(AbilityMeta meta)
        {
            return meta.Level > 0;
        }

        public List<ILevelableAttributes> GetLevels()
        {
            return _levels.Cast<ILevelableAttributes>().ToList();
        }

        /// <summary>
        /// Called when trying to activate the ability. The ability should validate and return true or false.
        /// Require input should be false since there is no need of confirming execution.
        /// Perform should then be called instead.
        /// </summary>
        public AbilityValidation Activate(AbilityMeta meta)
        {
            return AbilityValidation.AlwaysTrue;
        }

        /// <summary>
        /// Called when trying to perform the ability, with a location and possible entity under it.
        /// In this case we always except a true in order to execute the ability.
        /// Though in other cases, the ability might refuse this step and fail execution and return false.
        /// When false, the failed method should be called, when true, the finished method is called when done.
        /// </summary>
        public AbilityValidation Perform(AbilityMeta meta, Vector2 position, RaycastHit2D[] hits, int hitCount)
        {
            return AbilityValidation.AlwaysTrue;
        }

        public AbilityValidation Perform(AbilityMeta meta)
        {
            return AbilityValidation.AlwaysTrue;
        }

        public void OnAttached(AbilityCollector owner, AbilityMeta meta)
        {
            // At level 0 nothing is applied.
            if (meta.Level < 1)
            {
                return;
            }
            List<ILevelableAttributes> levels = GetLevels();
            for (int i = 0; i < meta.Level; i++)
            {
                levels[i].Apply(meta);
            }
        }

        /// <summary>
        /// Called when ability is detached from the creature.
        /// </summary>
        public void OnDetached(AbilityCollector owner, AbilityMeta meta)
        {

        }

        /// <summary>
        /// The level is raised before ApplyLevel, so the new level's modifier is the one added.
        /// Only owners with a Heroic component pay a skill point.
        /// </summary>
        public void Upgrade(AbilityMeta meta)
        {
            meta.IncreaseLevel();
            ApplyLevel(meta);
            Heroic heroic = meta.Owner.GetComponent<Heroic>();
            if (heroic != null)
            {
                heroic.SpendSkillPoint();
            }
        }

        /// <summary>
        /// Levels are 1-based: level 1 uses _levels[0].
        /// </summary>
        public void ApplyLevel(AbilityMeta meta)
        {
            GetLevels()[meta.Level - 1].Apply(meta);
        }

        public bool IsUltimate()
        {
            return Ultimate;
        }

        public override string GetDescription(AbilityMeta meta)
        {
            string description = base.GetDescription(meta);
            ILevelableAttributes levelDescription = GetLevels().ElementAtOrDefault(meta.Level - 1);
            if (levelDescription != null)
            {
                // When the base text is empty this starts with a newline, and the Trim below
                // removes it.
                description += "\n" + levelDescription.GetDescription();
            }

            return description.Trim('\r', '\n');
        }

        public bool HasRequisites(AbilityMeta meta)
        {
            return true;
        }

        public void CollectData(AbilityMeta meta, AbilityGroupData data)
        {
        }

        public int GetWeight(AbilityMeta meta)
        {
            return 0;
        }

        public void VisualResponse(AbilityCollector owner, ParameterBag bag)
        {

        }

        /// <summary>
        /// Change this method to change what happens when using the control.
        /// </summary>
        public void UpdateCursor(AbilityMeta meta, AbilityGroupData data, CursorControl cursorControl,
            Vector2 position, RaycastHit2D[] hits, int hitCount)
        {

        }

        /// <summary>
        /// Called when execution was interrupted.
        /// </summary>
        public void Interrupted()
        {

        }

        /// <summary>
        /// Called when execution has failed.
        /// </summary>
        public void Failed()
        {

        }

        /// <summary>
        /// Called when execution has finished.
        /// </summary>
        public void Finished()
        {

        }

        public bool IsCooledDown(AbilityMeta meta)
        {
            return true;
        }

        public float GetCooldownPercentage(AbilityMeta meta)
        {
            return 0f;
        }

        public void SetCooldownPercentage(AbilityMeta meta, float percentage)
        {

        }
    }

    [Serializable]
    public class ModifierAbilityAttributes : ILevelableAttributes
    {
        [SerializeField]
        public ModifierConfig Modifier;

        public void Apply(AbilityMeta abilityMeta)
        {
            // Each call adds a modifier, with no removal of the previous level's modifier. An
            // owner without a Modifiable component throws.
            abilityMeta.Owner.GetComponent<Modifiable>().AddModifier(Modifier);
        }

        public string GetDescription()
        {
            return Modifier.GetDescription();
        }
    }
}

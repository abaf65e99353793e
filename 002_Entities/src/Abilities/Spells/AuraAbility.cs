using UnityEngine;
using Entities.Components;
using System.Linq;
using System.Collections.Generic;
using AI;
using Assemblies.Common.Enums;
using JetBrains.Annotations;


namespace Abilities.Spells
{
    /// <summary>
    /// A passive levelable spell. While its level is at least 1, its owner emits AuraConfig, and
    /// each level swaps the modifier the aura carries.
    /// </summary>
    [CreateAssetMenu(menuName = "Ability/Aura")]
    public class AuraAbility : LabeledScriptableObject, IAbility, ILevelableAbility
    {
        public bool Ultimate = false;
        public Modifiers.AuraConfig AuraConfig;

        [SerializeField] private List<LevelableAuraAbilityAttributes> _levels;

        /// <summary>
        /// Identifier of the ability, used to save it as a config.
        /// </summary>
        public string Identifier
        {
            get { return name; }
        }

        public Abilities.Category Category
        {
            get { return Abilities.Category.Spell; }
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
        /// Called when trying to activate the ability. The ability should validate and return true or false.
        /// Require input should be false since there is no need of confirming execution.
        /// Perform should then be called instead.
        /// </summary>
        public AbilityValidation Activate(AbilityMeta meta)
        {
            return AbilityValidation.AlwaysTrue;
        }

        public AbilityValidation Perform(AbilityMeta meta)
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

        /// <summary>
        /// At level 0 the spell is learned but not usable. The first upgrade raises the level to 1.
        /// </summary>
        public bool CanUse(AbilityMeta meta)
        {
            return meta.Level > 0;
        }

        public void OnAttached(AbilityCollector owner, AbilityMeta meta)
        {
            // The Emitting component is ensured even at level 0, so a later upgrade's ApplyLevel
            // can find it.
            if (owner.GetComponent<Emitting>() == null)
            {
                owner.gameObject.AddComponent<Emitting>();
            }
            // Level 0 adds no aura. ApplyLevel would also index level -1 and throw.
            if (meta.Level < 1)
            {
                return;
            }
            // The aura is added before ApplyLevel runs. ApplyLevel then finds the existing aura
            // and replaces its modifier instead of adding it a second time.
            owner.GetComponent<Emitting>().AddAura(AuraConfig);
            ApplyLevel(meta);
        }

        /// <summary>
        /// Called when ability is detached from the creature.
        /// </summary>
        public void OnDetached(AbilityCollector owner, AbilityMeta meta)
        {
            // This only removes the aura. The Emitting component added on attach stays on the
            // owner.
            Emitting emitting = owner.GetComponent<Emitting>();
            if (emitting != null)
            {
                emitting.RemoveAura(AuraConfig);
            }
        }

        public List<ILevelableAttributes> GetLevels()
        {
            return _levels.Cast<ILevelableAttributes>().ToList();
        }

        /// <summary>
        /// Order matters. The level is raised first, so ApplyLevel reads the new level. Upgrading
        /// from 0 to 1 applies _levels[0]. Upgrading past the last configured level makes the index
        /// run out of range. Only owners with a Heroic component pay a skill point.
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
        /// Levels are 1-based. Level 2 uses _levels[1]. Level 0 or a level above the list size
        /// throws.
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
            // ElementAtOrDefault returns null for level 0 or an unconfigured level, so the tooltip
            // then shows only the base text.
            ILevelableAttributes attributes = GetLevels().ElementAtOrDefault(meta.Level - 1);
            if (attributes == null)
            {
                return description;
            }

            string attributesDescription = attributes.GetDescription();

            // The newline is added only when there is base text, so the tooltip never starts with
            // a blank line.
            description = string.IsNullOrEmpty(description) ? attributesDescription : description + "\n" + attributesDescription;

            return description;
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
        public void UpdateCursor(AbilityMeta meta, AbilityGroupData data, CursorControl cursorControl, Vector2 position, RaycastHit2D[] hits, int hitCount)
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

        public bool CanShow(AbilityMeta meta)
        {
            return true;
        }
    }

    /// <summary>
    /// The settings for one aura level.
    /// </summary>
    [System.Serializable]
    public class LevelableAuraAbilityAttributes : ILevelableAttributes
    {
        [SerializeField, UsedImplicitly]
        public Modifiers.ModifierConfig Modifier;

        public void Apply(AbilityMeta abilityMeta)
        {
            // Without an Emitting component the level is silently skipped.
            Emitting emittingComponent = abilityMeta.Owner.GetComponent<Emitting>();
            if (emittingComponent == null)
            {
                return;
            }

            // Replaces old aura for the purpose of level up. 
            AuraAbility abilityConfig = (AuraAbility) abilityMeta.GetAbility();

            // On level up the existing aura keeps running and only its modifier changes, so units
            // in range are not re-entered.
            Modifiers.Aura existingAura = emittingComponent.GetAura(abilityConfig.AuraConfig);
            if (existingAura != null)
            {
                existingAura.ReplaceModifier(Modifier);
                return;
            }

            // Adds the aura when none exists yet, then sets this level's Modifier on it.
            emittingComponent.AddAura(abilityConfig.AuraConfig);
            emittingComponent.GetAura(abilityConfig.AuraConfig).ReplaceModifier(Modifier);
        }

        public string GetDescription()
        {
            // The header is always present, even when Modifier is null.
            string description = "Emits an aura that causes:\n";
            if (Modifier != null)
            {
                description += Modifier.GetDescription();
            }
            return description;
        }
    }
}

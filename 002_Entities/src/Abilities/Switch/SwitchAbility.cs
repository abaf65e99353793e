/*
 * Ability that changes the displayed ability group. Activate calls Perform, which posts a
 * display-group change notification with SwitchToGroup as its payload. Grouping and perform mode
 * come from serialized fields; every other check is constant and every callback is empty.
 */
using AI;
using Entities.Components;
using Services;
using UnityEngine;
using UnityEngine.Serialization;

namespace Abilities.Switch
{
    using Utils;

    [CreateAssetMenu(menuName = "Behaviors/SwitchAbility")]
    public class SwitchAbility : LabeledScriptableObject, IAbility
    {
        /// <summary>
        /// FormerlySerializedAs makes values stored under the name AbilityGroupable load into this
        /// private field.
        /// </summary>
        [SerializeField]
        [FormerlySerializedAs("AbilityGroupable")]
        AbilityGroupable _abilityGroupable;

        /// <summary>
        /// Values stored under the name AbilityPerform load here.
        /// </summary>
        [SerializeField]
        [FormerlySerializedAs("AbilityPerform")]
        AbilityPerform _abilityPerform;

        /// <summary>
        /// Sent as the notification payload; if it is unset, null is posted.
        /// </summary>
        public DisplayGroup SwitchToGroup;

        public AbilityGroupable AbilityGroupable => _abilityGroupable;

        public AbilityPerform AbilityPerform => _abilityPerform;

        public string Identifier => name;

        public Category Category => Category.Utility;

        public bool Default => false;

        public bool ActionSetup => false;

        public VoiceResponse VoiceResponse => VoiceResponse.Command;

        public bool RequiresInput => false;

        public bool ResetToDefault => false;

        public bool IsClickable => true;


        /// <summary>
        /// Unlike StopAbility, activation performs at once; it is virtual so a subclass can change
        /// this.
        /// </summary>
        public virtual AbilityValidation Activate(AbilityMeta meta)
        {
            return Perform(meta);
        }

        public AbilityValidation Perform(AbilityMeta meta)
        {
            // Posted with a null sender, so listeners get only the target group.
            NotificationCenter.Default.PostNotification("AbilityGroupManager.DisplayGroupChangeNotification", null, SwitchToGroup);
            return AbilityValidation.AlwaysTrue;
        }

        /// <summary>
        /// The positional variant ignores its input and changes no group.
        /// </summary>
        public AbilityValidation Perform(AbilityMeta meta, Vector2 position, RaycastHit2D[] hits, int hitCount)
        {
            return AbilityValidation.AlwaysTrue;
        }

        public void CollectData(AbilityMeta meta, AbilityGroupData data)
        { }

        public bool CanShow(AbilityMeta meta)
        {
            return true;
        }

        /// <summary>
        /// The only check SwitchSkillsAbility overrides.
        /// </summary>
        public virtual bool CanUse(AbilityMeta meta)
        {
            return true;
        }

        public bool HasRequisites(AbilityMeta meta)
        {
            return true;
        }

        public bool IsCooledDown(AbilityMeta meta)
        {
            return true;
        }

        /// <summary>
        /// No cooldown is ever reported, and the setter below ignores its value.
        /// </summary>
        public float GetCooldownPercentage(AbilityMeta meta)
        {
            return 0f;
        }

        public void SetCooldownPercentage(AbilityMeta meta, float percentage)
        {
        }

        public void OnAttached(AbilityCollector owner, AbilityMeta meta)
        {
        }

        public void OnDetached(AbilityCollector owner, AbilityMeta meta)
        {
        }

        public int GetWeight(AbilityMeta meta)
        {
            return 0;
        }

        public void VisualResponse(AbilityCollector owner, ParameterBag bag)
        {
        }

        public void UpdateCursor(AbilityMeta meta, AbilityGroupData data, CursorControl cursorControl, Vector2 position,
                RaycastHit2D[] hits, int hitCount)
        {
        }

        public void Interrupted()
        {
        }

        public void Failed()
        {
        }

        public void Finished()
        {
        }
    }
}

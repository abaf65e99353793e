/*
 * Stop command as an ability. Perform queues a StopBehavior with an empty bag on the owner's
 * Commanded, then posts an ability-performed notification naming this ability and the current
 * selection. Activate returns success without queueing anything. Every cost, cooldown and
 * availability check is a constant, and most of the callbacks do nothing.
 */
using AI;
using AI.Behaviors;
using Assemblies.Common.Enums;
using Control;
using Entities;
using Entities.Components;
using Entities.Components.Control;
using Services;
using UnityEngine;

namespace Abilities
{
    using Utils;

    [CreateAssetMenu(menuName = "Behaviors/Stop")]
    public class StopAbility : LabeledScriptableObject, IAbility
    {
        /// <summary>
        /// The asset name is the identifier, so renaming the asset changes it.
        /// </summary>
        public string Identifier => name;

        public Category Category => Category.Basic;

        public bool Default => false;

        public bool ActionSetup => false;

        public VoiceResponse VoiceResponse => VoiceResponse.Command;

        public AbilityGroupable AbilityGroupable => AbilityGroupable.All;

        public AbilityPerform AbilityPerform => AbilityPerform.All;

        public bool RequiresInput => false;

        public bool ResetToDefault => true;

        public bool IsClickable => true;

        /// <summary>
        /// Activation queues nothing; only Perform(meta) issues the stop.
        /// </summary>
        public AbilityValidation Activate(AbilityMeta meta)
        {
            return AbilityValidation.AlwaysTrue;
        }

        public AbilityValidation Perform(AbilityMeta meta)
        {
            var commanded = meta.Owner.GetComponent<Commanded>();
            // The second argument is true unless Left Shift is held at the moment of the call,
            // because it reads live input rather than anything in meta.
            commanded.QueueTaskPlayer(
                    new Abilities.Response.BehaviorTask(
                            new AI.Behaviors.StopBehavior(commanded),
                            new ParameterBag()),
                    !Input.GetKey(KeyCode.LeftShift)
            );
            // Posted after queueing, with a fresh validation that sets only Ability and Perform,
            // so listeners see which ability ran and for which selection.
            NotificationCenter.Default.PostNotification(
                    "AbilityGroupManager.AbilityPerformedNotification", this,
                    new AbilityGroupManager.AbilityPerformedParameters(new AbilityValidation {Ability = this, Perform = AbilityPerform}, SelectionManager.Default.CurrentSelection));
            return AbilityValidation.AlwaysTrue;
        }

        /// <summary>
        /// The positional variant ignores the position and hits and queues nothing.
        /// </summary>
        public AbilityValidation Perform(AbilityMeta meta, Vector2 position, RaycastHit2D[] hits, int hitCount)
        {
            return AbilityValidation.AlwaysTrue;
        }

        public void CollectData(AbilityMeta meta, AbilityGroupData data)
        {
        }

        public bool CanShow(AbilityMeta meta)
        {
            return true;
        }

        /// <summary>
        /// The only virtual check, so a subclass can narrow when the stop is usable.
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
        /// Reports no cooldown, and the matching setter ignores its value.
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

        public void UpdateCursor(AbilityMeta meta, AbilityGroupData data, CursorControl cursorControl,
                Vector2 position, RaycastHit2D[] hits, int hitCount)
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

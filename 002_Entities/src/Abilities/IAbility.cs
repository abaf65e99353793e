/*
 * Common contract for abilities. Read-only flags describe how an ability behaves, such as whether
 * it needs input or resets to default. Display members give its label, description, icon and
 * weight. Checks report whether it can be shown or used, has its requisites and is cooled down.
 * Action members activate or perform it and report interruption, failure or completion. Nearly
 * every member takes an AbilityMeta, so callers must hold the meta of the owning instance.
 */
using UnityEngine;

namespace Abilities
{
    /// <summary>
    /// Defines an interface common for all abilities.
    /// </summary>
    public interface IAbility
    {
        string Identifier {get;}
        Category Category {get;}
        bool Default {get;}
        bool ActionSetup {get;}
        VoiceResponse VoiceResponse {get;}
        AbilityGroupable AbilityGroupable {get;}
        bool ResetToDefault {get;}
        bool IsClickable {get;}
        bool RequiresInput {get;}

        void CollectData(AbilityMeta meta, AbilityGroupData data);
        string GetLabel(AbilityMeta meta);
        string GetDescription(AbilityMeta meta);
        Configuration.Icon GetSprite(AbilityMeta meta);
        int GetWeight(AbilityMeta meta);

        void VisualResponse(Entities.Components.AbilityCollector owner, AI.ParameterBag bag);
        
        bool CanShow(AbilityMeta meta);
        bool CanUse(AbilityMeta meta);
        bool HasRequisites(AbilityMeta meta);
        bool IsCooledDown(AbilityMeta meta);
        float GetCooldownPercentage(AbilityMeta meta);

        void SetCooldownPercentage(AbilityMeta meta, float percentage);

        AI.AbilityValidation Activate(AbilityMeta meta);
        AI.AbilityValidation Perform(AbilityMeta meta);
        /// <summary>
        /// Targeted overload that receives a world position plus raycast hits with their own count,
        /// unlike the untargeted Perform above.
        /// </summary>
        AI.AbilityValidation Perform(AbilityMeta meta, Vector2 position, RaycastHit2D[] hits, int hitCount);
        
        void UpdateCursor(AbilityMeta meta, AbilityGroupData data, CursorControl cursorControl, Vector2 position, RaycastHit2D[] hits, int hitCount);
        
        void Interrupted();
        void Failed();
        void Finished();

        /// <summary>
        /// Attach and detach hooks receive both the owning AbilityCollector and the meta of that
        /// attachment.
        /// </summary>
        void OnAttached(Entities.Components.AbilityCollector owner, AbilityMeta meta);
        void OnDetached(Entities.Components.AbilityCollector owner, AbilityMeta meta);
    }
}

/*
 * Provides a "Cancel" button. Performing it, with or without a cursor position, posts the
 * AbilityGroupManager reset notification and succeeds. Activating it does nothing else and also
 * succeeds. Its icon comes from an IconConfig in Data1.
 */
using Abilities.Behavioral;
using AI;
using Configuration;
using Control;
using Entities;
using Entities.Components;
using Services;
using UI;
using UnityEngine;

namespace Abilities
{
    public class CancelAbility : SerializedAbilityExecutor
    {
        public override AbilityGroupable? GetAbilityGroupable(SerializableAbility serializableAbility)
        {
            return AbilityGroupable.Group;
        }

        public override string GetLabel(AbilityMeta meta, SerializableAbility serializableAbility)
        {
            return "Cancel";
        }

        public override string GetDescription(AbilityMeta meta, SerializableAbility serializableAbility)
        {
            return string.Empty;
        }

        public override Icon GetSprite(AbilityMeta meta, SerializableAbility serializableAbility)
        {
            var iconConfig = serializableAbility.Data1 as IconConfig;
            // Returns no icon when Data1 is not an IconConfig.
            return iconConfig != null ? iconConfig.GetIcon() : null;
        }

        public override AbilityValidation Perform(AbilityMeta meta, Vector2 position, RaycastHit2D[] hits, int hitCount, SerializableAbility serializableAbility)
        {
            // Both Perform overloads post the same reset, so cancelling works whether or not it is
            // triggered with a cursor position.
            NotificationCenter.Default.PostNotification("AbilityGroupManager.ResetNotification");
            return AbilityValidation.AlwaysTrue;
        }

        public override AbilityValidation Perform(AbilityMeta meta, SerializableAbility serializableAbility)
        {
            NotificationCenter.Default.PostNotification("AbilityGroupManager.ResetNotification");
            return AbilityValidation.AlwaysTrue;
        }

        public override AbilityValidation Activate(AbilityMeta meta, SerializableAbility serializableAbility)
        {
            // Activation posts nothing, so the reset happens only on Perform.
            return AbilityValidation.AlwaysTrue;
        }
    }
}

/*
 * Levels up another ability, held in Data1 both as IAbility and as ILevelableAbility. The current
 * level is read from the owner's meta for that target ability. The description lists the remaining
 * levels with the hero level each requires. CanUse requires a hero level of at least
 * 2×(level+1)−1, and at least 6 for ultimates. Activate upgrades the target and posts an update
 * notification carrying the owner's entity; Perform posts a reset notification.
 */
using AI;
using Configuration;
using Entities.Components;
using Services;
using UnityEngine;

namespace Abilities
{
    public class LevelUpAbility : SerializedAbilityExecutor
    {
        public override Icon GetSprite(AbilityMeta meta, SerializableAbility serializableAbility)
        {
            return (serializableAbility.Data1 as IAbility).GetSprite(meta);
        }

        public override string GetLabel(AbilityMeta meta, SerializableAbility serializableAbility)
        {
            var abilityMeta = meta.Owner.GetAbilityMeta(serializableAbility.Data1 as IAbility);
            // Sets the passed meta to the target's next level before asking for the label, so a
            // target at level 1 is labelled at level 2.
            meta.ResetLevel(abilityMeta.Level + 1);
            return (serializableAbility.Data1 as IAbility).GetLabel(meta);
        }

        public override string GetDescription(AbilityMeta meta, SerializableAbility serializableAbility)
        {
            var description = (serializableAbility.Data1 as IAbility).GetDescription(meta);
            // The level comes from the owner's meta for the target ability, not from the meta
            // passed in.
            var level = meta.Owner.GetAbilityMeta(serializableAbility.Data1 as IAbility).Level;

            var levelCounter = 1;
            foreach (var levelableAttributes in (serializableAbility.Data1 as ILevelableAbility).GetLevels())
            {
                // Levels are counted from 1, so they require hero levels 1, 3, 5 and so on; an
                // ultimate requires 6 at every level.
                var requiredHeroLevel = levelCounter * 2 - 1;
                if ((serializableAbility.Data1 as ILevelableAbility).IsUltimate()) requiredHeroLevel = 6;
                
                // The next level's attribute text is removed from the base description, so it
                // appears only in that level's own section below.
                if (levelCounter == level + 1)
                {
                    var levelAttributeDescription = levelableAttributes.GetDescription();
                    if (!string.IsNullOrEmpty(levelAttributeDescription))
                    {
                        description = description.Replace(levelAttributeDescription, string.Empty);
                    }
                }

                // Every level above the current one is appended; at level 1 of 3, levels 2 and 3
                // are listed with hero levels 3 and 5.
                if (levelCounter > level)
                {
                    description += string.Format("\n<color=orange>Level {0}</color> <color=#999><size=14>(Requires hero level {1})</size></color> \n", levelCounter, requiredHeroLevel);
                    description += levelableAttributes.GetDescription();
                }

                levelCounter++;
            }
            
            return description;
        }

        public override bool CanShow(AbilityMeta meta, SerializableAbility serializableAbility)
        {
            // Shown while the target is below its maximum level, and hidden once it reaches it.
            return meta.Owner.GetAbilityMeta(serializableAbility.Data1 as IAbility).Level <
                   (serializableAbility.Data1 as ILevelableAbility).GetLevels().Count;
        }

        public override bool CanUse(AbilityMeta meta, SerializableAbility serializableAbility)
        {
            var experienced = meta.Owner.GetComponent<Experienced>();
            if (experienced == null) return false;
            
            // This uses the same formula as the description, so level 1 gives (1+1)×2−1 = 3 and
            // the hero must be at least level 3.
            if ((meta.Owner.GetAbilityMeta(serializableAbility.Data1 as IAbility).Level + 1) * 2 - 1 > experienced.CurrentLevel) return false;
            // For ultimates, hero level 6 is required on top of the formula check.
            if ((serializableAbility.Data1 as ILevelableAbility).IsUltimate() && experienced.CurrentLevel < 6) return false;

            return meta.Owner.GetAbilityMeta(serializableAbility.Data1 as IAbility).Level < (serializableAbility.Data1 as ILevelableAbility).GetLevels().Count;
        }

        public override AbilityValidation Activate(AbilityMeta meta, SerializableAbility serializableAbility)
        {
            (serializableAbility.Data1 as ILevelableAbility).Upgrade(meta.Owner.GetAbilityMeta(serializableAbility.Data1 as IAbility));
            
            // The notification carries the owner's entity, so that entity's ability groups can be
            // refreshed with the new level.
            NotificationCenter.Default.PostNotification("AbilityGroupManager.UpdateAbilitiesNotification", null,
                new AbilityGroupManager.UpdateAbilitiesParameters(meta.Owner.GetEntity()));

            return AbilityValidation.AlwaysTrue;
        }

        public override AbilityValidation Perform(AbilityMeta meta, Vector2 position, RaycastHit2D[] hits, int hitCount, SerializableAbility serializableAbility)
        {
            // Performing only resets the ability groups; the upgrade itself happens in Activate.
            NotificationCenter.Default.PostNotification("AbilityGroupManager.ResetNotification");
            return AbilityValidation.AlwaysTrue;
        }

        public override AbilityValidation Perform(AbilityMeta meta, SerializableAbility serializableAbility)
        {
            NotificationCenter.Default.PostNotification("AbilityGroupManager.ResetNotification");
            return AbilityValidation.AlwaysTrue;
        }
    }
}

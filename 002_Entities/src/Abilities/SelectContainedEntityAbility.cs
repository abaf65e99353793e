/*
 * An ability button on a building that stands for the first entity it contains. It shows that
 * entity's icon in the entity's own race, its name as the label and "Select " plus the name as the
 * description. Only the non-positional Perform acts, switching the selection to that entity's
 * Selectable, and every action call returns AlwaysTrue. With no building or no contained entity,
 * the label is empty, the description is "Select " alone and there is no icon.
 */
using System.Linq;
using AI;
using Configuration;
using Control;
using Entities.Buildings;
using Entities.Components;
using UnityEngine;

namespace Abilities
{
    public class SelectContainedEntityAbility : SerializedAbilityExecutor
    {
        /// <summary>
        /// Null when the owner is not a Building or contains nothing; otherwise the first entity in
        /// ContainedEntities order.
        /// </summary>
        public Entities.Entity GetContainedEntity(AbilityMeta meta)
        {
            var building = meta.Owner.GetEntity() as Building;
            return building != null ? building.ContainedEntities.FirstOrDefault() : null;
        }

        public override Icon GetSprite(AbilityMeta meta, SerializableAbility serializableAbility)
        {
            var containedEntity = GetContainedEntity(meta);
            return containedEntity != null ? containedEntity.Icon.GetIcon(containedEntity.Race) : null;
        }

        public override string GetLabel(AbilityMeta meta, SerializableAbility serializableAbility)
        {
            var containedEntity = GetContainedEntity(meta);
            return containedEntity != null ? containedEntity.Name : string.Empty;
        }

        public override string GetDescription(AbilityMeta meta, SerializableAbility serializableAbility)
        {
            var containedEntity = GetContainedEntity(meta);
            return "Select " + (containedEntity != null ? containedEntity.Name : string.Empty);
        }

        public override AbilityValidation Activate(AbilityMeta meta, SerializableAbility serializableAbility)
        {
            // Activation and the positional Perform do nothing and succeed, so the selection
            // happens only in the plain Perform.
            return AbilityValidation.AlwaysTrue;
        }

        public override AbilityValidation Perform(AbilityMeta meta, Vector2 position, RaycastHit2D[] hits, int hitCount, SerializableAbility serializableAbility)
        {
            return AbilityValidation.AlwaysTrue;
        }

        public override AbilityValidation Perform(AbilityMeta meta, SerializableAbility serializableAbility)
        {
            var ent = GetContainedEntity(meta);
            if (ent != null)
            {
                var selectable = ent.GetComponent<Selectable>();
                // An entity without a Selectable is skipped, and the call still reports success.
                if (selectable != null)
                {
                    SelectionManager.Default.SwitchSingle(selectable);
                }
            }
            return AbilityValidation.AlwaysTrue;
        }
    }
}

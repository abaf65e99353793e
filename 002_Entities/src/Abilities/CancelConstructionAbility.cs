/*
 * Cancels a building under construction. Only the Perform overload without a position acts: when
 * the owner's entity is a BuildingConstruction, it takes the first contained entity, cancels the
 * construction, and then selects that entity alone. Activate and the positional Perform succeed
 * without doing anything.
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
    public class CancelConstructionAbility : SerializedAbilityExecutor
    {
        public override Icon GetSprite(AbilityMeta meta, SerializableAbility serializableAbility)
        {
            var iconConfig = serializableAbility.Data1 as IconConfig;
            // Returns no icon when Data1 is not an IconConfig.
            return iconConfig != null ? iconConfig.GetIcon() : null;
        }

        public override string GetLabel(AbilityMeta meta, SerializableAbility serializableAbility)
        {
            return "Cancel construction";
        }

        public override string GetDescription(AbilityMeta meta, SerializableAbility serializableAbility)
        {
            return "Resources will be returned";
        }

        public override AbilityValidation Activate(AbilityMeta meta, SerializableAbility serializableAbility)
        {
            return AbilityValidation.AlwaysTrue;
        }

        public override AbilityValidation Perform(AbilityMeta meta, Vector2 position, RaycastHit2D[] hits, int hitCount, SerializableAbility serializableAbility)
        {
            // A no-op, so the cancel runs only through the overload without a position.
            return AbilityValidation.AlwaysTrue;
        }

        public override AbilityValidation Perform(AbilityMeta meta, SerializableAbility serializableAbility)
        {
            // For any other entity type nothing happens, but the result is still success.
            var buildingConstruction = meta.Owner.GetEntity() as BuildingConstruction;
            if (buildingConstruction != null)
            {
                // The contained entity is read before cancelling, so the selection target does not
                // depend on what CancelConstruction does to ContainedEntities.
                var building = buildingConstruction.ContainedEntities.FirstOrDefault();
                buildingConstruction.CancelConstruction();

                if (building != null)
                {
                    // Replaces the current selection with that entity, which must have a
                    // Selectable component.
                    SelectionManager.Default.SwitchSingle(building.GetComponent<Selectable>());
                }
            }

            return AbilityValidation.AlwaysTrue;
        }
    }
}

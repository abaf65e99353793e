/*
 * Drives the set-rally-point command. It supplies a fixed label, takes its icon from the
 * IconConfig stored in Data1, asks for input and groups across all selected owners. Activate and
 * the position-free Perform succeed at once. The positional Perform does the work: it writes a
 * rally point onto the owner's Production component, refreshes the task visuals and plays the
 * flag-placed sound.
 */
using JetBrains.Annotations;
using UnityEngine;
using AI;
using Assemblies.Common.Enums;
using Configuration;
using Entities.Components;


namespace Abilities
{
    [UsedImplicitly]
    public class SetRallyPointAbility : SerializedAbilityExecutor
    {
        public override string GetLabel(AbilityMeta meta, SerializableAbility serializableAbility)
        {
            return "Set Rally point";
        }

        public override string GetDescription(AbilityMeta meta, SerializableAbility serializableAbility)
        {
            return string.Empty;
        }

        public override Icon GetSprite(AbilityMeta meta, SerializableAbility serializableAbility)
        {
            // Data1 holds the IconConfig given to Create in CommonSerializableAbility; a missing
            // or different value yields no icon.
            IconConfig config = serializableAbility.Data1 as IconConfig;
            return config != null ? config.GetIcon(Race.Neutral) : null;
        }

        public override AbilityGroupable? GetAbilityGroupable(SerializableAbility serializableAbility)
        {
            return AbilityGroupable.All;
        }

        public override bool GetRequiresInput(SerializableAbility serializableAbility)
        {
            return true;
        }

        public override AbilityValidation Activate(AbilityMeta meta, SerializableAbility serializableAbility)
        {
            return Perform(meta, serializableAbility);
        }

        public override AbilityValidation Perform(AbilityMeta meta, SerializableAbility serializableAbility)
        {
            return AbilityValidation.AlwaysTrue;
        }

        public override AbilityValidation Perform(AbilityMeta meta, Vector2 position, RaycastHit2D[] hits, int hitCount, SerializableAbility serializableAbility)
        {
            // Only owners with a Production component keep rally points. Any other owner gets
            // Error.InvalidTarget.
            Production production = meta.Owner.GetComponent<Production>();
            if (production != null)
            {
                // With left Shift held, the point is queued through AddRallyPoint; a plain click
                // goes through SetRallyPoint.
                if (Input.GetKey(KeyCode.LeftShift))
                {
                    production.AddRallyPoint(position, hits, hitCount);
                }
                else
                {
                    production.SetRallyPoint(position, hits, hitCount);
                }
                // SendMessage calls any TaskVisualizerUpdate method on the production object's
                // components; DontRequireReceiver stops Unity from logging an error when no
                // component has one.
                production.SendMessage("TaskVisualizerUpdate", SendMessageOptions.DontRequireReceiver);
                GlobalAudio.Default.PlayGlobalAudioClip(GlobalAudioSfxId.PlacedTaskFlag, Race.Neutral);
                return new AbilityValidation
                {
                    Error = Error.None,
                    Ability = serializableAbility,
                    Perform = AbilityPerform.All,
                };
            }
            // Unlike the success result, this one also carries the owner.
            return new AbilityValidation {Error = Error.InvalidTarget, Owner = meta.Owner, Ability = serializableAbility, Perform = AbilityPerform.All};
        }
    }
}

/*
 * Lets a selected owner place a building chosen from SerializableAbility.Data1 as a
 * BuildingProduct. Activate checks the owner's player resources and creates a preview shadow.
 * UpdateCursor moves that shadow to the grid position under the cursor and marks it Conflict or
 * Clear. PopulateParameterBag then hands the shadow's uid, direction and position, with the
 * product, to BuildBehavior. The _buildingShadow field is shared state, so Activate must run
 * before UpdateCursor and PopulateParameterBag; Finished replaces the shadow and Interrupted
 * removes it.
 */
using System.Collections.Generic;
using System.Linq;
using AI;
using Abilities;
using Abilities.Behavioral;
using AI.Behaviors;
using AI.Behaviors.Configs;
using Assemblies.Common.Enums;
using Configuration;
using Configuration.Product;
using Entities.Buildings;
using Entities.Buildings.Neutral;
using Entities.Components;
using Maps;
using Placeables;
using Placeables.Components;
using UI;
using UnityEngine;
using Utils;

namespace Abilities.Behavioral
{
    public class BuildAbility : BehavioralAbilityExecutor
    {
        /// <summary>
        /// Null until Activate creates it. Finished assigns a new one, and Interrupted removes it
        /// and sets it back to null.
        /// </summary>
        private BuildingShadow _buildingShadow;

        public override AbilityGroupable? GetAbilityGroupable(SerializableAbility serializableAbility)
        {
            return AbilityGroupable.Group;
        }

        public override string GetIdentifier(SerializableAbility serializableAbility)
        {
            // Uses the asset name, so a product named "Barracks" gives "BuildBarracks".
            return string.Format("Build{0}", GetBuildingProduct(serializableAbility).name);
        }

        private static BuildingProduct GetBuildingProduct(SerializableAbility serializableAbility)
        {
            // The as-cast yields null when Data1 is not a BuildingProduct, and every caller here
            // dereferences the result directly.
            return serializableAbility.Data1 as BuildingProduct;
        }

        public override string GetLabel(AbilityMeta meta, SerializableAbility serializableAbility)
        {
            return AbilityMeta.FormatLabel(GetBuildingProduct(serializableAbility).Label, meta.Shortcut);
        }

        public override string GetDescription(AbilityMeta meta, SerializableAbility serializableAbility)
        {
            var description = AbilityMeta.FormatDescription(GetBuildingProduct(serializableAbility).Description);
            // Requirements are appended only when the product cannot be produced right now.
            if (CanUse(meta, serializableAbility)) return description;

            // The non-breaking space keeps "Requires:" on the same line as the first requirement.
            description += "\nRequires:\u00A0";
            // Each requirement is formatted and joined with ", ", so two requirements read
            // "Requires: A, B".
            description += string.Join(", ", GetBuildingProduct(serializableAbility).GetReqirements(meta).Select(AbilityMeta.FormatRequirement).ToArray());
            return description;
        }

        public override Icon GetSprite(AbilityMeta meta, SerializableAbility serializableAbility)
        {
            return GetBuildingProduct(serializableAbility).IconConfig.GetIcon();
        }

        public override bool CanShow(AbilityMeta meta, SerializableAbility serializableAbility)
        {
            // Visibility depends on availability, while CanUse below depends on CanProduce; a
            // button can be shown but not usable.
            return GetBuildingProduct(serializableAbility).IsAvailable(meta);
        }

        public override bool CanUse(AbilityMeta meta, SerializableAbility serializableAbility)
        {
            return GetBuildingProduct(serializableAbility).CanProduce(meta);
        }

        protected override Dictionary<string, System.Type> GetBehaviorTypes()
        {
            // The single behavior is keyed by its type's full name.
            return new Dictionary<string, System.Type> { { typeof(BuildBehavior).ToString(), typeof(BuildBehavior) } };
        }

        protected override void PopulateParameterBag(ParameterBag parameterBag, SerializableAbility serializableAbility)
        {
            // Every value comes from _buildingShadow, so Activate must have created it first.
            parameterBag.BuildingShadowId = _buildingShadow.Uid;
            parameterBag.Direction = _buildingShadow.Direction;
            parameterBag.Product = GetBuildingProduct(serializableAbility);
            parameterBag.Position = _buildingShadow.transform.position;
        }

        public override AbilityValidation Activate(AbilityMeta meta, SerializableAbility serializableAbility)
        {
            var product = GetBuildingProduct(serializableAbility);
            var player = meta.Owner.GetComponent<Loyal>().Player;
            // Fails before any shadow is created, so _buildingShadow keeps whatever value it had
            // before.
            if (!player.HasEnoughResources(product.Cost)) return new AbilityValidation
            {
                Error = Error.InsufficientResources,
                Ability = serializableAbility,
            };

            // Only resources are checked on activation; whether the spot is free is decided on
            // each cursor update.
            _buildingShadow = Entities.Buildings.BuildingShadow.Create(product);
            return new AbilityValidation
            {
                Error = Error.None,
                Ability = serializableAbility,
            };
        }

        public override void UpdateCursor(AbilityMeta meta, AbilityGroupData data, CursorControl cursorControl, Vector2 position, RaycastHit2D[] hits, int hitCount, SerializableAbility serializableAbility)
        {
            var prdocut = GetBuildingProduct(serializableAbility);
            // The shadow is snapped to a grid-confined position first, so the preview follows the
            // cursor even when a check below fails.
            _buildingShadow.transform.position = Map.Default.ProjectConfinedPosition(position, _buildingShadow.GetComponent<GridConfined>().Size.GetSize());
            var prototypeBuilding = prdocut.Prefab.GetComponent<Building>();
            var onNode = Map.Default.GetConfinedNode(_buildingShadow.GetComponent<GridConfined>());
            // If no node is found, the shadow keeps the state set by the previous update.
            if (onNode == null) return;

            // The placement conflicts if any of the product's base maps reports at least one
            // conflict at the prototype's width on this node.
            var hasConflice = prdocut.BaseMaps.Any(x => x.CheckBasemapConflicts(prototypeBuilding.GetComponent<GridConfined>().Width, onNode, Map.Default).Count > 0);
            if (hasConflice)
            {
                _buildingShadow.ChangeState(BuildingShadowState.Conflict);
                return;
            }

            // The owner's collider is turned off only for the fit test, so the owner's own body is
            // not counted as an obstacle.
            meta.Owner.GetComponent<CircleBase>().DisableCollider();
            var fits = prdocut.Prefab.GetComponent<Base>().FitsOnPosition(_buildingShadow.transform.position, Mask.GroundAnyWithoutBuilding.GetMask());
            meta.Owner.GetComponent<CircleBase>().EnableCollider();
            if (!fits)
            {
                _buildingShadow.ChangeState(BuildingShadowState.Conflict);
                return;
            }

            // The radius is half the prototype's grid width, so width 4 searches within 2 units of
            // the shadow.
            var colliders = Physics2D.OverlapCircleAll(_buildingShadow.transform.position, prototypeBuilding.GetComponent<GridConfined>().Width / 2f);
            // A collider blocks placement only if its BuildBarrier lists this product's ID.
            var hasBarrier = colliders.Any(x => x.GetComponent<BuildBarrier>() != null && x.GetComponent<BuildBarrier>().ContainsName(prdocut.ID));
            if (hasBarrier)
            {
                _buildingShadow.ChangeState(BuildingShadowState.Conflict);
                return;
            }

            // Clear is reached only after the node, base-map, fit and barrier checks all pass.
            _buildingShadow.ChangeState(BuildingShadowState.Clear);
        }

        public override void Finished(SerializableAbility serializableAbility)
        {
            // A fresh shadow for the same product is created after a placement finishes, and a
            // neutral placement sound is played.
            _buildingShadow = BuildingShadow.Create(GetBuildingProduct(serializableAbility));
            GlobalAudio.Default.PlayGlobalAudioClip(GlobalAudioSfxId.PlacedBuildingShadow, Race.Neutral);
        }

        public override void Failed(SerializableAbility serializableAbility)
        {

        }

        public override void Interrupted(SerializableAbility serializableAbility)
        {
            // Guards against an interrupt before Activate or a second interrupt in a row.
            if (_buildingShadow == null) return;

            _buildingShadow.Remove();
            _buildingShadow = null;
        }
    }
}

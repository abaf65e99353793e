/*
 * Serves as the build ability on the player's side: Activate checks that the player can afford the
 * product and creates a placement shadow, UpdateCursor snaps that shadow to the grid each frame
 * and colours it by BuildBehavior.ValidateBuildPosition, and PopulateParameterBag copies its id,
 * direction and position into the order given to BuildBehavior. The one _buildingShadow field is
 * shared by these calls, so Activate or Finished must run before cursor updates or the bag is
 * filled. Interrupted removes the shadow that is pending.
 */
using System;
using System.Linq;
using AI.Behaviors.Configs;
using AI.Commands;
using AI.Control;
using Assemblies.Common.Enums;
using Configuration;
using Configuration.Product;
using Entities;
using Entities.Buildings;
using Entities.Components;
using Entities.Components.Control;
using Maps;
using Services;
using UnityEngine;
using Utils;
using AbilityMeta = Abilities.AbilityMeta;
using Placeables;

namespace AI.Behaviors
{
    /// <summary>
    /// The asset menu entry lets designers create one of these per building product.
    /// </summary>
    [CreateAssetMenu(menuName = "Behaviors/Build")]
    public class BuildBehaviorConfig : BehaviorConfig
    {
        /// <summary>
        /// The building that this ability places; label, icon, cost and availability all come from
        /// it.
        /// </summary>
        [SerializeField] public BuildingProduct Product;

        /// <summary>
        /// The shadow now following the cursor, set by Activate and Finished and cleared by
        /// Interrupted.
        /// </summary>
        private BuildingShadow _buildingShadow;
        
        public override System.Collections.Generic.Dictionary<string, Type> GetBehaviorTypes()
        {
            var dictionary = new System.Collections.Generic.Dictionary<string, Type>();
            dictionary.Add(typeof(BuildBehavior).ToString(), typeof(BuildBehavior));
            return dictionary;
        }

        public override string GetLabel(AbilityMeta meta)
        {
            return AbilityMeta.FormatLabel(Product.Label, meta.Shortcut);
        }

        public override string GetDescription(AbilityMeta meta)
        {
            var description = AbilityMeta.FormatDescription(Product.Description);
            // The requirements list is added only when the product cannot be made yet.
            if (CanUse(meta)) return description;

            description += "\nRequires:\u00A0";
            description += String.Join(", ",
                Product.GetReqirements(meta).Select(AbilityMeta.FormatRequirement).ToArray());

            return description;
        }

        public override Icon GetSprite(AbilityMeta meta)
        {
            return Product.IconConfig.GetIcon(Race.Neutral);
        }

        public override bool CanShow(AbilityMeta meta)
        {
            return Product.IsAvailable(meta);
        }

        protected override void PopulateParameterBag(ParameterBag parameterBag)
        {
            // The shadow id goes with the order so that BuildBehavior can remove this shadow once
            // building starts or the order ends.
            parameterBag.BuildingShadowId = _buildingShadow.Uid;
            parameterBag.Direction = _buildingShadow.Direction;
            parameterBag.Product = Product;
            parameterBag.Position = _buildingShadow.transform.position;
        }

        protected override void SetupBehavior(ABehavior behavior)
        {
            
        }

        public override AbilityValidation Activate(AbilityMeta meta)
        {
            var player = meta.Owner.GetComponent<Loyal>().Player;
            // Nothing is paid here; the cost is only checked, and BuildBehavior pays when it
            // starts.
            if (!player.HasEnoughResources(Product.Cost))
            {
                return new AbilityValidation {Error = Error.InsufficientResources, Ability = this};
            }

            _buildingShadow = BuildingShadow.Create(Product);
            return new AbilityValidation {Error = Error.None, Ability = this};
        }

        public override bool CanUse(AbilityMeta meta)
        {
            return Product.CanProduce(meta);
        }

        public override void UpdateCursor(AbilityMeta meta, Abilities.AbilityGroupData data, CursorControl cursorControl,
            Vector2 position, RaycastHit2D[] hits, int hitCount)
        {
            // The shadow is snapped to the grid first, so the validation and the later order both
            // use the snapped position, not the raw cursor.
            _buildingShadow.transform.position = Map.Default.ProjectConfinedPosition(position,
                _buildingShadow.GetComponent<GridConfined>().Size.GetSize());
            BehaviorValidation validation = BuildBehavior.ValidateBuildPosition(meta.Owner.GetComponent<Commanded>(),
                _buildingShadow.transform.position, Product);
            _buildingShadow.ChangeState(validation ? BuildingShadowState.Clear : BuildingShadowState.Conflict);
        }

        public override void Finished()
        {
            // After a placement a fresh shadow is created for the next one, while the placed
            // shadow stays as a marker until the behavior removes it by id.
            _buildingShadow = BuildingShadow.Create(Product);
            GlobalAudio.Default.PlayGlobalAudioClip(GlobalAudioSfxId.PlacedBuildingShadow, Race.Neutral);
        }

        public override void Failed()
        {
            
        }

        public override void Interrupted()
        {
            // Nothing happens when no shadow is pending.
            if (_buildingShadow == null) return;

            _buildingShadow.Remove();
            _buildingShadow = null;
        }
    }
}

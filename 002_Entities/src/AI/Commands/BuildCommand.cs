using Assemblies.Common.Enums;
using Entities.Components;
using Entities.Buildings;
using UnityEngine;
using AI.Control;
using AI.Behaviors;
using Configuration.Product;
using Maps;
using Map = Maps.Map;
using Placeables;
using UnityEngine.Assertions;
using Utils;
using Entities.Units;

namespace AI.Commands
{
    /// <summary>
    /// A command to build a new building.
    /// </summary>
    public class BuildCommand : ACommand
    {
        /// <summary>
        /// The configuration of the building.
        /// </summary>
        private readonly BuildingProduct _config;

        /// <summary>
        /// The direction the building is pointing to.
        /// </summary>
        private readonly Direction _direction;

        /// <summary>
        /// The position where the building should be placed (center position).
        /// </summary>
        private readonly Vector2 _placePosition;

        /// <summary>
        /// The loyal component of the commanded entity.
        /// </summary>
        private readonly Loyal _loyal;

        /// <summary>
        /// Creates a new building command.
        /// </summary>
        /// <param name="behavior">The behavior who commanded the undersood.</param>
        /// <param name="product">The configuration of the building to build.</param>
        /// <param name="direction">The direction of the building.</param>
        /// <param name="centerPosition">The position on the map where the center of the building should be.</param>
        public BuildCommand(ABehavior behavior, BuildingProduct product, Direction direction, Vector2 centerPosition) : base(behavior)
        {
            _placePosition = centerPosition;
            _direction = direction;
            _config = product;
            _loyal = RequireComponent<Loyal>();
        }

        /// <summary>
        /// The construction entity after the command is started.
        /// </summary>
        public BuildingConstruction Construction { get; private set; }

        protected override void OnStart()
        { 
            // The construction is created here rather than in the constructor, so it exists only
            // once the command starts and Construction stays null before that.
            Construction = BuildingConstruction.Create(_config, _loyal.Player, _direction);

            // Places the construction at its center position; the worker then enters it and the
            // command ends in the same frame.
            Map.Default.Place(Construction, _placePosition, true);
            var worker = RequireComponent<Unit>();
            BuildingUtils.EnterBuilding(Construction, worker);
            Deactivate(DeactivationReason.Success);
        }
    }
}

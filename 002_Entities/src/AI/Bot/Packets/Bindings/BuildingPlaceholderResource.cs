/*
 * Binds a building slot to the building that occupies it and mirrors that link into the slot's
 * Occupied flag. Reserved marks the slot as taken before any building is attached.
 */
using AI.Bot.Configs;
using AI.Bot.Squads;
using Assemblies.Common.Enums;
using Entities.Buildings;
using Entities.Units;
using JetBrains.Annotations;
using Maps.Components;
using Services;
using UnityEngine;

namespace AI.Bot.Packets.Bindings {
    public class BuildingPlaceholderResource : Resource<BuildingUpKeepItem> {
        public bool Reserved;

        public BuildingPlaceholderResource(BuildingUpKeepItem value) : base(value) { }

        public BuildingResource _building;
        [CanBeNull]
        public BuildingResource Building {
            get => _building;
            set {
                _building = value;
                if (_building != null) {
                    Value.Placeholder.Occupied = true;
                } else {
                    Value.Placeholder.Occupied = false;
                }
            }
        }

        public override void Open() {
            Building = null;
            Reserved = false;
        }

        public override void Destroyed() {
            Open();
        }

        /// <summary>
        /// A slot counts as free only when it has no building and is not reserved.
        /// </summary>
        public override bool IsFree() {
            return _building == null && Reserved == false;
        }
    }
}

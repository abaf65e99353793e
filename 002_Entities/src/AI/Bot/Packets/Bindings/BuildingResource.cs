using Entities.Buildings;
using UnityEngine;

namespace AI.Bot.Packets.Bindings {
    /// <summary>
    /// Wraps a building. It counts as free only while it is not tied to any slot.
    /// </summary>
    public class BuildingResource : Resource<Building> {
        private BuildingPlaceholderResource _placeholder;
        public BuildingResource(Building value) : base(value) { }

        /// <summary>
        /// Setting a slot binds this building into it. Setting null empties the old slot's
        /// Building only while that slot still holds this building.
        /// </summary>
        public BuildingPlaceholderResource Placeholder {
            set {
                if (value == null && _placeholder != null && _placeholder.Building == this) {
                    _placeholder.Building = null;
                } else if (value == null && _placeholder != null && _placeholder.Building == null) {
                    _placeholder.Building = null;
                } else if (value != null) {
                    value.Building = this;
                }

                _placeholder = value;
            }
        }

        public override void Open() {
            // Frees the slot and drops the reference to it, so IsFree returns true again.
            if (_placeholder != null) {
                _placeholder.Open();
                _placeholder = null;
            }

        }

        public override void Destroyed() {
            Open();
        }

        public override bool IsFree() {
            return _placeholder == null;
        }
    }
}

/*
 * Binds a squad to a general map placeholder. The Squad setter keeps the squad's Placeholder field
 * and the placeholder's Occupied flag in step with the link.
 */
using Entities;
using Maps;
namespace AI.Bot.Packets.Bindings {
    public class SquadPlaceholderResource : Resource<Maps.Components.GeneralPlaceholder> {
        private SquadResource _squad;

        public SquadPlaceholderResource(Maps.Components.GeneralPlaceholder value) : base(value) { }

        public SquadResource Squad {
            get => _squad;
            set {
                if (_squad == value) {
                    return;
                }

                // Only clearing the link resets the old squad's Placeholder; replacing one squad
                // with another leaves the old squad's field as it was.
                if (_squad != null && value == null) {
                    _squad.Placeholder = null;
                }

                _squad = value;
                
                if (_squad != null) {
                    value.Placeholder = this;
                    Value.Occupied = true;
                } else {
                    Value.Occupied = false;
                }
            }
        }

        /// <summary>
        /// Releases the squad's units through SquadResource.Open, then clears _squad directly
        /// rather than through Squad.
        /// </summary>
        public override void Open() {
            if (_squad != null) {
                _squad.Open();
            }
            _squad = null;
        }

        public override void Destroyed() {
            Open();
        }

        public override bool IsFree() {
            return _squad == null;
        }
    }
}

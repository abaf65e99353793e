/*
 * Binds a unit to a unit placeholder slot and mirrors occupancy into the slot's Occupied flag. The
 * link is normally set through UnitResource.Placeholder.
 */
using Entities.Units;
using Maps.Components;
using UnityEngine;

namespace AI.Bot.Packets.Bindings {
    public class UnitPlaceholderResource : Resource<UnitPlaceholder> {
        private UnitResource _unit;

        public UnitPlaceholderResource(UnitPlaceholder value) : base(value) { }

        /// <summary>
        /// Write-only, and it does not update the unit's own link back to the slot.
        /// </summary>
        public UnitResource Unit {
            set {
                if (_unit == value) {
                    return;
                }
                
                _unit = value;

                if (_unit != null) {
                    Value.Occupied = true;
                } else {
                    Value.Occupied = false;
                }
            }
        }

        public override void Open() {
            if (_unit != null) {
                _unit.Open();
            }
        }

        public override void Destroyed() {
            Open();
        }

        public override bool IsFree() {
            // Checking also releases a unit that is more than 2 units away from the slot while its
            // MicroManager is not busy. An idle unit 3 units away is opened, which sets this
            // slot's Unit to null, so the call then returns true.
            if (_unit != null &&  Vector2.Distance(_unit.Value.transform.position, Value.Position) > 2f && !_unit.Value.GetComponent<MicroManager>().IsBusy()) {
                Open();
            }

            return _unit == null;
        }
    }
}

/*
 * Wraps a unit and tracks its placeholder slot and its squad. Each setter detaches the old partner
 * before attaching the new one and calls into it so that both sides agree. Priority holds the
 * priority of the request that assigned the unit.
 */
using Entities.Units;
using UnityEngine;

namespace AI.Bot.Packets.Bindings {
    public class UnitResource : Resource<Unit> {
        public int Priority;
        private UnitPlaceholderResource _placeholder;

        public UnitResource(Unit value) : base(value) { }

        /// <summary>
        /// Leaving the old slot sets its Unit to null, and its Occupied flag false, before the new
        /// slot is marked.
        /// </summary>
        public UnitPlaceholderResource Placeholder {
            set {
                if (value == _placeholder) {
                    return;
                }

                if (_placeholder != null) {
                    _placeholder.Unit = null;
                }

                _placeholder = value;
                if (_placeholder != null) {
                    _placeholder.Unit = this;
                }
            }
        }

        private SquadResource _squad;

        /// <summary>
        /// The old squad's RemoveUnit calls back into this setter with null while _squad still
        /// holds the old squad; the nested call finds the unit already removed and returns.
        /// </summary>
        public SquadResource Squad {
            set {
                if (value == _squad) {
                    return;
                }

                if (_squad != null) {
                    _squad.RemoveUnit(this);
                }

                _squad = value;
                if (_squad != null) {
                    _squad.AddUnit(this);
                }
            }
        }

        public override void Open() {
            Placeholder = null;
            Squad = null;
        }

        public override void Destroyed() {
            Open();
        }

        /// <summary>
        /// Free only when the unit has neither a slot nor a squad.
        /// </summary>
        public override bool IsFree() {
            return _placeholder == null && _squad == null;
        }
    }
}

/*
 * Describes a squad as a list of unit entries, each an id or unit product with a count, and
 * derives the squad's total cost and upkeep from them. GetMember and AddMember look entries up by
 * id and append a zero-count entry when none exists, so even lookups can grow Composition.
 * Subtracting one template from another yields per-member count differences.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AI.Bot.Squads;
using Configuration.Product;
using Economy;
using Entities.Units;
using UnityEngine;

namespace AI.Bot.Configs {
    [Serializable]
    public class SquadTemplate : IEnumerable<SquadMember> {
        public SquadPurpose Purpose;

        /// <summary>
        /// Built fresh on every read by summing each product's cost times its count; entries
        /// without a UnitProduct add nothing.
        /// </summary>
        public InGameResources Cost {
            get {
                var cost = new InGameResources();
                foreach (var member in Composition) {
                    if (member.UnitProduct == null) {
                        continue;
                    }

                    cost += member.UnitProduct.Cost * member.Count;
                }

                return cost;
            }
        }

        /// <summary>
        /// Same rule as Cost: a member whose product has upkeep 2 and Count 4 adds 8, and a member
        /// with no product adds 0.
        /// </summary>
        public int Upkeep {
            get { return Composition.Sum(member => member.UnitProduct == null ? 0 : member.UnitProduct.Upkeep * member.Count); }
        }

        public List<SquadMember> Composition = new List<SquadMember>();

        public Maps.Layer Layer;

        public SquadMember GetMember(UnitProduct product) {
            return GetMember(product.ID);
        }

        /// <summary>
        /// Never returns null: an unknown id gets a new entry with Count 0 appended to Composition.
        /// </summary>
        public SquadMember GetMember(string id) {
            var squadMember = Composition.FirstOrDefault(member => member.ID == id);
            if (squadMember == null) {
                squadMember = new SquadMember(id, 0);
                Composition.Add(squadMember);
            }

            return squadMember;
        }

        public SquadMember AddMember(Unit unit) {
            return AddMember(unit.ID);
        }

        /// <summary>
        /// A new id is first created at 0 and then incremented, so the first call for it leaves
        /// Count at 1.
        /// </summary>
        public SquadMember AddMember(string id) {
            var squadMember = GetMember(id);

            squadMember.Count++;

            return squadMember;
        }

        /// <summary>
        /// The result has one entry per member of a, with Count a.Count - b.Count, which can be
        /// negative. For example, 5 archers minus 2 gives 3. Members found only in b do not appear.
        /// </summary>
        public static SquadTemplate operator -(SquadTemplate a, SquadTemplate b) {
            var diff = new SquadTemplate();
            foreach (var squadMember in a) {
                // Looks b up by the member's id, which adds a zero-count entry to b when it is
                // missing.
                diff.Composition.Add(squadMember - b.GetMember(squadMember.ID));
            }

            return diff;
        }

        public IEnumerator<SquadMember> GetEnumerator() {
            return Composition.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return GetEnumerator();
        }
    }

    [Serializable]
    public class SquadMember {
        public string _id;
        public UnitProduct UnitProduct;
        public int Count;

        public SquadMember(UnitProduct unitProduct, int count) {
            UnitProduct = unitProduct;
            Count = count;
        }

        public SquadMember(string id, int count) {
            _id = id;
            Count = count;
        }

        /// <summary>
        /// Falls back to the product's ID when no id was stored, and caches it in _id for later
        /// reads.
        /// </summary>
        public string ID {
            get {
                if (string.IsNullOrEmpty(_id) && UnitProduct != null) {
                    _id = UnitProduct.ID;
                }

                return _id;
            }
        }

        /// <summary>
        /// The result keeps a's UnitProduct and stores no id, so its ID comes from that product.
        /// </summary>
        public static SquadMember operator -(SquadMember a, SquadMember b) {
            return new SquadMember(a.UnitProduct, a.Count - b.Count);
        }
    }
}

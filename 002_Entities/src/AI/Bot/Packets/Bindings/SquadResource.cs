/*
 * Wraps a squad together with its unit bindings, the template it should match and its placeholder.
 * The unit list is kept in step with UnitResource.Squad, whose setter calls AddUnit and
 * RemoveUnit, and each change is mirrored into the Squad itself. CurrentComposition counts the
 * units present, and FillTemplate subtracts that count from the template to show what is still
 * missing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AI.Bot.Configs;
using AI.Bot.Squads;
using Entities.Units;
using UnityEngine;

namespace AI.Bot.Packets.Bindings {
    public class SquadResource : RequestableResource<Squad>, IEnumerable<UnitResource> {
        public SquadPlaceholderResource Placeholder;

        public int SquadTemplateIndex;
        public SquadTemplate SquadTemplate;

        /// <summary>
        /// Rebuilt on every read into one reused instance, so a reference returned earlier changes
        /// after the next read.
        /// </summary>
        public SquadTemplate CurrentComposition {
            get {
                if (_currentComposition == null) {
                    _currentComposition = new SquadTemplate();
                }

                _currentComposition.Composition.Clear();

                foreach (var unit in GetUnits()) {
                    _currentComposition.AddMember(unit.Value);
                }

                return _currentComposition;
            }
        }
        
        /// <summary>
        /// For example, a template of 4 archers and a squad holding 1 gives an archer entry of 3.
        /// Units in the squad that the template lacks do not appear.
        /// </summary>
        public SquadTemplate FillTemplate {
            get {
                return SquadTemplate - CurrentComposition;
            }
        }
        
        private List<UnitResource> _units = new List<UnitResource>();
        private SquadTemplate _currentComposition;

        public SquadResource(Squad value) : base(value) { }

        /// <summary>
        /// Goes through the placeholder's Squad setter, which clears both sides of the link and the
        /// Occupied flag.
        /// </summary>
        public void ResetPlaceholder() {
            if (Placeholder != null) {
                Placeholder.Squad = null;
            }
        }

        public List<UnitResource> GetUnits() {
            return _units;
        }

        /// <summary>
        /// Duplicates are ignored, so repeated calls from the unit's setter are harmless.
        /// </summary>
        public void AddUnit(UnitResource unitResource) {
            if (_units.Contains(unitResource)) {
                return;
            }

            _units.Add(unitResource);
            Value.AddUnit(unitResource.Value);
        }

        /// <summary>
        /// Clears the unit's Squad; the nested setter call then finds the unit already removed and
        /// returns early.
        /// </summary>
        public void RemoveUnit(UnitResource unitResource) {
            if (!_units.Contains(unitResource)) {
                return;
            }

            _units.Remove(unitResource);
            Value.RemoveUnit(unitResource.Value);
            unitResource.Squad = null;
        }

        public override void Open() {
            // Iterates over a copy because each unit's Open sets its Squad to null, which removes
            // it from _units.
            foreach (var unitResource in _units.ToList()) {
                unitResource.Open();
            }
        }

        public override void Destroyed() {
            Open();
        }

        public override bool IsFree() {
            return true;
        }

        public IEnumerator<UnitResource> GetEnumerator() {
            return _units.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return GetEnumerator();
        }

        public override void ResetRequest() {
            Request = null;
        }
    }
}

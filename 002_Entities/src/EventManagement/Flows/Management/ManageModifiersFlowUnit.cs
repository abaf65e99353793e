/*
 * Applies and removes modifiers on game objects chosen in the inspector. OnExecute gathers the
 * Modifiable component from a unit collection, a list of unit data entries and a list of entities
 * into _modifiables. It then adds modifiers by class name and by config, removes modifiers by
 * class name, and finishes at once. Cleanup reuses the _modifiables from the last OnExecute to
 * take back the added modifiers when _removeAddedModifiersOnCleanup is set, so it only has an
 * effect after an execution.
 */
using System;
using System.Collections.Generic;
using Configuration.Entities;
using Entities;
using Entities.Components;
using Entities.Units;
using EventManagement.Data;
using Modifiers;
using UnityEngine;
using UnityEngine.Serialization;

namespace EventManagement.Flows.Management
{
    public class ManageModifiersFlowUnit : FlowUnit
    {
        [SerializeField]
        private UnitCollectionFlowData _unitCollectionData;

        /// <summary>
        /// Each entry is resolved with _forceCreate, so that flag decides whether a missing unit
        /// may be created to receive modifiers.
        /// </summary>
        [SerializeField]
        private List<UnitFlowData> _unitDatas;

        [SerializeField]
        private bool _forceCreate;

        [SerializeField]
        private List<Entity> _entities;

        /// <summary>
        /// This is a bare class name. It is looked up as "Modifiers." plus this name, so it must
        /// name a type in that namespace.
        /// </summary>
        [SerializeField]
        private string _addModifierClassName;

        [SerializeField]
        private List<ModifierConfig> _addModifierConfigs;

        /// <summary>
        /// FormerlySerializedAs keeps values that were saved under the old field name when the
        /// asset loads.
        /// </summary>
        [FormerlySerializedAs("_removeModifierIndetifiers"), SerializeField]
        private List<string> _removeModifierClassName;

        [SerializeField]
        private bool _removeAddedModifiersOnCleanup;

        /// <summary>
        /// Holds the targets from the latest execution; Cleanup works on this list.
        /// </summary>
        private List<Modifiable> _modifiables = new List<Modifiable>();

        protected override void OnExecute()
        {
            // A fresh list is made on each run, so targets from an earlier run are not touched
            // again. There is no duplicate check: an object reached through two sources is added
            // twice and gets each modifier twice.
            _modifiables = new List<Modifiable>();

            if (_unitCollectionData != null)
            {
                foreach (Unit unit in _unitCollectionData.GetUnits())
                {
                    if (unit == null)
                        continue;

                    Modifiable modifiable = unit.GetComponent<Modifiable>();

                    if (modifiable != null)
                    {
                        _modifiables.Add(modifiable);
                    }
                }
            }

            if (_unitDatas != null)
            {
                foreach (UnitFlowData data in _unitDatas)
                {
                    Unit unit = data.GetUnit(_forceCreate);

                    if (unit == null)
                        continue;

                    Modifiable modifiable = unit != null ? unit.GetComponent<Modifiable>() : null;

                    if (modifiable != null)
                    {
                        _modifiables.Add(modifiable);
                    }
                }
            }

            if (_entities != null)
            {
                foreach (Entity entity in _entities)
                {
                    Modifiable modifiable = entity != null ? entity.GetComponent<Modifiable>() : null;

                    if (modifiable != null)
                    {
                        _modifiables.Add(modifiable);
                    }
                }
            }

            if (_addModifierClassName != null)
            {
                // Type.GetType with a name that has no assembly part only searches the calling
                // assembly and the core library. If nothing matches, it returns null and the add
                // step is skipped.
                Type modifierType = Type.GetType($"Modifiers.{_addModifierClassName}");

                if (modifierType != null)
                {
                    foreach (Modifiable modifiable in _modifiables)
                    {
                        // float.MaxValue is passed as the second argument for every target.
                        modifiable.AddModifier(modifierType, float.MaxValue);
                    }
                }
            }

            if (_addModifierConfigs != null)
            {
                // Every config goes to every target, so 2 configs and 3 targets make 6 AddModifier
                // calls.
                foreach (ModifierConfig addModifierConfig in _addModifierConfigs)
                {
                    foreach (Modifiable modifiable in _modifiables)
                    {
                        modifiable.AddModifier(addModifierConfig);
                    }
                }
            }

            // Removal runs after both add steps, so a class named in both the add and remove
            // fields ends up removed in the same run.
            if (_removeModifierClassName != null)
            {
                foreach (string s in _removeModifierClassName)
                {
                    Type modifierType = Type.GetType($"Modifiers.{s}");

                    foreach (Modifiable modifiable in _modifiables)
                    {
                        modifiable.RemoveModifier(modifierType);
                    }
                }
            }

            // Started and Ended run back to back, so the unit completes within this call.
            Started();
            Ended();
        }

        public override void Cleanup()
        {
            // Only what was added is undone; modifiers removed by class name are not put back.
            if (_removeAddedModifiersOnCleanup)
            {
                if (_addModifierClassName != null)
                {
                    Type modifierType = Type.GetType($"Modifiers.{_addModifierClassName}");

                    foreach (Modifiable modifiable in _modifiables)
                    {
                        modifiable.RemoveModifier(modifierType);
                    }
                }

                if (_addModifierConfigs != null)
                {
                    foreach (ModifierConfig addModifierConfig in _addModifierConfigs)
                    {
                        foreach (Modifiable modifiable in _modifiables)
                        {
                            modifiable.RemoveModifier(addModifierConfig);
                        }
                    }
                }
            }
        }

        public override bool IsDone()
        {
            // Any state other than None counts as done, so the unit reports done once execution
            // has set a state.
            return State != FlowUnitState.None;
        }

        public override bool IsValid()
        {
            // The unit is valid only with at least one target source and at least one add or
            // remove action. An empty class name does not count as an action, and a unit
            // collection counts only when its own IsValid passes.
            bool isSelectingUnits = (_unitCollectionData != null && _unitCollectionData.IsValid()) || (_unitDatas != null && _unitDatas.Count > 0) || (_entities != null && _entities.Count > 0);
            bool isAddingModifiers = !String.IsNullOrEmpty(_addModifierClassName) || (_addModifierConfigs != null && _addModifierConfigs.Count > 0) || (_removeModifierClassName != null && _removeModifierClassName.Count > 0);

            return isSelectingUnits && isAddingModifiers;
        }
    }
}

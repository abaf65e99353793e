/*
 * A dropdown element: init takes args[0] as the option strings and args[1] as the starting index,
 * and each change sends the selected index to the value-changed callback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace MapEditor.Components.SelectedEditor {
    // Simple dropdown element
    public class DropDownElement : ASelectedElement {
        [SerializeField] private Dropdown _dropdown;

        public override void InitWithName(string newName,
            Action<ASelectedElement, object> valueChangedAction, object[] args) {
            base.InitWithName(newName, valueChangedAction, args);

            _dropdown.ClearOptions();
            var dropDownValues = (IEnumerable<string>) args[0];
            _dropdown.AddOptions(new List<string>(dropDownValues));

            _dropdown.value = (int) args[1];
        }

        public void OnValueChanged() {
            ValueChangedAction(this, _dropdown.value);
        }

        /// <summary>
        /// Sets the index from code, for example to reset a choice after it has been used.
        /// </summary>
        public void SetValue(int i) {
            _dropdown.value = i;
        }
    }
}

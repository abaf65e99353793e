/*
 * Reports on click whether the key given as the first init argument is held; with no argument the
 * key stays at KeyCode's default value.
 */
using System;
using UnityEngine;

namespace MapEditor.Components.SelectedEditor {
    // Send whether the key is held when the button is pressed
    public class ButtonElement : ASelectedElement {
        private KeyCode _keyCode;

        public override void InitWithName(string newName,
            Action<ASelectedElement, object> valueChangedAction, object[] args) {
            base.InitWithName(newName, valueChangedAction, args);
            if (args.Length > 0) {
                _keyCode = (KeyCode) args[0];
            }
        }

        public void OnClick() {
            ValueChangedAction(this, Input.GetKey(_keyCode));
        }

    }
}

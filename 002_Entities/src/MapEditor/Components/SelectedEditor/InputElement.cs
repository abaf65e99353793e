/*
 * A labeled text field whose initial text comes from the first init argument and whose every
 * change is reported as a string through the callback. SetInput lets callbacks rewrite the shown
 * text, e.g. after clamping.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace MapEditor.Components.SelectedEditor
{
    public class InputElement : ASelectedElement
    {
        [SerializeField] private InputField _input;

        public override void InitWithName(string newName, Action<ASelectedElement, object> valueChangedAction, object[] args)
        {
            base.InitWithName(newName, valueChangedAction, args);
            // The first argument must be a string; any other type makes the cast throw.
            _input.text = (string) args[0];
        }

        public void OnValueChanged()
        {
            ValueChangedAction(this, _input.text);
        }

        public void SetInput(string newInput)
        {
            _input.text = newInput;
        }
    }
}

/*
 * A list row with an optional icon and a button whose click reports a value through the callback
 * set in InitWithName. Sprites, non-empty strings and a third argument are picked out of args.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace MapEditor.Components.SelectedEditor
{
    public class IconNameButtonElement : ASelectedElement
    {
        [SerializeField] private Image _image;
        [SerializeField] private Text _buttonText;
        private object _value;

        public override void InitWithName(string newName, Action<ASelectedElement, object> valueChangedAction, object[] args)
        {
            base.InitWithName(newName, valueChangedAction, args);

            // Each argument is typed: a Sprite sets the icon, a non-empty string sets the button
            // text.
            foreach (var arg in args)
            {
                if (arg is Sprite sprite)
                {
                    _image.sprite = sprite;
                }

                if (arg is string text && !string.IsNullOrEmpty(text))
                {
                    _buttonText.text = text;
                }

                // With more than two args, the third is stored as the click value, whatever its
                // type.
                if (args.Length > 2)
                {
                    _value = args[2];
                }
            }

            // Rows without a sprite hide the image object.
            if (_image.sprite == null)
            {
                _image.gameObject.SetActive(false);
            }
        }

        public void OnClick()
        {
            // With no stored value, the element's Name is reported instead.
            ValueChangedAction(this, _value ?? Name);
        }
    }
}

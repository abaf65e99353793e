using System;
using UnityEngine;
using UnityEngine.UI;

namespace MapEditor.Components.SelectedEditor {
    // Base class for gui elements to select elements in map
    public abstract class ASelectedElement : MonoBehaviour {
        [SerializeField] private Text _nameText;
        protected Action<ASelectedElement, object> ValueChangedAction;
        protected string Name => _nameText.text;

        /// <summary>
        /// Null or empty name hides the label; a null _nameText is left untouched.
        /// </summary>
        public virtual void InitWithName(string newName,
            Action<ASelectedElement, object> valueChangedAction, params object[] args) {
            if (_nameText != null) {
                _nameText.text = newName;
            }

            if (_nameText != null && string.IsNullOrEmpty(newName)) {
                _nameText.gameObject.SetActive(false);
            }

            ValueChangedAction = valueChangedAction;
        }
    }
}

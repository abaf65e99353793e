/*
 * A collapsible map editor panel for general map settings, currently one toggle that locks the
 * active player slot. The instance registers itself in Awake and can also be found by a scene
 * search, and the slot setting is read and written through the toggle itself.
 */
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace MapEditor.Components.GeneralSettingsEditor
{
    public class GeneralSettingsEditor : AMapEditorComponent
    {
        [SerializeField]
        private Text _collapseButtonText;

        [SerializeField]
        private Transform _contentContainer;

        [SerializeField]
        private Toggle _lockActivePlayerToggle;

        /// <summary>
        /// The toggle's state is the only store of this setting.
        /// </summary>
        public bool LockActivePlayerSlot => _lockActivePlayerToggle.isOn;



        private static GeneralSettingsEditor _default;

        /// <summary>
        /// Awake normally fills this; the scene search covers access before Awake has run.
        /// </summary>
        public static GeneralSettingsEditor Default
        {
            get
            {
                if (!_default)
                {
                    _default = FindObjectOfType<GeneralSettingsEditor>();
                }

                return _default;
            }
        }

        private void Awake()
        {
            _default = this;
        }

        public void SetLockActivePlayerSlot(bool lockSlot)
        {
            // Setting isOn from code also fires the toggle's change event.
            _lockActivePlayerToggle.isOn = lockSlot;
        }

        [UsedImplicitly]
        public void OnLockActivePlayerChanged()
        {
        }

        [UsedImplicitly]
        public void OnCollapseClick()
        {
            // The text is flipped before IsCollapsed reads it, so the new text decides whether the
            // content is shown.
            _collapseButtonText.text = IsCollapsed() ? "-" : "+";
            _contentContainer.gameObject.SetActive(!IsCollapsed());
        }

        private bool IsCollapsed()
        {
            return _collapseButtonText.text == "+";
        }
    }
}

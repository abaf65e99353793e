/*
 * One slot of the actions panel, wrapping an ActionButton. The panel assigns a group through
 * SetAction and subscribes to the hover delegates. OnHoverEnterEvent and OnHoverExitEvent are
 * public so UI events can call them, and they do nothing for an empty slot.
 */
using Abilities;
using Abilities.Collectors;
using Abilities.Switch;
using UI.Elements;
using UnityEngine;
using UnityEngine.EventSystems;
using Utils;

namespace UI.BottomPanel.ActionsPanel
{
    public class ActionsPanelCell : MonoBehaviour
    {
        [SerializeField]
        private ActionButton _actionButton;

        public delegate void OnHoverEnter(AbilityGroup ability);

        public delegate void OnHoverExit(AbilityGroup ability);

        public OnHoverEnter OnHoverEnterDelegates;
        public OnHoverExit OnHoverExitDelegates;



        /// <summary>
        /// Read through the button, so this is the last group set, or null after a reset.
        /// </summary>
        public AbilityGroup Action => _actionButton.GetAction();

        private void Start()
        {
            // Cells are created with Instantiate and then reparented, so the scale is forced back
            // to one here.
            transform.localScale = Vector3.one;

            _actionButton.ResetAction();
        }

        public void SetAction(AbilityGroup ability)
        {
            if (ability != null)
            {
                // Action cells pass no right-click handler.
                _actionButton.SetAction(ability, null);
            }
            else
            {
                _actionButton.ResetAction();
            }
        }

        public void OnHoverEnterEvent()
        {
            if (_actionButton.GetAction() == null)
            {
                return;
            }

            OnHoverEnterDelegates?.Invoke(_actionButton.GetAction());
        }

        public void OnHoverExitEvent()
        {
            if (_actionButton.GetAction() == null)
            {
                return;
            }

            OnHoverExitDelegates?.Invoke(_actionButton.GetAction());
        }
    }
}

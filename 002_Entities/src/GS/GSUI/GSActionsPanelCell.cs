/*
 * Wraps one action button. SetAction shows the given action or, for null, resets the button to its
 * empty state, and Action reads back whatever the button holds.
 */
using GS;
using GS.GSActions;
using UnityEngine;

namespace GS.GSUI
{
    public class GSActionsPanelCell : MonoBehaviour
    {
        [SerializeField] private UI.Elements.GSActionButton _actionButton;
        public                 GSAction                 Action => _actionButton.GetAction();

        private void Start()
        {
            // SetParent keeps world scale by default, so the local scale is set back to one after
            // the panel reparents this cell.
            transform.localScale = Vector3.one;
            _actionButton.ResetAction();
        }

        public void SetAction(GSAction action)
        {
            if (action != null)
            {
                _actionButton.SetAction(action);
            }
            else
            {
                _actionButton.ResetAction();
            }
        }
    }
}

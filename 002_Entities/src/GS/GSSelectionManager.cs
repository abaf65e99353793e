/*
 * Turns mouse clicks on the hex map into a single selection and announces every change. On
 * left-button release, Update converts the mouse position to world space with the Camera on this
 * object, asks the hex map for the node there and selects the placeable on it if that placeable
 * has a GSSelectable. Tab re-posts the current selection and Escape clears it. Each change is
 * posted as SelectionChangedNotification with the selected component as payload; the action and
 * squad panels refill from it.
 */
using System.Collections.Generic;
using Entities.Components;
using Maps.GS;
using Services;
using UnityEngine;
using Utils;

namespace GS
{
    public class GSSelectionManager : MonoBehaviour
    {
        public List<GSSelectable> Selectables = new List<GSSelectable>();
        public GSSelectable                 Selected;
        public GSPlayer                 Player;

        private static GSSelectionManager _default;
        public static GSSelectionManager Default {
            get
            {
                if (_default == null)
                {
                    _default = FindObjectOfType<GSSelectionManager>();
                }
                return _default;
            }
        }
        /// <summary>
        /// The payload is the Selected component, or null after Deselect.
        /// </summary>
        public const   string SelectionChangedNotification = "SelectionManager.SelectionUpdated";

        private Camera _camera;

        public void Awake()
        {
            // The camera must sit on this same object; Update relies on it for ScreenToWorldPoint.
            _camera = GetComponent<Camera>();

            _default  = this;
        }

        public void Update()
        {
            if (InputManager.GetMouseButtonUp(0, InputControlTaken.Any))
            {
                var node = HexMap.Default.GetNode(_camera.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, 0)));
                // Clicks outside the map, or on a node with nothing selectable, leave the current
                // selection unchanged.
                if (node == null)
                {
                    return;
                }
                
                if (node.Placeable != null && node.Placeable.GetComponent<GSSelectable>() != null)
                {
                    GSSelectable selectableComponent = node.Placeable.GetComponent<GSSelectable>();
                    Select(selectableComponent);
                }
            }
            
            if (InputManager.GetKeyUp(KeyCode.Tab))
            {
                SelectedChanged();
            }
            
            if(InputManager.GetKeyUp(KeyCode.Escape))
            {
                Deselect();
            }
        }

        public bool HasControl()
        {
            if (Selected == null)
            {
                return false;
            }
            
            // Control means the selection is a loyal unit or a loyal building; GSSelectable only
            // ever assigns LoyalUnit or Other.
            return Selected.GetSelectableType() == SelectableType.LoyalUnit || Selected.GetSelectableType() == SelectableType.LoyalBuilding;
        }

        void SelectedChanged()
        {
            NotificationCenter.Default.PostNotification(SelectionChangedNotification, this, Selected);
        }

        public void Deselect()
        {
            if (Selected != null)
            {
                Selected.Deselect();
            }

            Selected = null;
            SelectedChanged();
        }

        /// <summary>
        /// The previous selection is deselected before the new one is selected.
        /// </summary>
        public void Select(GSSelectable selectable)
        {
            // Selecting the object that is already selected skips Deselect, so it receives another
            // Selected message with no Deselected in between.
            if (Selected != null && Selected != selectable)
            {
                Selected.Deselect();
            }

            Selected = selectable;
            selectable.Select();
            SelectedChanged();
        }
    }
}

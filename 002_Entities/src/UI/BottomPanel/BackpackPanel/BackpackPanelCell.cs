/*
 * One backpack slot that shows hover tooltips and lets items be rearranged by dragging. Start
 * caches the parent container's rect and every sibling cell. BeginDrag creates a floating copy of
 * the icon on the UI overlay and hides the button. Drag moves the copy, kept inside the container,
 * and outlines the cell beneath it. Drop finds the cell under the pointer and swaps the Position
 * and shortcut of the two groups, then posts a refresh notification and destroys the copy. The
 * cells themselves never move; only the groups' positions change.
 */
using System.Collections.Generic;
using Abilities;
using JetBrains.Annotations;
using Services;
using UI.Elements;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UI.BottomPanel.BackpackPanel
{
    public class BackpackPanelCell : MonoBehaviour
    {
        [SerializeField]
        private ActionButton _actionButton;

        [SerializeField]
        private RectTransform _actionButtonRectTransform;

        [SerializeField]
        private Outline _outline;

        public delegate void OnHoverEnter(AbilityGroup ability);

        public delegate void OnHoverExit(AbilityGroup ability);

        public OnHoverEnter OnHoverEnterDelegates;
        public OnHoverExit OnHoverExitDelegates;

        private Image _dragImage;
        private RectTransform _containerRectTransform;

        /// <summary>
        /// The index in this list is compared with child sibling indices in Drop, so it relies on
        /// the parent's children being exactly these cells, in child order.
        /// </summary>
        private readonly List<BackpackPanelCell> _siblings = new List<BackpackPanelCell>();

        private void Start()
        {
            transform.localScale = Vector3.one;

            _containerRectTransform = transform.parent.GetComponent<RectTransform>();

            _siblings.Clear();
            // The panel creates all cells in its Awake loop, so by the time Start runs every
            // sibling already exists.
            _siblings.AddRange(transform.parent.GetComponentsInChildren<BackpackPanelCell>());

            _dragImage = null;
        }

        /// <summary>
        /// A null group resets the button. Otherwise the right-click action is passed on, which the
        /// backpack panel uses for dropping.
        /// </summary>
        public void SetAction(AbilityGroup ability, UnityAction<AbilityGroup> rightClickAction)
        {
            if (ability != null)
            {
                _actionButton.SetAction(ability, rightClickAction);
            }
            else
            {
                _actionButton.ResetAction();
            }
        }

        [UsedImplicitly]
        public void OnHoverEnterEvent()
        {
            if (_actionButton.GetAction() == null)
            {
                return;
            }

            OnHoverEnterDelegates?.Invoke(_actionButton.GetAction());
        }

        [UsedImplicitly]
        public void OnHoverExitEvent()
        {
            if (_actionButton.GetAction() == null)
            {
                return;
            }

            OnHoverExitDelegates?.Invoke(_actionButton.GetAction());
        }

        [UsedImplicitly]
        public void BeginDrag(BaseEventData data)
        {
            var pointerEventData = (PointerEventData) data;
            if (_actionButton.GetAction() != null)
            {
                // The drag image is parented to the overlay and placed last, so it draws above the
                // rest of the UI.
                _dragImage = new GameObject("BackpackDragItem").AddComponent<Image>();
                _dragImage.transform.SetParent(UIOverlay.Default.transform);
                _dragImage.transform.SetAsLastSibling();
                _dragImage.sprite = _actionButton.GetAction().Icon.Sprite;
                // It matches the button's on-screen size and starts at the pointer.
                _dragImage.rectTransform.sizeDelta = _actionButtonRectTransform.rect.size;
                _dragImage.transform.position = pointerEventData.position;
                // The button is hidden so the slot looks empty while its item is being carried.
                _actionButton.gameObject.SetActive(false);
                HighlightSiblings(pointerEventData.position);
            }
        }

        [UsedImplicitly]
        public void Drag(BaseEventData data)
        {
            var pointerEventData = (PointerEventData) data;
            if (_dragImage != null)
            {
                // The image is clamped to the container, and highlighting follows the clamped
                // position. Drop, however, tests the raw pointer position.
                _dragImage.transform.position = ConstrainPosition(pointerEventData.position);
                HighlightSiblings(_dragImage.transform.position);
            }
        }

        [UsedImplicitly]
        public void Drop(BaseEventData data)
        {
            if (_dragImage != null)
            {
                var pointerEventData = (PointerEventData) data;
                // The result is -1 when the pointer is over no cell. Dropping back on the same
                // cell changes nothing.
                var siblingIndex = HighlightSiblings(pointerEventData.position);
                if (siblingIndex >= 0 &&
                    transform.GetSiblingIndex() != siblingIndex)
                {
                    // The target is found by child index. For example, dragging from slot 1 onto
                    // slot 4 gives slot 4's group Position 1 and the shortcut for 1, then gives
                    // this group Position 4 and the shortcut for 4. An empty target simply
                    // receives this item.
                    var siblingCell = transform.parent.GetChild(siblingIndex).GetComponent<BackpackPanelCell>();
                    if (siblingCell._actionButton.GetAction() != null)
                    {
                        //swap sibling with me
                        siblingCell._actionButton.GetAction().SetPosition(transform.GetSiblingIndex());
                        siblingCell._actionButton.GetAction().SetShortcut(Entities.Components.Backpacker.GetShortcutForPosition(transform.GetSiblingIndex()));
                    }

                    if (_actionButton.GetAction() != null)
                    {
                        //move me to siblingIndex
                        _actionButton.GetAction().SetPosition(siblingIndex);
                        _actionButton.GetAction().SetShortcut(Entities.Components.Backpacker.GetShortcutForPosition(siblingIndex));
                    }
                    
                    // Only group data changed here, so a refresh is requested instead of
                    // reassigning the cells directly.
                    NotificationCenter.Default.PostNotification("AbilityGroupManager.RefreshAbilitiesNotification", null);
                }

                // The drag image is removed and the button shown again whether or not the drop
                // moved anything.
                Destroy(_dragImage.gameObject);
                _dragImage = null;
                _actionButton.gameObject.SetActive(true);
            }

            // Passing the screen origin removes the outline from every cell that does not contain
            // that point.
            HighlightSiblings(Vector2.zero);
        }

        private void SetHighlighted(bool highlighted)
        {
            _outline.enabled = highlighted;
        }

        /// <summary>
        /// Outlines every cell containing the screen point and clears the rest. It returns the
        /// index of the last cell that matched, or -1 if none did.
        /// </summary>
        private int HighlightSiblings(Vector2 position)
        {
            var index = -1;
            for (var i = 0; i < _siblings.Count; i++)
            {
                var s = _siblings[i];
                if (RectTransformUtility.RectangleContainsScreenPoint(s.GetComponent<RectTransform>(), position))
                {
                    s.SetHighlighted(true);
                    index = i;
                }
                else
                {
                    s.SetHighlighted(false);
                }
            }

            return index;
        }

        /// <summary>
        /// Clamps a point to the container shrunk by one button size on each side. For example,
        /// with a container from 0 to 600 wide and a 60-wide button, x is held between 60 and 540.
        /// </summary>
        private Vector2 ConstrainPosition(Vector2 position)
        {
            var minConstrain = RectTransformToScreenSpace(_containerRectTransform).min + _actionButtonRectTransform.rect.size;
            var maxConstrain = RectTransformToScreenSpace(_containerRectTransform).max - _actionButtonRectTransform.rect.size;

            position.x = Mathf.Clamp(position.x, minConstrain.x, maxConstrain.x);
            position.y = Mathf.Clamp(position.y, minConstrain.y, maxConstrain.y);

            return position;
        }

        /// <summary>
        /// Treats the transform's position as the centre of its scaled rect. A 200 by 100 rect at
        /// scale 1 positioned at (300, 50) therefore spans from (200, 0) to (400, 100).
        /// </summary>
        private static Rect RectTransformToScreenSpace(RectTransform transform)
        {
            var size = Vector2.Scale(transform.rect.size, transform.lossyScale);
            return new Rect((Vector2) transform.position - size * 0.5f, size);
        }
    }
}

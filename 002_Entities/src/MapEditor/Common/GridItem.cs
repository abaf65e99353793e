/*
 * A clickable cell for a UI grid: Setup stores an index, an icon, tooltip text and a click
 * callback, and Unity's event system then drives the cell through its pointer handlers. A click
 * hands the stored index back to the callback, and hovering shows the tooltip child only when the
 * tooltip text was not empty.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MapEditor.Common
{
    public class GridItem : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
    {
        [SerializeField]
        private Image _frameImage;

        [SerializeField]
        private Transform _tooltip;
        [SerializeField]
        private Image _icon;

        private Action<int> _onClickAction;
        private int _index;
        private bool _hasTooltip;

        /// <summary>
        /// Both the tooltip and the frame start hidden, so a cell shows neither until it is hovered
        /// or SetActive(true) is called.
        /// </summary>
        private void Awake()
        {
            _tooltip.gameObject.SetActive(false);
            _frameImage.enabled = false;
        }

        public void Setup(int index, Sprite icon, string tooltip, Action<int> onClick)
        {
            _index = index;
            _icon.sprite = icon;
            _onClickAction = onClick;
            // The search includes inactive children, which is needed because Awake has already
            // hidden the tooltip object.
            _tooltip.GetComponentInChildren<Text>(true).text = tooltip;
            // A null or empty tooltip still sets the label, but hovering will then never show it.
            _hasTooltip = !string.IsNullOrEmpty(tooltip);
        }

        public void SetActive(bool active)
        {
            _frameImage.enabled = active;
        }

        [UsedImplicitly]
        public void OnPointerClick(PointerEventData eventData)
        {
            // Until Setup has been called the callback is null and clicks are ignored.
            _onClickAction?.Invoke(_index);
        }

        [UsedImplicitly]
        public void OnPointerEnter(PointerEventData eventData)
        {
            if (_hasTooltip)
            {
                _tooltip.gameObject.SetActive(true);
            }
        }

        [UsedImplicitly]
        public void OnPointerExit(PointerEventData eventData)
        {
            if (_hasTooltip)
            {
                _tooltip.gameObject.SetActive(false);
            }
        }
    }
}

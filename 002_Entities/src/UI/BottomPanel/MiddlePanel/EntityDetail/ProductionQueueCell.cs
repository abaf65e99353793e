/*
 * Shows one production task as a clickable icon: SetTask picks the product icon for the owner's
 * race and tints it with the army color, and a pointer click passes the task to OnClickDelegates.
 */
using Abilities.Response;

using Entities.Components;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using Utils;

namespace UI.BottomPanel.MiddlePanel.EntityDetail
{
    public class ProductionQueueCell : MonoBehaviour, IPointerClickHandler
    {
        [SerializeField]
        private Image _image;

        /// <summary>
        /// Multicast callback that ProductionQueue subscribes to in its Awake.
        /// </summary>
        public OnClick OnClickDelegates;

        public delegate void OnClick(ProductionTask task);

        private ProductionTask _task;

        private void Awake()
        {
            // A material instance of its own, so the texture and color set in SetTask change only
            // this cell's Image.
            _image.material = new Material(_image.material);
        }

        public void SetTask(ProductionTask task, Loyal taskLoyal)
        {
            _task = task;
            // An empty cell hides its image; the earlier sprite and material stay behind the
            // disabled Image.
            _image.enabled = _task != null;

            if (_task == null)
            {
                return;
            }

            // Use the players race by default
            Assemblies.Common.Enums.Race race = Assemblies.Common.Enums.Race.Order;

            // If we have a taskLoyal with an entity, we want to use its race
            if ((taskLoyal != null) && (taskLoyal.GetEntity() != null))
            {
                race = taskLoyal.GetEntity().Race;
            }

            // Attempt to get the icon for the requested race (usually the players)
            Configuration.Icon icon = _task.Product.IconConfig.GetIcon(race);
            _image.sprite = icon?.Sprite;
            if (icon != null)
            {
                _image.material.SetTexture("_MainTexture", icon.Sprite.texture);
                // Gray is used when no Loyal is supplied.
                _image.material.SetColor("_Color", taskLoyal != null ? taskLoyal.GetArmyColor() : Color.gray);
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // Clicks do nothing while input is blocked, when the cell has no task, or when nobody
            // has subscribed.
            if (InputManager.InputBlocked)
            {
                return;
            }

            if (_task != null && OnClickDelegates != null)
            {
                OnClickDelegates(_task);
            }
        }
    }
}

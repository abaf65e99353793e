/*
 * Queue slot that shows a product's Order-race icon or nothing, and on click asks the production
 * panel to remove the entry at its Index.
 */
using GS.GSUnits;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace GS.GSUI
{
    public class GSProductionQueueCell : MonoBehaviour, IPointerClickHandler {
        [SerializeField]
        private Image _image;

        /// <summary>
        /// GSProductionQueue sets this when it creates the cell, and it must match the entry's
        /// position in the panel's Products.
        /// </summary>
        public int Index;

        private void Awake() {
            _image.material = new Material(_image.material);
        }

        public void SetProduct(GSUnitProduct product) {
            _image.enabled = true;
            _image.sprite = product.IconConfig.GetSprite(Assemblies.Common.Enums.Race.Order);
        }

        public void ResetProduct() {
            _image.enabled = false;
        }

        public void OnPointerClick(PointerEventData eventData) {
            GSProductionPanel.Default.RemoveFromProduction(Index);
        }
    }
}

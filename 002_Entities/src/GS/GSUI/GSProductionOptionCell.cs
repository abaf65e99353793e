/*
 * Clickable icon for one producible unit: SetProduct stores the product and shows its Order-race
 * sprite, and a click adds that product to the shared production panel.
 */
using GS.GSUnits;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace GS.GSUI
{
    public class GSProductionOptionCell : MonoBehaviour, IPointerClickHandler {
        [SerializeField]
        private Image _image;

        private GSUnitProduct _product;
        
        private void Awake() {
            // Each cell gets its own copy of the material, so changes to one cell's material leave
            // the other cells and the shared asset unchanged.
            _image.material = new Material(_image.material);
        }

        public void SetProduct(GSUnitProduct product) {
            _product = product;
            
            _image.sprite = product.IconConfig.GetSprite(Assemblies.Common.Enums.Race.Order);
        }

        public void OnPointerClick(PointerEventData pointerEventData) {
            GSProductionPanel.Default.AddToProduction(_product);
        }
    }
}

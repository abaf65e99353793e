/*
 * Clicking this element starts training the current squad on the panel returned by
 * GSProductionPanel.Default.
 */
using GS.GSUI;
using UnityEngine;
using UnityEngine.EventSystems;

namespace UI.Elements
{
    public class GSBuildButton : MonoBehaviour, IPointerClickHandler {
        public void OnPointerClick(PointerEventData eventData) {
            GS.GSUI.GSProductionPanel.Default.StartProducing();
        }
    }
}

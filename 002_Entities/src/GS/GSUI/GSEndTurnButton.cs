/*
 * Ends the active player's turn when this object is clicked through the UI event system.
 */
using Maps.GS;
using UnityEngine;
using UnityEngine.EventSystems;

namespace GS.GSUI
{
    public class GSEndTurnButton : MonoBehaviour, IPointerClickHandler
    {
        public void OnPointerClick(PointerEventData eventData)
        {
            GSTurnManager.Default.EndActivePlayerTurn();
        }
    }
}

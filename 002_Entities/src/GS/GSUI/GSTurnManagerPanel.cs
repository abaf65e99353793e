/*
 * Shows the current round number and the active player's name, refreshing at Start and on every
 * PlayerTurnStart notification. Both values are read from GSTurnManager.Default, and nothing
 * changes while no player is active.
 */
using JetBrains.Annotations;
using Services;
using UnityEngine;
using UnityEngine.UI;

namespace GS.GSUI
{
    public class GSTurnManagerPanel : MonoBehaviour
    {
        public GSEndTurnButton EndTurnButton;
        public Text            TurnInfo;
        public Text            TurnPlayerInfo;

        private static GSPlayerManager _default;

        public static GSPlayerManager Default {
            get
            {
                if (_default == null)
                {
                    _default = FindObjectOfType<GSPlayerManager>();
                }
                return _default;
            }
        }
        
        public void Awake()
        {
            NotificationCenter.Default.AddObserver(OnNewTurn, GSTurnManager.PlayerTurnStart);
        }

        public void Start()
        {
            UpdateTurnInfo();
        }

        public void OnDestroy()
        {
            NotificationCenter.Default.RemoveObserver(OnNewTurn, null);
        }

        private void OnNewTurn(Notification notification)
        {
            UpdateTurnInfo();
        }

        private void UpdateTurnInfo()
        {
            if (GSTurnManager.Default.ActivePlayer == null)
            {
                return;
            }
            
            // For example, round 2 shows "2 Turns".
            TurnInfo.text       = GSTurnManager.Default.Turn + " Turns";
            TurnPlayerInfo.text = GSTurnManager.Default.ActivePlayer.PlayerName;
        }
    }
}

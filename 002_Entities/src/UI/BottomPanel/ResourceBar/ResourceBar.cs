/*
 * Shows the active player's wood, gold, population and upkeep and refreshes them when that
 * player's resources or loyal set change, or when one of its productions changes status. The
 * active player is captured once in Start. Notifications that arrive before then are dropped by
 * the null checks. Every refresh goes through UpdateStats, which rewrites all four fields
 * together.
 */
using System;
using Entities.Components;
using JetBrains.Annotations;
using Services;
using UnityEngine;
using UnityEngine.UI;
using Supplies;

namespace UI.BottomPanel.ResourceBar
{
    /// <summary>
    ///     Displays the current resources as overlay and updates them when required.
    /// </summary>
    public class ResourceBar : MonoBehaviour
    {
        [SerializeField] private Text _gold;
        [SerializeField] private Text _wood;
        [SerializeField] private Text _food;
        [SerializeField] private Text _upkeep;

        private Player _activePlayer;

        [UsedImplicitly]
        private void Start()
        {
            _activePlayer = PlayerManager.Default.GetActive();
            UpdateStats();
        }

        [UsedImplicitly]
        void Awake()
        {
            // Both the Player notifications and the production observer are removed in OnDestroy.
            NotificationCenter.Default.AddObserver(OnPlayerNotification, "Player.ResourcesChangedNotification");
            NotificationCenter.Default.AddObserver(OnPlayerNotification, "Player.LoyalAddedNotification");
            NotificationCenter.Default.AddObserver(OnPlayerNotification, "Player.LoyalRemovedNotification");
            NotificationCenter.Default.AddObserver(OnProductionNotification, "Production.ProductionStatusChanged");
        }

        [UsedImplicitly]
        void OnDestroy()
        {
            NotificationCenter.Default.RemoveObserver(OnPlayerNotification);
            NotificationCenter.Default.RemoveObserver(OnProductionNotification);
        }

        private void OnPlayerNotification(Notification notification)
        {
            // The sender must be the very player captured in Start; events from other players are
            // ignored.
            if (_activePlayer == null || notification.Sender as Player != _activePlayer){ return; }
            UpdateStats();
        }

        private void OnProductionNotification(Notification notification)
        {
            Entities.Components.Production production = notification.Sender as Entities.Components.Production;
            // Only productions whose Loyal is owned by the active player trigger a refresh.
            if (_activePlayer == null || production == null || !_activePlayer.IsOwned(production.GetComponent<Loyal>()))
            {
                return;
            }

            UpdateStats();
        }

        /// <summary>
        ///     Updates the UI
        /// </summary>
        void UpdateStats()
        {
            // This relies on _activePlayer being set, which Start does before its first call.
            _wood.text = _activePlayer.GetResourceStat(EResourceType.Wood).ToString();
            _gold.text = _activePlayer.GetResourceStat(EResourceType.Gold).ToString();

            int currentPopulation = _activePlayer.GetUsedPopulation();
            int providedPopulation = _activePlayer.GetProvidedPopulation();
            _food.text = $"{currentPopulation}/{providedPopulation}";
            // Population turns red once used reaches provided: 9/10 is white, and 10/10 is red.
            _food.color = (currentPopulation < providedPopulation) ? Color.white : Color.red;

            UpkeepLevel level;
            // One call returns both the percentage text and the level that picks the colour. A
            // level outside the three handled cases throws.
            _upkeep.text = $"{_activePlayer.GetCurrentUpkeepPercentage(out level)}%";
            switch (level)
            {
                case UpkeepLevel.None:
                    _upkeep.color = Player.NoUpkeepColor;
                    break;
                case UpkeepLevel.Low:
                    _upkeep.color = Player.LowUpkeepColor;
                    break;
                case UpkeepLevel.High:
                    _upkeep.color = Player.HighUpkeepColor;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}

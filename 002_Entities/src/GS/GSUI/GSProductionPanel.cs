/*
 * Drives the production UI for the selected building. On a selection notification it takes that
 * building's GSProduction and refreshes the option grid, the queue and the turn labels. Clicks in
 * option and queue cells reach it through the static Default instance and add entries to Products
 * or remove them. While the building has no build order of its own, BuildOrder is a preview
 * assembled from Products. StartProducing hands that order to TrainSquad and then clears Products
 * through UpdateData.
 */
using System.Collections.Generic;
using GS.GSUnits;
using Services;
using UnityEngine;
using UnityEngine.UI;

namespace GS.GSUI
{
    public class GSProductionPanel : MonoBehaviour {
        public GSProduction Production;
        public GSProductionQueue ProductionQueue;
        public GSProductionOptions ProductionOptions;

        public Text CurrentUnitRemainingTurns;
        public Text SquadRemainingTurns;

        public readonly List<GSUnitProduct> Products = new List<GSUnitProduct>();

        /// <summary>
        /// Returns the building's own order when it has one. Otherwise it returns a new
        /// SquadBuildOrder queued from Products on every read, so changes made to that returned
        /// object are not kept. Production must be set before this is read.
        /// </summary>
        public SquadBuildOrder BuildOrder {
            get {
                if (Production.BuildOrder != null) {
                    return Production.BuildOrder;
                }
                else {
                    var order = new SquadBuildOrder();
                    foreach (var product in Products) {
                        order.Queue(product);
                    }

                    return order;
                }
            }
        }
        
        private static GSProductionPanel _default;
        /// <summary>
        /// The panel is looked up on first use and cached. Unity's null check makes it search again
        /// once the cached panel is destroyed, and it returns null when no panel exists.
        /// </summary>
        public static GSProductionPanel Default {
            get {
                if (_default == null) {
                    _default = FindObjectOfType<GSProductionPanel>();
                }
                return _default;
            }
        }
        
        protected void Awake() {
            // Both observers are registered here and removed in OnDestroy.
            NotificationCenter.Default.AddObserver(OnSelectionChanged, "SelectionManager.SelectionUpdated");
            NotificationCenter.Default.AddObserver(OnNewTurn, "TurnManager.TurnStartNotification");
            // A panel with no Production assigned starts hidden and is shown once a selection
            // provides a building with production.
            gameObject.SetActive(Production != null);
        }

        public bool CanQueueSquad() {
            // Queuing is allowed only while the current order, whether the building's own or the
            // preview, has not started.
            return !BuildOrder.Started;
        }

        public void StartProducing() {
            // After training begins, UpdateData clears Products and redraws from the order the
            // building now reports.
            Production.TrainSquad(BuildOrder);
            UpdateData();
        }

        public void AddToProduction(GSUnitProduct product) {
            // Entries added while the building already has its own order do not appear in the
            // queue, because BuildOrder then ignores Products.
            Products.Add(product);
            UpdateQueue();
        }

        public void RemoveFromProduction(int index) {
            // The index comes from the clicked queue cell and must be below Products.Count,
            // because List.RemoveAt throws otherwise.
            Products.RemoveAt(index);
            UpdateQueue();
        }

        protected void OnDestroy() {
            NotificationCenter.Default.RemoveObserver(OnSelectionChanged, "SelectionManager.SelectionUpdated");
            NotificationCenter.Default.RemoveObserver(OnNewTurn, "TurnManager.TurnStartNotification");
        }
        
        private void OnSelectionChanged(Notification notification) {
            // UserInfo is expected to hold the selected GSSelectable. Any other value, or a
            // selectable without a GSProduction, is ignored, and the panel keeps showing its
            // current building.
            var production = (notification.UserInfo as GSSelectable)?.GetComponent<GSProduction>();
            
            if (production == null) {
                return;
            }
            
            Production = production;
            
            Products.Clear();
            
            gameObject.SetActive(Production != null);
            
            UpdateData();
        }

        private void OnNewTurn(Notification notification) {
            // Before any building with production is chosen there is nothing to refresh.
            if (Production != null) UpdateData();
        }

        /// <summary>
        /// Clearing first keeps the preview order empty when the building has no order of its own.
        /// It runs on each new turn as well, once a production is shown.
        /// </summary>
        private void UpdateData() {
            Products.Clear();
            UpdateOptions();
            UpdateQueue();
            UpdateInfo();
        }
        
        private void UpdateOptions() {
            ProductionOptions.Fill(Production.Products);
        }
        
        private void UpdateQueue() {
            ProductionQueue.Fill(BuildOrder.QueuedUnits);
        }

        private void UpdateInfo() {
            // The two labels read BuildOrder separately, so when the building has no order each
            // label gets its own preview built from Products.
            CurrentUnitRemainingTurns.text = "Current Unit: " + BuildOrder.CurrentTurnsRemaining;
            SquadRemainingTurns.text = "Squad: " + BuildOrder.TurnsRemaining;
        }
    }
}

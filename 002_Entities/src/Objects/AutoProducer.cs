/*
 * Keeps a fixed list of requested units filled by queuing them at Production buildings within a
 * radius of this object. QueueProduction skips products already queued or in progress nearby and
 * gives each remaining one to the least-loaded building. Before queuing, it credits that
 * building's player with the product's wood and gold cost. A notification observer registered in
 * Awake puts each created unit into an empty slot whose product ID matches. Update fires the
 * completion event once all slots hold units, clears them, and then queues again or re-arms the
 * timer with _productionPause.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Abilities.Response;
using Assemblies.Common;
using Assemblies.Common.Enums;
using Configuration.Product;
using Entities.Components;
using Entities.Units;
using EventManagement.Data;
using EventManagement.Events;
using EventManagement.Flows;
using JetBrains.Annotations;
using Level;
using Services;
using Supplies;
using UnityEngine;
using UnityEngine.Events;
using Utils;

namespace Objects {
	[Serializable]
	public class AutoProducerCompletedUnityEvent : UnityEvent<List<Unit>> {}

	public class AutoProducer : MonoBehaviour {
		[SerializeField] private List<UnitFlowData> _productionList = new List<UnitFlowData>();
		[SerializeField] private float _productionLookupRadius;

		[SerializeField] private FlowPlaceholder _rallypointPlaceholder;

		[SerializeField] private TimerEvent _timerEvent;
		[SerializeField] private int _productionPause;

		[SerializeField] private AutoProducerCompletedUnityEvent _onProductionCompleteEvent;

		private void Awake() {
			NotificationCenter.Default.AddObserver(OnProductionTaskComplete, "UnitProduct.UnitCreatedNotification");
		}

		private void Start() {
			foreach (var ufd in _productionList) {
				// Chaos entries keep their product; every other entry is swapped for its Chaos
				// replacement.
				if (ufd.Player.Race == Race.Chaos) {
					continue;
				}

				if (ufd.UnitProduct != null) {
					ufd.SetUnitProduct(SkirmishDotO.Default.GetChaosProductReplacement(ufd.UnitProduct));
				}
			}

			if (_timerEvent == null || _timerEvent.Triggered) {
				// The first queue waits until the end of the frame, and happens only when there is
				// no timer or it has already triggered.
				StartCoroutine(ExecuteDelayed(QueueProduction));
			}
		}

		private void OnDestroy() {
			NotificationCenter.Default.RemoveObserver(OnProductionTaskComplete);
		}

		private void OnProductionTaskComplete(Notification notification) {
			var production = notification.Sender as Production;
			if (production == null) {
				return;
			}

			// Only units from a building currently inside the lookup radius count.
			var productions = GetProductionsInRadius();
			if (!productions.Contains(production)) {
				return;
			}

			var unit = notification.UserInfo as Unit;
			if (unit == null) {
				return;
			}

			// Fills the first empty slot whose product ID equals the unit's ID; a unit that
			// matches no slot is ignored.
			var unitFlowData = _productionList.FirstOrDefault(ufd =>
				ufd.GetUnitOrNull() == null && ufd.UnitProduct != null && ufd.UnitProduct.ID == unit.ID
			);
			if (unitFlowData != null) {
				unitFlowData.SetUnit(unit);
			}
		}

		[UsedImplicitly]
		public void QueueProduction() {
			var requestedProducts = _productionList
				.Where(ufd => ufd.GetUnitOrNull() == null && ufd.UnitProduct != null)
				.Select(ufd => ufd.UnitProduct)
				.ToList();

			if (requestedProducts.Count == 0) {
				return;
			}

			var productions = GetProductionsInRadius();

			foreach (var production in productions) {
				var producing = GetProducts(production);

				// RemoveAll drops every matching request; for example, requests [A, A, B] with A
				// already being processed become [B].
				requestedProducts.RemoveAll(rp => producing.Contains(rp));
			}

			var sortedAvailableProduction = productions.Where(p => !p.IsQueueFull()).ToList();

			if (sortedAvailableProduction.Count == 0) {
				return;
			}
			
			while (requestedProducts.Count > 0) {
				// Re-sorted on each pass so each product goes to the building with the fewest
				// queued tasks; the loop stops once that building is full.
				var production = sortedAvailableProduction.OrderBy(p => p.GetTasks().Count()).FirstOrDefault();

				if (production == null || production.IsQueueFull()) {
					break;
				}
				
				var player = production.GetComponent<Loyal>().Player;
				// The upkeep values returned here are not used.
				player.AddResource(EResourceType.Wood, requestedProducts[0].Cost.Wood, out var upkeep);
				player.AddResource(EResourceType.Gold, requestedProducts[0].Cost.Gold, out upkeep);
				
				production.QueueTask(new ProductionTask(requestedProducts[0]), false);
				requestedProducts.Remove(requestedProducts[0]);
				production.SetRallyPoint(_rallypointPlaceholder.transform.position, new RaycastHit2D[0], 0);
			}
		}

		private List<Production> GetProductionsInRadius() {
			var hits = Physics2D.OverlapCircleAll(transform.position, _productionLookupRadius, Mask.Building.GetMask());

			return hits.Select(hit => hit.GetComponent<Production>()).Where(p => p != null).ToList();
		}

		private void Update() {
			if (_timerEvent != null && !_timerEvent.Triggered) {
				return;
			}

			// Waits until every slot has a unit; with an empty list this check passes, and the
			// event then fires with an empty list.
			if (_productionList.Any(ufd => ufd.GetUnitOrNull() == null)) {
				return;
			}

			var units = _productionList
				.Select(ufd => ufd.GetUnit())
				.ToList();

			_onProductionCompleteEvent?.Invoke(units);

			// Clearing the slots makes the next QueueProduction request every product again.
			_productionList.ForEach(ufd => { ufd.SetUnit(null); });

			if (_timerEvent == null) {
				QueueProduction();
			} else {
				// Re-arming the timer makes Update return early until it triggers again after
				// _productionPause.
				_timerEvent.ElapsedTime = 0;
				_timerEvent.TriggerTime = _productionPause;
				_timerEvent.Triggered = false;
			}
		}

		private List<UnitProduct> GetProducts(Production production) {
			var products = new List<UnitProduct>();
			if (production == null) {
				return products;
			}

			if (production.IsProcessingTask()) {
				products.Add(production.GetProcessingTask().Product as UnitProduct);
			}

			products.AddRange(production.GetTasks().Select(pt => pt.Product as UnitProduct));
			return products.Where(p => p != null).ToList();
		}

		private IEnumerator ExecuteDelayed(System.Action action) {
			yield return new WaitForEndOfFrame();
			action();
		}
		
		private void OnDrawGizmos() {
			Gizmos.color = Color.yellow;
			Gizmos.DrawWireSphere(transform.position, _productionLookupRadius);
		}
	}
}

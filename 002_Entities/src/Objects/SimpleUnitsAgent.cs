/*
 * Directs a group of units to attack a chosen player's buildings. Once per second it picks a
 * target by walking the building product list in order and taking the first living building of the
 * first product that has one. It then queues an attack-move on that target for every living unit
 * in the collection whose Commanded component is not busy. Units are added to the collection from
 * outside through AddUnits.
 */
using System.Collections.Generic;
using System.Linq;
using Abilities.Response;
using AI;
using AI.Behaviors.Attack;
using Configuration.Product;
using Control;
using Entities.Buildings;
using Entities.Components.Control;
using EventManagement.Data;
using JetBrains.Annotations;
using UnityEngine;

namespace Objects
{
	public class SimpleUnitsAgent : MonoBehaviour
	{
		[SerializeField] private UnitCollectionFlowData _unitCollectionData;
		[SerializeField] private Player _targetPlayer;
		[SerializeField] private List<BuildingProduct> _targetableBuildings = new List<BuildingProduct>();

		/// <summary>
		/// Starts at 0, so the first check runs on the first Update that has targets configured.
		/// </summary>
		private float _pauseTime;

		[UsedImplicitly]
		public void AddUnits(List<Entities.Units.Unit> newUnits)
		{
			if (_unitCollectionData != null) {
				_unitCollectionData.AddUnits(newUnits);
			}
		}

		private void Update()
		{
			//Do we have targets? if no, return
			if (_targetPlayer == null || _targetableBuildings.Count == 0 || _unitCollectionData == null) {
				return;
			}
			
			//Only do this at intervals
			_pauseTime -= Time.deltaTime;
			if (_pauseTime > 0) {
				return;
			}
			// The one-second interval restarts only after the target checks above pass. Frames
			// skipped for missing setup do not consume it.
			_pauseTime = 1;

			//Do we have a valid target? if no, return
			Entities.Entity target = null;
			foreach (BuildingProduct product in _targetableBuildings) {
				target = _targetPlayer.GetBuildings(product).FirstOrDefault(e => e != null && e.IsAlive);
				if (target != null) {
					break;
				}
			}

			if (target == null) {
				return;
			}
			
			//Get attackers with commanded availability
			IEnumerable<Commanded> availableCommandeds = _unitCollectionData.GetUnits().Where(u => u != null && u.IsAlive).Select(u => u.GetComponent<Commanded>()).Where(c => !c.IsBusy());
			
			//Assign move commands to the available commandeds
			foreach (Commanded commanded in availableCommandeds) {
				// The attack-move task is queued with its second argument set to true for each
				// idle unit, every interval, as long as a target exists.
				commanded.QueueTask(new BehaviorTask(commanded.GetBehavior<AttackMoveBehavior>(), new ParameterBag { TargetObject = target }), true);
			}
		}
	}
}

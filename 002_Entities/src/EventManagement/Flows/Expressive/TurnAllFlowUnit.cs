/*
 * Turns every Animated object inside a circle around a placeholder, except the target unit itself,
 * and clears each one's Commanded tasks first. The facing comes from the target unit's position if
 * it resolves, otherwise the target object's position, otherwise the fixed direction. Normal
 * execution and skipping run the same turn and then report start and end at once.
 */
using System;
using System.Collections.Generic;
using Assemblies.Common.Enums;
using Entities.Components;
using EventManagement.Data;
using UnityEngine;
using Utils;

namespace EventManagement.Flows.Expressive
{
	public class TurnAllFlowUnit : FlowUnit
	{
		[SerializeField, Tooltip("Turn in direction")] private Direction _direction = Direction.None;
		[SerializeField, Tooltip("Turn to unit")] private UnitFlowData _turnToUnitData;
		[SerializeField, Tooltip("Turn to object")] private GameObject _turnToObject;
		[SerializeField, Tooltip("Origin of raycast")] private FlowPlaceholder _raycastOrigin;
		[SerializeField, Tooltip("Radius of raycast")] private float _raycastRadius;

		protected override void OnExecute()
		{
			ExecuteTurn();
			
			Started();
			Ended();
		}

		private void ExecuteTurn()
		{
			var units = new List<Animated>();
			// The target is resolved before the scan so it can be left out of the turning set.
			var turnToUnit = _turnToUnitData != null ? _turnToUnitData.GetUnit() : null;
			var turnToAnimated = turnToUnit != null ? turnToUnit.GetComponent<Animated>() : null;
			if (_raycastOrigin != null && _raycastRadius > 0) {
				// The layer mask is fixed to ground or air units; no mask field is offered here.
				foreach (var col in Physics2D.OverlapCircleAll(_raycastOrigin.transform.position, _raycastRadius, Mask.GroundOrAirUnit.GetMask())) {
					var anim = col.GetComponent<Animated>();
					if (anim != null && anim != turnToAnimated) {
						units.Add(anim);
					}
				}
			}

			// This check runs after the scan, so a misconfigured unit throws even when nothing was
			// found; IsValid tests the same condition.
			if (_turnToUnitData == null && _turnToObject == null && _direction == Direction.None) {
				throw new Exception("There is no direction to turn to");
			}
			
			// Every collected object is expected to carry a Commanded component.
			units.ForEach(x => x.GetComponent<Entities.Components.Control.Commanded>().ClearTasks());
			if (turnToUnit != null || _turnToObject != null) {
				var turnToObject = turnToUnit != null ? turnToUnit.gameObject : _turnToObject;
				units.ForEach(x => { x.SetDirectionTowards(turnToObject.transform.position); });
			}
			else {
				units.ForEach(x => x.SetDirection(_direction));
			}
		}

		public override bool IsSkippable()
		{
			return true;
		}

		protected override void OnSkip()
		{
			ExecuteTurn();
			Started();
			Ended();
		}

		public override void Cleanup()
		{
		}

		public override bool IsDone()
		{
			return State == FlowUnitState.Done;
		}

		public override bool IsValid()
		{
			// A valid setup needs some facing source and a scan circle with a positive radius.
			return (_turnToUnitData != null || _turnToObject != null || _direction != Direction.None) && _raycastOrigin != null && _raycastRadius > 0;
		}
	}
}

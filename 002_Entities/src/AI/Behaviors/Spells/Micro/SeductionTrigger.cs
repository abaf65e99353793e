/*
 * Targets a non-heroic hostile within Range, ground or air. Every collider in the circle is
 * returned, with no fixed cap. Valid, unclaimed hostiles with Healthy are ranked by current health
 * percentage, highest first, and the first that passes ValidateAction is claimed and returned.
 */
using System.Collections.Generic;
using System.Linq;
using AI.Behaviors.Triggers;
using Entities.Components;
using Entities.Components.Bars;
using Entities.Components.Control;
using UnityEngine;
using Utils;

namespace AI.Behaviors.Spells.Micro {
	public class SeductionTrigger : ABehaviorTrigger {
		public SeductionTrigger(Commanded commanded, ABehavior behavior) : base(commanded, behavior) {
		}
		
		protected override TriggerResponse OnCheckTrigger() {
			var canCast = GetBehavior().IsCooledDown() && GetBehavior().HasRequisites();
			if (!canCast) {return CreateResponse(false);}
			
			var range = ((ACastBehavior)Behavior).Range;
			// OverlapCircleAll allocates a new array per check instead of using a fixed buffer, so
			// the hit count has no cap.
			var inRange = Physics2D.OverlapCircleAll(
				Commanded.transform.position,
				range,
				Mask.GroundOrAirUnit.GetMask()
			);
			
			var loyal = Commanded.GetComponent<Loyal>();
			var fow = Commanded.GetComponent<Fow.FogOfWarUnit>();
			
			var hostileUnits = new Dictionary<Healthy, int>();
			foreach (var collider in inRange) {
				// Units with a Heroic component are never considered.
				if(collider.GetComponent<Heroic>() != null) {continue;}
				
				var collisionLoyal = collider.GetComponent<Loyal>();
				var hideAble = collider.GetComponent<HideAble>();
				if( !IsValidHostile(loyal, fow, collisionLoyal, hideAble)) {continue;}

				if(IsTargetClaimed(
					collisionLoyal.GetEntity())) {continue;}
				
				var healthy  = collider.GetComponent<Healthy>();
				if (healthy != null) {
					hostileUnits.Add(healthy, healthy.GetCurrentPercentage());
				}
			}

			// Highest health percentage first, so a unit at 95% is tried before one at 40%.
			var sortedUnits = hostileUnits.OrderByDescending(x => x.Value).ToList();
			
			foreach (var pair in sortedUnits) {
				var parameterBag = new ParameterBag() { TargetObject = pair.Key.GetEntity() };
				if(GetBehavior().ValidateAction(parameterBag)) {
					ClaimTarget(parameterBag.TargetObject);
					return CreateResponse(true, parameterBag);
				}
			}

			return CreateResponse(false);
		}
	}
}

/*
 * Picks an allied unit to grip while the caster has at least 40% energy. Candidates come from
 * ground and air units within Range, capped at 7 hits. Each must not be the caster, must be allied
 * and unclaimed, must lack the spell's modifier, and must be running a task whose behavior's
 * child, or that child's child, is an AttackCommand. Of those above 50% health, the one with the
 * highest modified max health is claimed and returned without calling ValidateAction.
 */
using System.Collections.Generic;
using System.Linq;
using AI.Behaviors.Triggers;
using AI.Commands;
using Entities.Components;
using Entities.Components.Bars;
using Entities.Components.Control;
using JetBrains.Annotations;
using Modifiers;
using UnityEngine;
using Utils;

namespace AI.Behaviors.Spells.Micro {
	[UsedImplicitly]
	public class HearthGripTrigger : ABehaviorTrigger {
		/// <summary>
		/// Fixed buffer, so at most 7 colliders are examined per check.
		/// </summary>
		private readonly Collider2D[] _inRangeHits = new Collider2D[7];

		public HearthGripTrigger(Commanded commanded, ABehavior behavior) : base(commanded, behavior) {
		}

		protected override TriggerResponse OnCheckTrigger() {
			var canCast = GetBehavior().IsCooledDown() && GetBehavior().HasRequisites();
			if (!canCast) {return CreateResponse(false);}
			
			var energized = this.Commanded.GetComponent<Energized>();
			// A caster without Energized, or below 40% energy, never fires.
			if(energized == null || energized.GetCurrentPercentage() < 40) {return CreateResponse(false);}
			
			var loyal = Commanded.GetComponent<Loyal>();
			var range = ((ACastBehavior)GetBehavior()).Range;
			var modifierConfig = ((ACastBehavior)GetBehavior()).ModifierConfig;
			var inRange = Physics2D.OverlapCircleNonAlloc(
				Commanded.transform.position, 
				range,
				_inRangeHits,
				Mask.GroundOrAirUnit.GetMask()
			);
			
			var woundedUnits = new Dictionary<Healthy, int>();
			for (var i = 0; i < inRange; i++) {
				var collider = _inRangeHits[i];
				var collisionLoyal = collider.GetComponent<Loyal>();
				// Comparing Loyal references excludes the caster itself from the candidates.
				if (collisionLoyal == loyal) {continue;}
				if(!IsValidAllied(loyal, collisionLoyal)) {continue;}

				if(IsTargetClaimed(
					collisionLoyal.GetEntity())) {continue;}
				
				var modifiable = collider.GetComponent<Modifiable>();
				if(modifiable != null && modifiable.HasModifier(modifierConfig.name)) {continue;}
				
				var collisionCommanded = collisionLoyal.GetComponent<Commanded>();
				// Units without Commanded have no task, so both command lookups become null and
				// the unit is skipped below.
				var collisionTask = collisionCommanded != null ? collisionCommanded.GetProcessingTask() : null;
				var collisionTaskComandType = collisionTask?.Behavior?.GetChild();
				var collisionTaskCommandCommandType = collisionTaskComandType?.GetChild();

				// Accepts an attack order found either directly as the behavior's child or one
				// level deeper.
				if(!(collisionTaskComandType is AttackCommand) &&
				   !(collisionTaskCommandCommandType is AttackCommand)) {
					continue;
				}
				
				
				var healthy = collider.GetComponent<Healthy>();
				if (healthy != null) {
					var healthyCurrentPercentage = healthy.GetCurrentPercentage();
					// Only units above 50% health are kept, e.g. 60% qualifies while 50% does not.
					if (healthyCurrentPercentage > 50) {
						woundedUnits.Add(healthy, healthy.HealthAttribute.GetModifiedMax());
					}
				}
			}

			if (woundedUnits.Count > 0) {
				// Highest max health wins; ties resolve by the ordering of the sort.
				var pair = woundedUnits.OrderByDescending(x => x.Value).First();
				var parameterBag = new ParameterBag {TargetObject = pair.Key.GetEntity()};
				ClaimTarget(parameterBag.TargetObject);
				return CreateResponse(true, parameterBag);
			}

			return CreateResponse(false);
		}
	}
}

/*
 * Targets a hostile unit within Range, ground or air, capped at 15 hits. The caster, invalid or
 * claimed hostiles, and those already carrying the spell's modifier are skipped. The rest are
 * ranked by modified max health, highest first, and the first that passes ValidateAction is
 * claimed and returned.
 */
using System.Linq;
using AI.Behaviors.Triggers;
using Entities.Components;
using Entities.Components.Bars;
using Entities.Components.Control;
using JetBrains.Annotations;
using Modifiers;
using UnityEngine;
using Utils;

namespace AI.Behaviors.Spells.Micro {
	[UsedImplicitly]
	public class RetributionTrigger : ABehaviorTrigger {
		public RetributionTrigger(Commanded commanded, ABehavior behavior) : base(commanded, behavior) {
		}

		/// <summary>
		/// Fixed buffer, so at most 15 colliders are examined per check.
		/// </summary>
		private readonly Collider2D[] _inRangeHits = new Collider2D[15];
		
		protected override TriggerResponse OnCheckTrigger() {
			var canCast = GetBehavior().IsCooledDown() && GetBehavior().HasRequisites();
			if (!canCast) {return CreateResponse(false);}
			
			var loyal = Commanded.GetComponent<Loyal>();
			var fow = Commanded.GetComponent<Fow.FogOfWarUnit>();
			var range = ((ACastBehavior)GetBehavior()).Range;
			var modifierConfig = ((ACastBehavior)GetBehavior()).ModifierConfig;
			var inRange = Physics2D.OverlapCircleNonAlloc(
				Commanded.transform.position,
				range,
				_inRangeHits, 
				Mask.GroundOrAirUnit.GetMask()
			);
			
			var hostileUnits = new System.Collections.Generic.Dictionary<Healthy, int>();
			for (var i = 0; i < inRange; i++) {
				var collider = _inRangeHits[i];
				var collisionLoyal = collider.GetComponent<Loyal>();
				// Excludes the caster by comparing its Loyal reference.
				if(collisionLoyal == loyal) {continue;}
				var hideAble = collider.GetComponent<HideAble>();
				if( !IsValidHostile(loyal, fow, collisionLoyal, hideAble)) {continue;}

				if(IsTargetClaimed(
					collisionLoyal.GetEntity())) {continue;}
				
				var modifiable = collider.GetComponent<Modifiable>();
				// Units already carrying the spell's modifier are not targeted again.
				if(modifiable != null && modifiable.HasModifier(modifierConfig.name)) {continue;}
				
				var healthy  = collider.GetComponent<Healthy>();
				if (healthy != null) {
					// Keyed by modified max health, so the sort below favours the largest units.
					hostileUnits.Add(healthy, healthy.HealthAttribute.GetModifiedMax());
				}
			}

			if (hostileUnits.Count > 0) {
				// Falls through to the next unit whenever ValidateAction rejects the current one,
				// so one bad target does not block the cast.
				foreach (var pair in hostileUnits.OrderByDescending(x => x.Value)) {
					var parameterBag = new ParameterBag() {TargetObject = pair.Key.GetEntity()};
					if(GetBehavior().ValidateAction(parameterBag)) {
						ClaimTarget(parameterBag.TargetObject);
						return CreateResponse(true, parameterBag);
					}
				}
			}

			return CreateResponse(false);
		}
	}
}

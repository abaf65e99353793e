/*
 * Casts the storm onto a hostile's position once more than five valid hostiles, ground or air, are
 * found within the caster's current sight radius. At most 15 colliders are examined per check
 * because the hit buffer is fixed.
 */
using AI.Behaviors.Triggers;
using Entities.Components;
using Entities.Components.Control;
using JetBrains.Annotations;
using UnityEngine;
using Utils;

namespace AI.Behaviors.Spells.Micro {
	[UsedImplicitly]
	public class GhostStormTrigger : ABehaviorTrigger {
		/// <summary>
		/// Fixed buffer, so at most 15 colliders are examined per check.
		/// </summary>
		private readonly Collider2D[] _inRangeHits = new Collider2D[15];

		public GhostStormTrigger(Commanded commanded, ABehavior behavior) : base(commanded, behavior) {
		}

		protected override TriggerResponse OnCheckTrigger() {
			var canCast = GetBehavior().IsCooledDown() && GetBehavior().HasRequisites();
			if (!canCast) {return CreateResponse(false);}
			
			var fow = Commanded.GetComponent<Fow.FogOfWarUnit>();
			var inRange = Physics2D.OverlapCircleNonAlloc(
				Commanded.transform.position,
				fow.Sight.GetModifiedValue(),
				_inRangeHits, Mask.GroundOrAirUnit.GetMask()
			);
			
			var loyal = Commanded.GetComponent<Loyal>();
			
			var enemies = 0;
			for (var i = 0; i < inRange; i++) {
				var collisionLoyal = _inRangeHits[i].GetComponent<Loyal>();
				var hideAble = _inRangeHits[i].GetComponent<HideAble>();
				if( IsValidHostile(loyal, fow, collisionLoyal, hideAble)) {enemies++;}
				
				// After the sixth hostile is counted, every later collider in the buffer is tried
				// as a position, and the first one that ValidateAction accepts is returned.
				if(enemies <= 5) {continue;}
				
				var parameterBag = new ParameterBag{ Position = collisionLoyal.transform.position};
				if(GetBehavior().ValidateAction(parameterBag)) {
					return CreateResponse(true, parameterBag);
				}
			}
			
			return CreateResponse(false);
		}
	}
}

/*
 * Fires the spell at the caster's own position when more than four valid hostile ground units are
 * within 70% of the caster's sight. Targets are only counted, never chosen.
 */
using AI.Behaviors.Triggers;
using Entities.Components;
using Entities.Components.Control;
using Fow;
using JetBrains.Annotations;
using UnityEngine;
using Utils;

namespace AI.Behaviors.Spells.Micro {
	[UsedImplicitly]
	public class GuardianOfTheOrderTrigger : ABehaviorTrigger {
		/// <summary>
		/// Fixed buffer of 15 colliders reused on every check.
		/// </summary>
		private readonly Collider2D[] _inRangeHits = new Collider2D[15];

		public GuardianOfTheOrderTrigger(Commanded commanded, ABehavior behavior) : base(commanded, behavior) {
		}

		protected override TriggerResponse OnCheckTrigger() {
			var canCast = GetBehavior().IsCooledDown() && GetBehavior().HasRequisites();
			if (!canCast) {return CreateResponse(false);}
						
			// Scales sight down, e.g. a sight of 10 gives a search radius of 7.
			var sight = Commanded.GetComponent<FogOfWarUnit>().Sight.GetModifiedValue()  * 0.7f;
			var inRange = Physics2D.OverlapCircleNonAlloc(
				Commanded.transform.position,
				sight,
				_inRangeHits, 
				Mask.GroundUnit.GetMask()
			);
			
			var loyal = Commanded.GetComponent<Loyal>();
			var fow = Commanded.GetComponent<FogOfWarUnit>();
			var enemies = 0;
			for (var i = 0; i < inRange; i++) {
				var collisionLoyal = _inRangeHits[i].GetComponent<Loyal>();
				var hideAble = _inRangeHits[i].GetComponent<HideAble>();
				if( IsValidHostile(loyal, fow, collisionLoyal, hideAble)) {enemies++;}
				
				// Five hostiles are needed; once the fifth is counted, each remaining iteration
				// retries the caster's position until ValidateAction accepts it.
				if(enemies <= 4) {continue;}
				
				var parameterBag = new ParameterBag{ Position = Commanded.transform.position};
				if(GetBehavior().ValidateAction(parameterBag)) {
					return CreateResponse(true, parameterBag);
				}
			}
			
			return CreateResponse(false);
		}
	}
}

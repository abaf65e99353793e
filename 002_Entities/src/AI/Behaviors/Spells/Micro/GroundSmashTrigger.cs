/*
 * Fires the smash, with no target parameters, as soon as three valid hostile ground units are
 * found within the spell's Radius around the caster. The smash is centred on the caster.
 */
using AI.Behaviors.Triggers;
using Entities.Components;
using Entities.Components.Control;
using JetBrains.Annotations;
using UnityEngine;
using Utils;

namespace AI.Behaviors.Spells.Micro {
	[UsedImplicitly]
	public class GroundSmashTrigger : ABehaviorTrigger {
		/// <summary>
		/// Fixed buffer of 15 colliders, reused on every check.
		/// </summary>
		private readonly Collider2D[] _inRangeHits = new Collider2D[15];
		
		public GroundSmashTrigger(Commanded commanded, ABehavior behavior) : base(commanded, behavior) {
		}

		protected override TriggerResponse OnCheckTrigger() {
			var canCast = GetBehavior().IsCooledDown() && GetBehavior().HasRequisites();
			if (!canCast) {return CreateResponse(false);}
			
			var inRange = Physics2D.OverlapCircleNonAlloc(
				Commanded.transform.position, 
				((ACastBehavior)Behavior).Radius,
				_inRangeHits,
				Mask.GroundUnit.GetMask()
				);

			var owner = Commanded.GetComponent<Loyal>();
			var fow = Commanded.GetComponent<Fow.FogOfWarUnit>();
			var enemies = 0;
			
			for (var i = 0; i < inRange; i++) {
				var loyal = _inRangeHits[i].GetComponent<Loyal>();
				var hideAble = _inRangeHits[i].GetComponent<HideAble>();
				if(IsValidHostile(owner, fow, loyal, hideAble)) {enemies++;}
				
				// The counter must reach 3 before the positive response is returned, e.g. hostiles
				// at the 1st, 4th and 5th hits fire on the 5th.
				if(enemies <= 2) {continue;}
				
				return CreateResponse(true);
			}

			return CreateResponse(false);
		}
	}
}

/*
 * Casts a shout centred on the caster when both hostiles and allies crowd its Radius, counting
 * ground and air units.
 */
using AI.Behaviors.Spells;
using AI.Behaviors.Triggers;
using Entities.Components;
using Entities.Components.Bars;
using Entities.Components.Control;
using Fow;
using JetBrains.Annotations;
using Abilities;
using Abilities.Response;
using Abilities.Spells;
using UnityEngine;
using Utils;

namespace AI.Behaviors.Spells.Micro {
	[UsedImplicitly] public class BattleShoutTrigger : ABehaviorTrigger {

		/// <summary>
		/// At most 13 hits are read, including the caster's own collider, and this bounds both
		/// counts.
		/// </summary>
		private readonly Collider2D[] _inRangeHits = new Collider2D[13];

		public BattleShoutTrigger ( Commanded commanded, ABehavior behavior ) : base ( commanded, behavior ) { }

		protected override TriggerResponse OnCheckTrigger () {
			if ( !GetBehavior ().IsCooledDown () || !GetBehavior ().HasRequisites () ) return CreateResponse (false);

			var aoe = ( ( ACastBehavior ) Behavior ).Radius;
			int count = Physics2D.OverlapCircleNonAlloc ( Commanded.transform.position, aoe, _inRangeHits, Mask.GroundOrAirUnit.GetMask () );

			var myEntity = Commanded.GetComponent<Loyal> ();
			var myFow = Commanded.GetComponent<FogOfWarUnit> ();

			var countAllies = 0;
			var countEnemies = 0;
			for ( int i = 0; i < count; i++ ) {
				var enemyEntity = _inRangeHits[i].GetComponent<Loyal> ();
				var enemyHidable = _inRangeHits[i].GetComponent<HideAble> ();
				if ( IsValidHostile ( myEntity, myFow, enemyEntity, enemyHidable ) ) {
					countEnemies++;
				}
				// The caster is excluded so that it never counts as its own ally.
				if ( IsValidAllied ( myEntity, enemyEntity ) && myEntity != enemyEntity ) {
					countAllies++;
				}
				// Needs at least three of each, for example three hostiles and three other allies.
				// The check runs inside the loop, so it can succeed before all hits are read, and
				// it retries on later hits if validation fails.
				if ( countEnemies > 2 && countAllies > 2 ) {
					var param = new ParameterBag {
						Position = Commanded.transform.position
					};

					if ( GetBehavior ().ValidateAction ( param ) ) {
						return CreateResponse ( true, param );
					}
				}
			}

			return CreateResponse (false);
		}
	}
}

/*
 * Places a ward near the caster once at least two visible hostiles are within the caster's sight
 * radius. The spot is up to 1.5 units from the caster toward the entity of the hit being examined,
 * plus a random offset of up to one unit. It is returned only if the behavior validates it.
 */
using AI.Behaviors.Spells;
using AI.Behaviors.Triggers;
using Entities.Components;
using Entities.Components.Bars;
using Entities.Components.Control;
using Fow;
using JetBrains.Annotations;
using System;
using Abilities;
using Abilities.Response;
using Abilities.Spells;
using UnityEngine;
using Utils;

namespace AI.Behaviors.Spells.Micro {
	[UsedImplicitly] public class ArcaneWardTrigger : ABehaviorTrigger {

		/// <summary>
		/// Holds at most 15 hits; further overlaps are ignored.
		/// </summary>
		private readonly Collider2D[] _inRangeHits = new Collider2D[15];

		public ArcaneWardTrigger ( Commanded commanded, ABehavior behavior ) : base ( commanded, behavior ) {
		}

		protected override TriggerResponse OnCheckTrigger () {
			if ( !GetBehavior ().IsCooledDown () || !GetBehavior ().HasRequisites () ) return CreateResponse (false);

			var sight = Commanded.GetComponent<FogOfWarUnit> ().Sight.GetModifiedValue ();
			int count = Physics2D.OverlapCircleNonAlloc ( Commanded.transform.position, sight, _inRangeHits, Mask.Entity.GetMask () );

			var myEntity = Commanded.GetComponent<Loyal> ();
			var myFow = Commanded.GetComponent<FogOfWarUnit> ();

			var enemyCount = 0;
			for ( int i = 0; i < count; i++ ) {
				var enemyEntity = _inRangeHits[i].GetComponent<Loyal> ();
				var enemyHidable = _inRangeHits[i].GetComponent<HideAble> ();

				if ( IsValidHostile ( myEntity, myFow, enemyEntity, enemyHidable ) ) {
					enemyCount++;
				}

				// From the second hostile onward, each later hit in the loop gets a try, so a
				// failed validation moves on to the next hit.
				if ( enemyCount >= 2 ) {
					var position = Vector3.MoveTowards ( Commanded.transform.position, enemyEntity.transform.position, 1.5f ) + ( Vector3 ) UnityEngine.Random.insideUnitCircle;

					var param = new ParameterBag {
						Position = position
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

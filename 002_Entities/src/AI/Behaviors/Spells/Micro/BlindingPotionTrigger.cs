/*
 * Throws the potion at the position of the first visible, unclaimed hostile ground unit within
 * Range, in the order the overlap query returns them. Units that fail validation are passed over
 * for the next one, and the one accepted is claimed.
 */
using AI.Behaviors.Spells;
using AI.Behaviors.Triggers;
using Entities.Components;
using Entities.Components.Bars;
using Entities.Components.Control;
using Fow;
using System;
using Abilities;
using Abilities.Response;
using Abilities.Spells;
using UnityEngine;
using Utils;

namespace AI.Behaviors.Spells.Micro {
	public class BlindingPotionTrigger : ABehaviorTrigger {

		public BlindingPotionTrigger ( Commanded commanded, ABehavior behavior ) : base ( commanded, behavior ) { }

		protected override TriggerResponse OnCheckTrigger () {
			if ( !GetBehavior ().IsCooledDown () || !GetBehavior ().HasRequisites () ) return CreateResponse (false);

			var range = ( ( ACastBehavior ) GetBehavior () ).Range;

			// Only the ground unit layer is searched, so air units are never targeted.
			var cols = Physics2D.OverlapCircleAll ( Commanded.transform.position, range, Mask.GroundUnit.GetMask () );

			var myEntity = Commanded.GetComponent<Loyal> ();
			var myFow = Commanded.GetComponent<FogOfWarUnit> ();
			foreach ( var col in cols ) {
				var en = col.GetComponent<Loyal> ();
				var hi = col.GetComponent<HideAble> ();
				if ( !IsValidHostile ( myEntity, myFow, en, hi ) ) {
					continue;
				}
				if ( IsTargetClaimed ( en.GetEntity () ) ) {
					continue;
				}

				// The target is given as a position, so the potion lands where the unit stood at
				// the check.
				var param = new ParameterBag {
					Position = col.transform.position
				};

				if ( GetBehavior ().ValidateAction ( param ) ) {
					ClaimTarget ( param.TargetObject );
					return CreateResponse ( true, param );
				}
			}

			return CreateResponse (false);
		}
	}




}

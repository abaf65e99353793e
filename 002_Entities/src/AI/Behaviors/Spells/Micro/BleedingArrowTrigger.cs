/*
 * Aims the arrow at a visible, unclaimed hostile unit within Range, trying the healthiest first.
 * Every hostile with a Healthy component is recorded with its health percentage, and the list is
 * sorted from highest to lowest. The first target the behavior accepts is claimed and returned.
 */
using AI.Behaviors.Spells;
using AI.Behaviors.Triggers;
using Entities.Components;
using Entities.Components.Bars;
using Entities.Components.Control;
using Fow;
using System;
using System.Collections.Generic;
using System.Linq;
using Abilities;
using Abilities.Response;
using Abilities.Spells;
using UnityEngine;
using Utils;

namespace AI.Behaviors.Spells.Micro {
	public class BleedingArrowTrigger : ABehaviorTrigger {

		public BleedingArrowTrigger ( Commanded commanded, ABehavior behavior ) : base ( commanded, behavior ) {
		}

		protected override TriggerResponse OnCheckTrigger () {
			if ( !GetBehavior ().IsCooledDown () || !GetBehavior ().HasRequisites () ) return CreateResponse (false);

			var range = ( ( ACastBehavior ) Behavior ).Range;

			// OverlapCircleAll returns every hit in range, so there is no cap on candidates here.
			var cols = Physics2D.OverlapCircleAll ( Commanded.transform.position, range, Mask.GroundOrAirUnit.GetMask () );

			var myEntity = Commanded.GetComponent<Loyal> ();
			var myFow = Commanded.GetComponent<FogOfWarUnit> ();
			var enemies = new Dictionary<Healthy, int> ();

			foreach ( var col in cols ) {
				var enemyEntity = col.GetComponent<Loyal> ();
				var enemyHidable = col.GetComponent<HideAble> ();
				if ( !IsValidHostile ( myEntity, myFow, enemyEntity, enemyHidable ) ) {
					continue;
				}
				if ( IsTargetClaimed ( enemyEntity.GetEntity () ) ) {
					continue;
				}
				var health = col.GetComponent<Healthy> ();
				if ( health != null ) {
					enemies.Add ( health, health.GetCurrentPercentage () );
				}
			}
			
			// Descending order: a unit at 90 percent is tried before one at 40, and lower ones are
			// reached only when validation fails.
			foreach ( var kvp in from x in enemies orderby x.Value descending select x ) {
				var param = new ParameterBag {
					TargetObject = kvp.Key.GetEntity ()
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

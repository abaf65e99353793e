/*
 * Picks a ground position for an area spell on the enemy that has the most hostile units around
 * it. A candidate must lie within Range but at least Radius from the caster, must be a valid
 * unclaimed hostile, and must have more hostiles than allies within Radius of it. The chosen enemy
 * is claimed so that other triggers skip it.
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
using Entities;
using UnityEngine;
using Utils;

namespace AI.Behaviors.Spells.Micro {
	[UsedImplicitly] public class AidOfTheDeadTrigger : ABehaviorTrigger {

		/// <summary>
		/// Hit buffers of 13 each; overlap results beyond that size are dropped.
		/// </summary>
		private readonly Collider2D[] _enemiesInRange = new Collider2D[13];
		private readonly Collider2D[] _entitiesAroundTarget = new Collider2D[13];

		public AidOfTheDeadTrigger ( Commanded commanded, ABehavior behavior ) : base ( commanded, behavior ) { }

		protected override TriggerResponse OnCheckTrigger () {
			if ( !GetBehavior ().IsCooledDown () || !GetBehavior ().HasRequisites () ) return CreateResponse (false);

			var myEntity = Commanded.GetComponent<Loyal> ();
			var myFow = Commanded.GetComponent<FogOfWarUnit> ();
			var spell = ( ACastBehavior ) GetBehavior ();
			var aoe = spell.Radius;
			var range = spell.Range;

			int count = Physics2D.OverlapCircleNonAlloc ( Commanded.transform.position, range, _enemiesInRange, 1 << LayerMaskUtils.GroundUnitLayer () );
			int maxEnemies = 0;
			Entity enemyTarget = null;
			for ( int i = 0; i < count; i++ ) {
				if ( Vector2.Distance ( _enemiesInRange[i].transform.position, Commanded.transform.position ) < aoe ) {
					continue;
				}

				var enemyEntity = _enemiesInRange[i].GetComponent<Loyal> ();
				var enemyHidable = _enemiesInRange[i].GetComponent<HideAble> ();
				if ( !IsValidHostile ( myEntity, myFow, enemyEntity, enemyHidable ) ) {
					continue;
				}

				if ( IsTargetClaimed ( enemyEntity.GetEntity () ) ) {
					continue;
				}

				// The candidate's own collider lies inside this circle, so it can count among the
				// hostiles.
				var countEnemies = 0;
				var countAllies = 0;
				var secondCount = Physics2D.OverlapCircleNonAlloc ( _enemiesInRange[i].transform.position, aoe, _entitiesAroundTarget, 1 << LayerMaskUtils.GroundUnitLayer () );
				for ( int n = 0; n < secondCount; n++ ) {
					var e = _entitiesAroundTarget[n].GetComponent<Loyal> ();
					var h = _entitiesAroundTarget[n].GetComponent<HideAble> ();
					if ( IsValidAllied ( myEntity, e ) ) {
						countAllies++;
					} else if ( IsValidHostile ( myEntity, myFow, e, h ) ) {
						countEnemies++;
					}
				}

				// A tie is rejected: 3 hostiles against 3 allies skips the candidate, while 4
				// against 3 keeps it.
				if ( countEnemies <= countAllies ) {
					continue;
				}

				// The comparison is strictly greater, so among equal counts the first candidate
				// found wins.
				if ( countEnemies > maxEnemies ) {
					maxEnemies = countEnemies;
					enemyTarget = enemyEntity.GetEntity ();
				}
			}
			if ( enemyTarget != null ) {
				var param = new ParameterBag {
					Position = enemyTarget.transform.position
				};

				// The target is given as a position, the enemy's place at the time of the check.
				if ( GetBehavior ().ValidateAction ( param ) ) {
					ClaimTarget ( param.TargetObject );
					return CreateResponse ( true, param );
				}
			}

			return CreateResponse (false);
		}
	}
}

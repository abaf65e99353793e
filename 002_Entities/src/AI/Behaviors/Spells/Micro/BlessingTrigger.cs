/*
 * Chooses an ally to bless among those fighting nearby, provided the caster holds at least 40
 * percent energy. An ally qualifies when it is not the caster, is not already claimed, does not
 * already carry the spell's modifier, and its current task has an AttackCommand as child or
 * grandchild behavior. Qualifying allies are tried from lowest Threat upward, and the first one
 * validated is claimed.
 */
using AI.Behaviors.Spells;
using AI.Behaviors.Triggers;
using AI.Commands;
using Entities;
using Entities.Components;
using Entities.Components.Bars;
using Entities.Components.Control;
using Fow;
using JetBrains.Annotations;
using System;
using System.Collections.Generic;
using System.Linq;
using Abilities;
using Abilities.Response;
using Abilities.Spells;
using UnityEngine;
using Utils;

namespace AI.Behaviors.Spells.Micro {
	[UsedImplicitly] public class BlessingTrigger : ABehaviorTrigger {

		/// <summary>
		/// Only seven hits are read per check, including the caster's own collider.
		/// </summary>
		private readonly Collider2D[] _inRangeHits = new Collider2D[7];

		public BlessingTrigger ( Commanded commanded, ABehavior behavior ) : base ( commanded, behavior ) {
		}

		protected override TriggerResponse OnCheckTrigger () {
			if ( !GetBehavior ().IsCooledDown () || !GetBehavior ().HasRequisites () ) return CreateResponse (false);

			var myEnergy = Commanded.GetComponent<Energized> ();
			// A missing Energized component or energy below 40 percent stops the check; exactly 40
			// passes.
			if ( myEnergy == null || myEnergy.GetCurrentPercentage () < 40 ) return CreateResponse (false);

			var entity = Commanded.GetComponent<Loyal> ();
			var range = ( ( ACastBehavior ) GetBehavior () ).Range;
			var modifier = ( (ACastBehavior) GetBehavior () ).ModifierConfig;

			int count = Physics2D.OverlapCircleNonAlloc ( Commanded.transform.position, range, _inRangeHits, Mask.GroundOrAirUnit.GetMask () );

			var targets = new Dictionary<Entity, float> ();
			for ( int i = 0; i < count; i++ ) {
				var col = _inRangeHits[i];
				var en = col.GetComponent<Loyal> ();
				if ( en == entity ) {
					continue;
				}

				if ( !IsValidAllied ( entity, en ) ) {
					continue;
				}

				if ( IsTargetClaimed ( en.GetEntity () ) ) {
					continue;
				}

				var mods = col.GetComponent<Modifiable> ();
				if ( mods != null && mods.HasModifier ( modifier.name ) ) {
					continue;
				}

				var com = en.GetComponent<Commanded> ();
				// Each link in the task chain may be absent, and any missing link leaves the rest
				// null, so the ally is skipped.
				var task = com != null ? com.GetProcessingTask () : null;
				var child = task != null && task.Behavior != null ? task.Behavior.GetChild () : null;
				var grandChild = child != null ? child.GetChild () : null;

				if ( !( child is AttackCommand ) && !( grandChild is AttackCommand ) ) {
					continue;
				}

				var enEntity = col.GetComponent<Entity> ();
				if ( enEntity != null ) {
					targets.Add ( enEntity, enEntity.Threat );
				}
			}

			if ( targets.Count > 0 ) {
				// Ascending Threat, so the ally with the least threat is offered first.
				foreach (var kvp in from x in targets orderby x.Value select x) {
					var param = new ParameterBag {
						TargetObject = kvp.Key
					};

					if ( GetBehavior ().ValidateAction ( param ) ) {
						ClaimTarget(param.TargetObject);
						return CreateResponse ( true, param );
					}
				}
			}

			return CreateResponse (false);
		}
	}




}

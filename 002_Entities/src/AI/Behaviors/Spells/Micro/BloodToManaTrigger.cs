/*
 * Makes the caster consume a corpse for energy, but only when it has room for the full restore and
 * is not already under the spell's modifier. The corpse must lie within Range and be unclaimed.
 */
using AI.Behaviors.Spells;
using AI.Behaviors.Triggers;
using Entities.Components;
using Entities.Components.Bars;
using Entities.Components.Control;
using Fow;
using System;
using System.Linq;
using Abilities;
using Abilities.Response;
using Abilities.Spells;
using Modifiers;
using Services;
using UnityEngine;
using Utils;

namespace AI.Behaviors.Spells.Micro {
	public class BloodToManaTrigger : ABehaviorTrigger {

		public BloodToManaTrigger ( Commanded commanded, ABehavior behavior ) : base ( commanded, behavior ) { }

		protected override TriggerResponse OnCheckTrigger () {
			if ( !GetBehavior ().IsCooledDown () || !GetBehavior ().HasRequisites () ) return CreateResponse (false);

			var range = ( ( BloodToManaBehavior ) GetBehavior () ).Range;
			var modifier = ( ( BloodToManaBehavior ) GetBehavior () ).ModifierConfig;
			// The modifier is cast to UnitModifierConfig to read how much energy it restores.
			var restoreEnergy = ( ( UnitModifierConfig ) modifier ).GetRestoreEnergyAmount ();

			var myEnergy = Commanded.GetComponent<Energized> ();
			// With a restore amount of 30, a caster missing only 20 energy skips the cast, while
			// one missing exactly 30 passes.
			if ( myEnergy.MissingEnergy < restoreEnergy ) {
				return CreateResponse (false);
			}

			var mod = Commanded.GetComponent<Modifiable> ();
			if ( mod != null && mod.HasModifier ( modifier.name ) ) {
				return CreateResponse (false);
			}

			// Only the corpse layer is searched, so living units are never candidates.
			var cols = Physics2D.OverlapCircleAll ( Commanded.transform.position, range, 1 << LayerMaskUtils.CorpseLayer () );
			// Colliders on the corpse layer without a Corpse component are ignored. The lowest
			// InitTime is picked first.
			var corpse = (from c in ( from x in cols select x.GetComponent<Corpse> () ) where c != null && c.IsNotClaimed orderby c.InitTime select c).FirstOrDefault();
			if ( corpse != null ) {
				var param = new ParameterBag {
					Corpse = corpse
				};

				if (GetBehavior().ValidateAction(param)) {
					return CreateResponse(true, param);
				}
			}

			return CreateResponse (false);
		}
	}
}

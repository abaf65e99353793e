/*
 * Lets an AI caster consume a corpse for a heal, but only when it is missing at least the heal
 * amount and does not already carry the drain modifier. Among unclaimed corpses in range, the one
 * with the smallest InitTime is passed to ValidateAction.
 */
using System.Linq;
using AI.Behaviors.Triggers;
using Entities.Components.Bars;
using Modifiers;
using UnityEngine;
using Utils;

namespace AI.Behaviors.Spells.Micro
{
	public class DrainBloodTrigger : ABehaviorTrigger
	{
		public DrainBloodTrigger(Entities.Components.Control.Commanded commanded, ABehavior behavior) : base(commanded, behavior)
		{
		}
		
		protected override TriggerResponse OnCheckTrigger()
		{
			if (!GetBehavior().IsCooledDown() || !GetBehavior().HasRequisites())
				return CreateResponse(false);
			
			var range = ((DrainBloodBehavior) GetBehavior()).Range;
			var modifierOrigin = (ModifierConfig) ((DrainBloodBehavior) GetBehavior()).ModifierConfig;
			
			var healAmount = ((UnitModifierConfig) modifierOrigin).GetHealAmount();
			var healthy = Commanded.GetComponent<Entities.Components.Bars.Healthy>();
			// For example, a heal of 50 with only 30 hitpoints missing declines. With 50 or more
			// missing, the check proceeds.
			if (healthy.MissingHitpoints < healAmount)
				return CreateResponse(false);

			var modifiable = Commanded.GetComponent<Entities.Components.Modifiable>();
			if (modifiable != null)
			{
				// The modifier is looked up by its config name, so an active copy on the caster
				// blocks another cast.
				if (modifiable.HasModifier(modifierOrigin.name))
				{
					return CreateResponse(false);
				}
			}
			
			var nearbyCollider = Physics2D.OverlapCircleAll(Commanded.transform.position, range, 1 << LayerMaskUtils.CorpseLayer());
			// FirstOrDefault yields null when no corpse qualifies, which makes the trigger decline
			// below.
			var target = nearbyCollider.Select(x => x.GetComponent<Services.Corpse>()).Where(c => c != null && c.IsNotClaimed).OrderBy(x => x.InitTime).FirstOrDefault();

			if (target != null)
			{
				var param = new ParameterBag
				{
					Corpse = target
				};

				var result = GetBehavior().ValidateAction(param);
				if (result)
				{
					return CreateResponse(true, param);
				}
			}

			return CreateResponse(false);
		}
	}
}

/*
 * Fires a spell centred on the caster once any valid hostile ground or air unit is inside the
 * caster's current sight radius. No target is claimed, since the cast position is always the
 * caster's own.
 */
using AI.Behaviors.Triggers;
using Entities.Components;
using Fow;
using Modifiers;
using UnityEngine;
using Utils;

namespace AI.Behaviors.Spells.Micro
{
	public class BowOfSorrowTrigger : ABehaviorTrigger
	{
		public BowOfSorrowTrigger(Entities.Components.Control.Commanded commanded, ABehavior behavior) : base(commanded, behavior)
		{
		}

		protected override TriggerResponse OnCheckTrigger()
		{
			if (!GetBehavior().IsCooledDown() || !GetBehavior().HasRequisites())
				return CreateResponse(false);

			var fow = Commanded.GetComponent<FogOfWarUnit>();
			// The search is bounded by sight rather than a spell range. It uses the modified
			// value, so sight changes widen or narrow it.
			var range = fow.Sight.GetModifiedValue();
			var nearbyColliders = Physics2D.OverlapCircleAll(Commanded.transform.position, range, Mask.GroundOrAirUnit.GetMask());
			var loyal = Commanded.GetComponent<Loyal>();
			
			foreach (var nearbyCollider in nearbyColliders)
			{
				var targetLoyal = nearbyCollider.GetComponent<Loyal>();
				var targetHideAble = nearbyCollider.GetComponent<HideAble>();
				if (!IsValidHostile(loyal, fow, targetLoyal, targetHideAble))
					continue;
				
				var param = new ParameterBag
				{
					Position = Commanded.transform.position
				};

				// The same caster-position bag is validated for each qualifying hostile, and the
				// first success returns.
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

/*
 * Finds the allied ground unit in cast range that carries the most negative modifiers and requests
 * a cast at its position. Claimed allies, allies with no negative modifiers and units without a
 * Modifiable are ignored.
 */
using System.Linq;
using AI.Behaviors.Triggers;
using Entities.Components;
using JetBrains.Annotations;
using Modifiers;
using UnityEngine;
using Utils;

namespace AI.Behaviors.Spells.Micro
{
	[UsedImplicitly]
	public class CleansingTrigger : ABehaviorTrigger
	{
		public CleansingTrigger(Entities.Components.Control.Commanded commanded, ABehavior behavior) : base(commanded, behavior)
		{
		}

		protected override TriggerResponse OnCheckTrigger()
		{
			if (!GetBehavior().IsCooledDown() || !GetBehavior().HasRequisites())
				return CreateResponse(false);

			var loyal = Commanded.GetComponent<Loyal>();
			var range = ((ACastBehavior) GetBehavior()).Range;
			var nearbyColliders = Physics2D.OverlapCircleAll(Commanded.transform.position, range, Mask.GroundUnit.GetMask());
			var dic = new System.Collections.Generic.Dictionary<Modifiable, int>();

			for (int i = 0; i < nearbyColliders.Length; i++)
			{
				var target = nearbyColliders[i];
				var targetLoyal = target.GetComponent<Loyal>();
				if (!IsValidAllied(loyal, targetLoyal))
					continue;
				
				if (IsTargetClaimed(targetLoyal.GetEntity()))
					continue;

				var otherModifiable = target.GetComponent<Modifiable>();
				if (otherModifiable != null)
				{
					// An ally with 3 negative modifiers outranks one with 1. A count of 0 leaves
					// the ally out entirely.
					var nbModifiers = otherModifiable.GetNegativeModifierCount(true);
					if (nbModifiers > 0)
					{
						dic.Add(otherModifiable, nbModifiers);
					}
				}

			}
			
			// An empty dictionary means no ally qualifies, so the trigger declines.
			if (dic.Count > 0)
			{
				// The position bag is returned as built, with no ValidateAction check here.
				var targetMod = dic.OrderByDescending(x => x.Value).First().Key;
				var param = new ParameterBag
				{
					Position = targetMod.transform.position
				};

				ClaimTarget(param.TargetObject);
				return CreateResponse(true, param);
			}

			return CreateResponse(false);
		}
	}
}

/*
 * Chooses a missile target for an AI caster among hostile air units in range that pass the
 * behavior's magic-attack target check and are not claimed. Candidates are ranked by current
 * health percentage, highest first, and validated in turn. The first one that validates is claimed
 * and returned.
 */
using System.Linq;
using AI.Behaviors.Triggers;
using Entities.Components;
using Entities.Components.Attack;
using Entities.Components.Bars;
using Modifiers;
using UnityEngine;
using Utils;

namespace AI.Behaviors.Spells.Micro
{
	public class BurningPlasmaTrigger : ABehaviorTrigger
	{
		public BurningPlasmaTrigger(Entities.Components.Control.Commanded commanded, ABehavior behavior) : base(commanded, behavior)
		{
		}

		protected override TriggerResponse OnCheckTrigger()
		{
			if (!GetBehavior().IsCooledDown() || !GetBehavior().HasRequisites())
				return CreateResponse(false);

			var range = ((ACastMissileBehavior) Behavior).Range;
			var targetValidator = ((ACastMissileBehavior) Behavior).TargetValidator;
			var modifier = ((ACastMissileBehavior) Behavior).ModifierConfig;
			// Only the air unit layer is queried, so ground units are never candidates here.
			var hits = Physics2D.OverlapCircleAll(Commanded.transform.position, range, Mask.AirUnit.GetMask());
			var entity = Commanded.GetComponent<Loyal>();
			var fow = Commanded.GetComponent<Fow.FogOfWarUnit>();
			var dic = new System.Collections.Generic.Dictionary<Healthy, int>();

			foreach (var hit in hits)
			{
				var otherLoyal = hit.GetComponent<Loyal>();
				var otherHideAble = hit.GetComponent<HideAble>();
				if (!IsValidHostile(entity, fow, otherLoyal, otherHideAble)
					|| !targetValidator.ValidateTarget(entity.Player, otherLoyal.GetEntity(), AttackType.Magic))
					continue;

				if (IsTargetClaimed(otherLoyal.GetEntity()))
					continue;

				// Units without a Healthy component pass the filters but cannot be ranked, so they
				// are dropped.
				var otherHealthy = hit.GetComponent<Healthy>();
				if (otherHealthy != null)
					dic.Add(otherHealthy, otherHealthy.GetCurrentPercentage());
			}

			// The sort is descending, so a unit at 90% is tried before one at 40%.
			var result = dic.OrderByDescending(x => x.Value).ToList();

			foreach (var entry in result)
			{
				var param = new ParameterBag
				{
					TargetObject = entry.Key.GetEntity()
				};

				var canBeCast = GetBehavior().ValidateAction(param);
				if (canBeCast)
				{
					ClaimTarget(param.TargetObject);
					return CreateResponse(true, param);
				}
			}
			
			return CreateResponse(false);
		}
	}
}

/*
 * Picks one target for an AI caster among ground and air units in range, favouring allies over
 * hostiles. Allies qualify only if they carry a negative modifier, and hostiles only if they carry
 * a positive one. Within each group, the unit with the highest modified maximum health is tried
 * first. The first target that passes ValidateAction is claimed and returned.
 */
using System.Linq;
using AI.Behaviors.Triggers;
using Entities.Components;
using Entities.Components.Bars;
using JetBrains.Annotations;
using Modifiers;
using UnityEngine;
using Utils;

namespace AI.Behaviors.Spells.Micro
{
	[UsedImplicitly]
	public class DarkRitualTrigger : ABehaviorTrigger
	{
		/// <summary>
		/// Up to 15 colliders are examined each check, and extra overlaps are dropped.
		/// </summary>
		private readonly Collider2D[] _inRangeHits = new Collider2D[15];

		public DarkRitualTrigger(Entities.Components.Control.Commanded commanded, ABehavior behavior) : base(commanded, behavior)
		{
		}

		protected override TriggerResponse OnCheckTrigger()
		{
			if (!GetBehavior().IsCooledDown() || !GetBehavior().HasRequisites())
				return CreateResponse(false);

			var loyal = Commanded.GetComponent<Loyal>();
			var fow = Commanded.GetComponent<Fow.FogOfWarUnit>();
			var range = ((ACastBehavior) GetBehavior()).Range;
			var hits = Physics2D.OverlapCircleNonAlloc(Commanded.transform.position, range, _inRangeHits, Mask.GroundOrAirUnit.GetMask());

			var dicBadTarget = new System.Collections.Generic.Dictionary<Healthy, int>();
			var dicGoodTarget = new System.Collections.Generic.Dictionary<Healthy, int>();
			for (var i = 0; i < hits; i++)
			{
				var hit = _inRangeHits[i];
				var otherLoyal = hit.GetComponent<Loyal>();
				if (otherLoyal == null)
					continue;
				
				var otherHideAble = hit.GetComponent<HideAble>();
				var modifiable = hit.GetComponent<Modifiable>();
				// The two modifier filters are independent. A unit that is neither a valid hostile
				// nor a valid ally passes both, but is later added to neither dictionary.
				if (IsValidHostile(loyal, fow, otherLoyal, otherHideAble) &&
					modifiable.GetPositiveModifierCount(true) == 0)
				{
					continue;
				}

				if (IsValidAllied(loyal, otherLoyal) &&
					modifiable.GetNegativeModifierCount(true) == 0)
				{
					continue;
				}
				
				if (IsTargetClaimed(otherLoyal.GetEntity()))
					continue;

				var otherHealthy = hit.GetComponent<Healthy>();
				if (otherHealthy != null)
				{
					// Ranking uses modified maximum health, not current health. An ally with 500
					// max at 10% still beats one with 300 max at full health.
					if (IsValidHostile(loyal, fow, otherLoyal, otherHideAble))
						dicBadTarget.Add(otherHealthy, otherHealthy.HealthAttribute.GetModifiedMax());

					if (IsValidAllied(loyal, otherLoyal))
						dicGoodTarget.Add(otherHealthy, otherHealthy.HealthAttribute.GetModifiedMax());
				}
			}

			// Hostiles are tried only after every ally candidate has failed validation.
			if (dicGoodTarget.Count > 0)
			{
				foreach (var entry in dicGoodTarget.OrderByDescending(x => x.Value))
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
			}
			
			if (dicBadTarget.Count > 0)
			{
				foreach (var entry in dicBadTarget.OrderByDescending(x => x.Value))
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
			}

			return CreateResponse(false);
		}
	}
}

/*
 * Picks a random unclaimed hostile ground or air unit in missile range as the target for an AI
 * caster. Valid candidates are gathered into a reused list and one is drawn uniformly. If
 * ValidateAction accepts it, the target is claimed and returned.
 */
using AI.Behaviors.Triggers;
using System.Collections.Generic;
using Entities;
using Entities.Components;
using JetBrains.Annotations;
using UnityEngine;
using Utils;

namespace AI.Behaviors.Spells.Micro
{
	[UsedImplicitly]
	public class FistRocketTrigger : ABehaviorTrigger
	{
		/// <summary>
		/// This list is shared between calls and cleared at the start of each check, before the
		/// cooldown gate, so stale entries never survive an early return.
		/// </summary>
		private List<Entity> _validTargets = new List<Entity>();
		private readonly Collider2D[] _enemiesInRange = new Collider2D[20];

		public FistRocketTrigger(Entities.Components.Control.Commanded commanded, ABehavior behavior) : base(commanded, behavior)
		{
		}

		protected override TriggerResponse OnCheckTrigger()
		{
			_validTargets.Clear();
			
			if (!GetBehavior().IsCooledDown() || !GetBehavior().HasRequisites())
				return CreateResponse(false);

			var range = ((ACastMissileBehavior) GetBehavior()).Range;
			var loyal = Commanded.GetComponent<Loyal>();
			var fow = Commanded.GetComponent<Fow.FogOfWarUnit>();
			var nbObj = Physics2D.OverlapCircleNonAlloc(Commanded.transform.position, range, _enemiesInRange, Mask.GroundOrAirUnit.GetMask());
			for (var i = 0; i < nbObj; i++)
			{
				var otherLoyal = _enemiesInRange[i].GetComponent<Loyal>();
				var otherHideAble = _enemiesInRange[i].GetComponent<HideAble>();
				if (otherLoyal == null || IsTargetClaimed(otherLoyal.GetEntity()))
					continue;

				if (IsValidHostile(loyal, fow, otherLoyal, otherHideAble))
				{
					_validTargets.Add(_enemiesInRange[i].GetComponent<Entity>());
				}
			}

			if (_validTargets.Count == 0)
			{
				return CreateResponse(false);
			}
			
			// Unity's integer Random.Range excludes its upper bound, so with 4 candidates the
			// index is 0 to 3.
			var target = _validTargets[Random.Range(0, _validTargets.Count)];
			var param = new ParameterBag
			{
				TargetObject = target
			};

			// Only the drawn target is validated. If it fails, this check declines rather than
			// trying another.
			var canBeCast = GetBehavior().ValidateAction(param);
			if (canBeCast)
			{
				ClaimTarget(param.TargetObject);
				return CreateResponse(true, param);
			}

			return CreateResponse(false);
		}
	}
}

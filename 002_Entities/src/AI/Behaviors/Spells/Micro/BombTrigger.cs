/*
 * Picks a point for an AI caster's area spell by scanning hostile ground units and buildings near
 * the caster. An unclaimed building is chosen at once and replaces any cluster target found so
 * far. Otherwise the choice is the hostile with the largest crowd of hostiles around it. The
 * chosen entity's position is passed to ValidateAction, and the entity is claimed only if that
 * succeeds.
 */
using System;
using AI.Behaviors.Triggers;
using Entities.Buildings;
using JetBrains.Annotations;
using Modifiers;
using UnityEngine;
using Utils;

namespace AI.Behaviors.Spells.Micro
{
	[UsedImplicitly]
	public class BombTrigger : ABehaviorTrigger
	{
		/// <summary>
		/// This query buffer is reused on every check. OverlapCircleNonAlloc fills at most 10
		/// colliders and drops the rest, so only 10 candidates are examined each time.
		/// </summary>
		private readonly Collider2D[] _enemiesInRange = new Collider2D[10];
		private readonly Collider2D[] _entitiesAroundTarget = new Collider2D[7];

		public BombTrigger(Entities.Components.Control.Commanded commanded, ABehavior behavior) : base(commanded, behavior)
		{
		}

		protected override TriggerResponse OnCheckTrigger()
		{
			if (!GetBehavior().IsCooledDown() || !GetBehavior().HasRequisites())
				return CreateResponse(false);

			var loyal = Commanded.GetComponent<Entities.Components.Loyal>();
			var fow = Commanded.GetComponent<Fow.FogOfWarUnit>();
			var range = ((ACastBehavior) GetBehavior()).Range;
			var radius = ((ACastBehavior) GetBehavior()).Radius;
			// The search reaches range plus radius. Whether the chosen point can actually be cast
			// at is left to ValidateAction below.
			var nbTargetsInRange = Physics2D.OverlapCircleNonAlloc(Commanded.transform.position, range + radius, _enemiesInRange, Mask.GroundUnitBuilding.GetMask());

			var max = 0;
			Entities.Entity t = null;
			for (var i = 0; i < nbTargetsInRange; i++)
			{
				var otherLoyal = _enemiesInRange[i].GetComponent<Entities.Components.Loyal>();
				var otherHideAble = _enemiesInRange[i].GetComponent<Entities.Components.HideAble>();
				if (!IsValidHostile(loyal, fow, otherLoyal, otherHideAble))
					continue;

				if (IsTargetClaimed(otherLoyal.GetEntity()))
					continue;

				if (otherLoyal.GetComponent<Building>() != null)
				{
					t = otherLoyal.GetEntity();
					break;
				}

				var nb = 0;
				// Neighbours are counted with a plain IsHostile check, without the visibility test
				// applied to candidates.
				var nbOtherEntity = Physics2D.OverlapCircleNonAlloc(otherLoyal.transform.position, radius, _entitiesAroundTarget, Mask.GroundUnitBuilding.GetMask());
				for (var j = 0; j < nbOtherEntity; j++)
				{
					var otherLoyal2 = _entitiesAroundTarget[j].GetComponent<Entities.Components.Loyal>();
					if (otherLoyal2 != null && loyal.IsHostile(otherLoyal2))
						nb++;
				}
				
				// At least four hostiles are needed. For example, counts of 5 and then 6 end on
				// the 6-count target, and a later 6 cannot displace it because the comparison is
				// strict.
				if (nb > 3 && nb > max)
				{
					max = nb;
					t = otherLoyal.GetEntity();
				}
			}

			if (t != null)
			{
				var param = new ParameterBag
				{
					Position = t.transform.position
				};
				
				var result = GetBehavior().ValidateAction(param);
				if (result)
				{
					ClaimTarget(t);
					return CreateResponse(true, param);
				}
			}

			return CreateResponse(false);
		}
	}
}

/*
 * Chooses a point for an AI caster's area spell. Each hostile ground unit in range is scored by
 * the allied and hostile ground units within blast radius of it. A target qualifies only when
 * hostiles outnumber allies around it. The one with the most hostiles is validated, claimed and
 * returned as a position.
 */
using AI.Behaviors.Triggers;
using Entities.Components;
using JetBrains.Annotations;
using Modifiers;
using UnityEngine;
using Utils;

namespace AI.Behaviors.Spells.Micro
{
	[UsedImplicitly]
	public class EnergyOrbTrigger : ABehaviorTrigger
	{
		/// <summary>
		/// The buffers cap the scan at 10 candidates and 7 neighbours per candidate, and
		/// OverlapCircleNonAlloc drops the rest.
		/// </summary>
		private readonly Collider2D[] _enemiesInRange = new Collider2D[10];
		private readonly Collider2D[] _entitiesAroundTarget = new Collider2D[7];

		public EnergyOrbTrigger(Entities.Components.Control.Commanded commanded, ABehavior behavior) : base(commanded, behavior)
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
			var nbTargetsInRange = Physics2D.OverlapCircleNonAlloc(Commanded.transform.position, range, _enemiesInRange, Mask.GroundUnit.GetMask());

			var max = 0;
			Entities.Entity t = null;
			for (var i = 0; i < nbTargetsInRange; i++)
			{
				// Skip targets closer to the caster than the blast radius
				if (Vector2.Distance(_enemiesInRange[i].transform.position, Commanded.transform.position) < radius)
					continue;
				
				var otherLoyal = _enemiesInRange[i].GetComponent<Entities.Components.Loyal>();
				var otherHideAble = _enemiesInRange[i].GetComponent<Entities.Components.HideAble>();
				// The null check comes before GetEntity, so colliders without a Loyal are dropped
				// before the claim lookup.
				if (otherLoyal == null || IsTargetClaimed(otherLoyal.GetEntity()))
					continue;
				
				if (!IsValidHostile(loyal, fow, otherLoyal, otherHideAble))
					continue;
				
				var compareNbEnnemies = 0;
				var compareNbAllies = 0;
				var nbOtherEntity = Physics2D.OverlapCircleNonAlloc(_enemiesInRange[i].transform.position, radius, _entitiesAroundTarget, Mask.GroundUnit.GetMask());
				for (var j = 0; j < nbOtherEntity; j++)
				{
					var otherLoyal2 = _entitiesAroundTarget[j].GetComponent<Entities.Components.Loyal>();
					var otherHideAble2 = _entitiesAroundTarget[j].GetComponent<Entities.Components.HideAble>();
					// Allies are counted before hostiles, so no unit is counted twice.
					if (IsValidAllied(loyal, otherLoyal2))
						compareNbAllies++;
					else if (IsValidHostile(loyal, fow, otherLoyal2, otherHideAble2))
						compareNbEnnemies++;
				}

				if (compareNbEnnemies <= compareNbAllies)
					continue;
				
				// The strict comparison keeps the first best. With tallies of 3 and then 3 again,
				// the earlier candidate stays.
				if (compareNbEnnemies > max)
				{
					max = compareNbEnnemies;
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
					// The target is claimed only after validation succeeds, so a rejected point
					// leaves it free for other triggers.
					ClaimTarget(t);
					return CreateResponse(true, param);
				}
			}

			return CreateResponse(false);
		}
	}
}

/*
 * Selects a corpse for an AI caster to detonate. Each corpse in range is scored by the hostile and
 * allied ground units within blast radius of it. The corpse with the most hostiles wins, provided
 * hostiles outnumber allies there. The chosen corpse goes to ValidateAction and is not claimed.
 */
using AI.Behaviors.Triggers;
using Entities.Components;
using Utils;
using UnityEngine;

namespace AI.Behaviors.Spells.Micro
{
	public class CorpseExplosionTrigger : ABehaviorTrigger
	{
		/// <summary>
		/// These fixed buffers cap each check at 7 corpses and 13 nearby units.
		/// OverlapCircleNonAlloc drops any further overlaps.
		/// </summary>
		private readonly Collider2D[] _corpsesInRangeHits = new Collider2D[7];
		private readonly Collider2D[] _entitiesAroundCorpse = new Collider2D[13];
		
		public CorpseExplosionTrigger(Entities.Components.Control.Commanded commanded, ABehavior behavior) : base(commanded, behavior)
		{
		}

		protected override TriggerResponse OnCheckTrigger()
		{
			if (!GetBehavior().IsCooledDown() || !GetBehavior().HasRequisites())
				return CreateResponse(false);

			var loyal = Commanded.GetComponent<Loyal>();
			var fow = Commanded.GetComponent<Fow.FogOfWarUnit>();
			var range = ((CorpseExplosionBehavior) GetBehavior()).Range;
			var radius = ((CorpseExplosionBehavior) GetBehavior()).Radius;
			// The query uses a raw layer bit, so only colliders on the corpse layer are returned.
			var nbCorpses = Physics2D.OverlapCircleNonAlloc(Commanded.transform.position, range, _corpsesInRangeHits, 1 << LayerMaskUtils.CorpseLayer());

			var max = 0;
			Services.Corpse corpse = null;
			for (var i = 0; i < nbCorpses; i++)
			{
				// Skip corpses closer to the caster than the blast radius
				if (Vector2.Distance(_corpsesInRangeHits[i].transform.position, Commanded.transform.position) < radius)
					continue;
				
				var c = _corpsesInRangeHits[i].GetComponent<Services.Corpse>();
				if (c == null)
					continue;
				
				var compareNbEnnemies = 0;
				var compareNbAllies = 0;
				var nbOtherEntity = Physics2D.OverlapCircleNonAlloc(_corpsesInRangeHits[i].transform.position, radius, _entitiesAroundCorpse, 1 << LayerMaskUtils.GroundUnitLayer());
				for (var j = 0; j < nbOtherEntity; j++)
				{
					var otherLoyal = _entitiesAroundCorpse[j].GetComponent<Loyal>();
					var otherHideAble = _entitiesAroundCorpse[j].GetComponent<Entities.Components.HideAble>();
					// The allied check runs first, so each unit adds to at most one tally.
					if (IsValidAllied(loyal, otherLoyal))
						compareNbAllies++;
					else if (IsValidHostile(loyal, fow, otherLoyal, otherHideAble))
						compareNbEnnemies++;
				}

				// For example, 3 hostiles against 3 allies is rejected. 4 against 3 qualifies and
				// then competes on hostile count alone.
				if (compareNbEnnemies <= compareNbAllies)
					continue;
				
				if (compareNbEnnemies > max)
				{
					max = compareNbEnnemies;
					corpse = c;
				}
			}

			if (corpse != null)
			{
				var param = new ParameterBag
				{
					Corpse = corpse
				};
				
				var canBeCast = GetBehavior().ValidateAction(param);
				if (canBeCast)
					return CreateResponse(true, param);
			}

			return CreateResponse(false);
		}
	}
}

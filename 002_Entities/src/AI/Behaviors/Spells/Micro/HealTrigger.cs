/*
 * Chooses an ally to heal inside the spell's Range. Allies that are claimed, not organic, already
 * carrying the spell's modifier, without Healthy, or at full health are dropped. The rest are
 * ranked by lowest health percentage, and the first that is either below 80% or missing at least
 * the heal amount, and that passes ValidateAction, is claimed and returned as the target.
 */
using System.Collections.Generic;
using System.Linq;
using Assemblies.Common.Enums;
using AI.Behaviors.Triggers;
using Entities.Components;
using Entities.Components.Bars;
using Entities.Components.Control;
using Entities.Units;
using JetBrains.Annotations;
using Modifiers;
using Pathfinding;
using UnityEngine;

namespace AI.Behaviors.Spells.Micro {
	[UsedImplicitly]
	public class HealTrigger : ABehaviorTrigger {
		public HealTrigger(Commanded commanded, ABehavior behavior) : base(commanded, behavior) {
		}
		/// <summary>
		/// Percentage under which an ally qualifies whatever the heal amount.
		/// </summary>
		private const int HealHealthPercentageThreshold = 80;
		/// <summary>
		/// Reused list that the spatial grid query refills on each check.
		/// </summary>
		private List<EntityCollision> _entityCollisions = new List<EntityCollision>(12);
		/// <summary>
		/// Maps each wounded ally's Healthy to its health percentage; cleared at the start of every
		/// check so results never carry over.
		/// </summary>
		private Dictionary<Healthy, int> woundedAllies = new Dictionary<Healthy, int>();
		
		protected override TriggerResponse OnCheckTrigger() {
			var canCast = GetBehavior().IsCooledDown() && GetBehavior().HasRequisites();
			if(!canCast) {return CreateResponse(false);}
			
			var range = ((ACastBehavior)GetBehavior()).Range;
			var modifierConfig = (UnitModifierConfig)((ACastBehavior)GetBehavior()).ModifierConfig;
			var spatialGrid = Maps.Map.Default.GetComponent<SpatialGrid>();
			
			spatialGrid.EMS
				.OverlapCircleAllNonAlloc(_entityCollisions, Commanded.transform.position, range, 0);
			
			woundedAllies.Clear();
			var loyal = Commanded.GetComponent<Loyal>();
			foreach (var entityCollision in _entityCollisions) {
				var collisionLoyal = entityCollision.Entity.GetComponent<Loyal>();
				if (!IsValidAllied(loyal, collisionLoyal)) {continue;}
				
				if(IsTargetClaimed(
					collisionLoyal.GetEntity())) {continue;}

				var unit = entityCollision.Entity.GetComponent<Unit>();
				if (unit == null || unit.NatureType != UnitNatureType.Organic) {continue;}
				
				var modifiable = entityCollision.Entity.GetComponent<Modifiable>();
				if (modifiable != null && modifiable.HasModifier(modifierConfig.name)) {continue;}
				
				var healthy = entityCollision.Entity.GetComponent<Healthy>();
				if (healthy == null) {continue;}

				var currentPercentage = healthy.GetCurrentPercentage();
				// Full-health allies are excluded, so a healthy group yields no candidates and a
				// negative response.
				if (currentPercentage >= 100) {continue;}
				woundedAllies.Add(healthy, currentPercentage);
			}

			if (woundedAllies.Count > 0) {
				// Lowest percentage first, so the most wounded ally is considered before the rest.
				foreach (var pair in woundedAllies.OrderBy(x => x.Value)) {
					// Either condition qualifies: an ally at 75% passes, and one at 90% missing
					// 200 hitpoints passes when the heal amount is 150.
					if (pair.Key.GetCurrentPercentage() < HealHealthPercentageThreshold ||
					    pair.Key.MissingHitpoints >= modifierConfig.GetHealAmount()) {
						var parameterBag = new ParameterBag {TargetObject = pair.Key.GetEntity()};
						if (GetBehavior().ValidateAction(parameterBag)) {
							// Claiming the target makes IsTargetClaimed skip it in later checks.
							ClaimTarget(parameterBag.TargetObject);
							return CreateResponse(true, parameterBag);
						}
					}
				}
			}

			return CreateResponse(false);
		}
	}
}

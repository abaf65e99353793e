/*
 * Aims a meteor at the hostile ground unit within Range whose surroundings hold the most hostiles.
 * Candidates inside Radius of the caster are skipped, as are invalid and claimed ones. For each
 * remaining candidate, units within Radius of it are split into owned-or-allied and hostile. A
 * candidate qualifies only with more hostiles than friends, and replaces the current best only
 * with strictly more hostiles. The best target's position is validated and claimed.
 */
using AI.Behaviors.Triggers;
using Entities;
using Entities.Components;
using Entities.Components.Control;
using Fow;
using JetBrains.Annotations;
using UnityEngine;
using Utils;

namespace AI.Behaviors.Spells.Micro {
	[UsedImplicitly]
	public class MeteoriteTrigger : ABehaviorTrigger {
		/// <summary>
		/// At most 10 candidates within Range are examined.
		/// </summary>
		private readonly Collider2D[] _enemiesInRange = new Collider2D[10];
		/// <summary>
		/// At most 7 units around each candidate are counted.
		/// </summary>
		private readonly Collider2D[] _entitiesAroundTarget = new Collider2D[7];
        
		public MeteoriteTrigger(Commanded commanded, ABehavior behavior) : base(commanded,
			behavior) {
		}

		protected override TriggerResponse OnCheckTrigger() {
			var canCast = GetBehavior().IsCooledDown() && GetBehavior().HasRequisites();
			if (!canCast) {return CreateResponse(false);}
			
			var loyal = Commanded.GetComponent<Loyal>();
			var fow = Commanded.GetComponent<FogOfWarUnit>();
			var range = ((ACastBehavior)GetBehavior()).Range;
			var radius = ((ACastBehavior)GetBehavior()).Radius;
			var enemiesInRange = Physics2D.OverlapCircleNonAlloc(
				Commanded.transform.position,
				range,
				_enemiesInRange,
				Mask.GroundUnit.GetMask()
			);
			
			var maxEnemiesAroundTarget = 0;
			Entity target = null;
			for (var i = 0; i < enemiesInRange; i++) {
				// Skips targets so close that the caster would sit inside the blast radius.
				if (Vector2.Distance(_enemiesInRange[i].transform.position, Commanded.transform.position) <
				    radius) {continue;}
				
				var collisionLoyal = _enemiesInRange[i].GetComponent<Loyal>();
				var hideAble = _enemiesInRange[i].GetComponent<HideAble>();
				if( !IsValidHostile(loyal, fow, collisionLoyal, hideAble)) {continue;}

				if(IsTargetClaimed(
					collisionLoyal.GetEntity())) {continue;}

				var maxHostilesAroundTarget = 0;
				var maxFriendsAroundTarget = 0;
				var entitiesAroundTarget = Physics2D.OverlapCircleNonAlloc(
					_enemiesInRange[i].transform.position,
					radius,
					_entitiesAroundTarget,
					Mask.GroundUnit.GetMask());
				for (var k = 0; k < entitiesAroundTarget; k++) {
					var entityAroundTarget = _entitiesAroundTarget[k].GetComponent<Loyal>();
					// Units that are neither owned/allied nor hostile, or that lack Loyal, count
					// toward neither tally.
					if (entityAroundTarget != null && loyal.IsOwnedOrAlly(entityAroundTarget)) {
						maxFriendsAroundTarget++;
					} else if (entityAroundTarget != null && loyal.IsHostile(entityAroundTarget)) {
						maxHostilesAroundTarget++;
					}
				}

				// E.g. 2 hostiles and 2 friends is rejected; 3 hostiles and 1 friend qualifies.
				if (maxHostilesAroundTarget <= maxFriendsAroundTarget) {continue;}

				// Strictly greater is required, so on a tie the earlier candidate is kept.
				if (maxHostilesAroundTarget <= maxEnemiesAroundTarget) {continue;}
				
				maxEnemiesAroundTarget = maxHostilesAroundTarget;
				target = collisionLoyal.GetEntity();
			}

			if (target != null) {
				var parameterBag = new ParameterBag() {
					Position = target.transform.position
				};
				if (GetBehavior().ValidateAction(parameterBag)) {
					ClaimTarget(target);
					return CreateResponse(true, parameterBag);
				}
			}

			return CreateResponse(false);
		}
	}
}

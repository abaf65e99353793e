/*
 * Spell trigger whose readiness check and target scan are both virtual so derived triggers can
 * replace either one. The constructor caches the map's entity spatial grid and the caster's Loyal
 * and FogOfWarUnit. OnCheckTrigger first calls IsBehaviorReady and only runs Contents when that
 * passes.
 */
using System.Collections.Generic;
using Entities;
using Entities.Components;
using Entities.Components.Attack;
using Entities.Components.Control;
using Fow;
using Pathfinding;
using UnityEngine;
using Utils;

namespace AI.Behaviors.Spells.Micro {
    public class GenericTrigger :
        Triggers.ABehaviorTrigger {
        protected EntitySpatialGrid EntitySpatialGrid;
        protected TargetValidator TargetValidator;
        protected Loyal Loyal;
        protected FogOfWarUnit Fow;
        /// <summary>
        /// Reused buffer that each OverlapCircleAllNonAlloc call in Contents fills with the units
        /// around the current candidate.
        /// </summary>
        protected List<EntityCollision> EntitiesAroundTarget = new List<EntityCollision>();

        public GenericTrigger(Commanded commanded, ABehavior behavior) : 
            base(commanded, behavior) {
            EntitySpatialGrid =
                Maps.Map.Default.GetComponent<SpatialGrid>().EMS;
            Loyal = commanded.GetComponent<Loyal>();
            Fow = commanded.GetComponent<FogOfWarUnit>();
        }
        
        /// <summary>
        /// Both conditions must hold, so a spell off cooldown but lacking requisites stays unready.
        /// </summary>
        protected virtual bool IsBehaviorReady() {
            return GetBehavior().IsCooledDown() && GetBehavior().HasRequisites();
        }

        protected override Triggers.TriggerResponse OnCheckTrigger() {
            if (!IsBehaviorReady()) {return CreateResponse(false);}
            return Contents();
        }

        /// <summary>
        /// Gathers ground units within the spell's Range, skips claimed ones and those inside
        /// Radius, and queries around each remaining one, yet this version returns a negative
        /// response in every case.
        /// </summary>
        protected virtual Triggers.TriggerResponse Contents(){
            var sight = ((ACastBehavior)GetBehavior()).Range;
            var radius = ((ACastBehavior)GetBehavior()).Radius;
            var alliesInSight = 
                EntitySpatialGrid.OverlapCircleAll(Commanded.transform.position,sight,Utils.Mask.GroundUnit.GetMask());

            foreach (var alliesInSightEntityCollision in alliesInSight) {
                var entity = alliesInSightEntityCollision.Entity;
                var distance = alliesInSightEntityCollision.Distance;
                // Units nearer than Radius are skipped, so with Range 8 and Radius 2 a unit at
                // distance 1.5 is ignored and one at 3 is kept.
                if (distance < radius){continue;}
                
                var loyal = entity.GetComponent<Loyal>();
                
                if(IsTargetClaimed(
                    loyal.GetEntity())) {continue;}

                EntitySpatialGrid.OverlapCircleAllNonAlloc(EntitiesAroundTarget, entity.transform.position, radius,
                    Utils.Mask.GroundUnit.GetMask());
            }


            return CreateResponse(false);
        }
    }
}

/*
 * Looks within eight units for an injured allied building or mechanical unit that is standing
 * still, not under construction and not already claimed, then claims it and offers it to the
 * behavior. Claims last five seconds and are shared by all instances of this trigger type, so
 * repairers spread over different targets.
 */
using Assemblies.Common.Enums;
using Entities;
using Entities.Buildings;
using Entities.Components;
using Entities.Components.Bars;
using Entities.Components.Control;
using Entities.Units;
using Fow;
using Maps;
using Pathfinding;
using UnityEngine;
using Utils;
using Unit = Entities.Units.Unit;

namespace AI.Behaviors.Triggers {
  public class RepairEntityTrigger : ABehaviorTrigger {
    private readonly Collider2D[] _inRangeHits = new Collider2D[20];
    
    public RepairEntityTrigger(Commanded commanded, ABehavior behavior) : base(commanded, behavior) { }

    protected override TriggerResponse OnCheckTrigger() {
      if (Commanded.IsBusy()) {
        return CreateResponse(false);
      }
      
      // Both components are required; a missing one throws rather than returning a non-activating
      // response.
      var meLoyal = RequireComponent<Loyal>();
      var meFowUnit = RequireComponent<FogOfWarUnit>();

      var spatialGrid = Map.Default.GetComponent<SpatialGrid>();
            
      var hitCount = Physics2D.OverlapCircleNonAlloc(Commanded.transform.position, 8f, _inRangeHits,
        Mask.UnitOrBuilding.GetMask());

      for (var i = 0; i < hitCount; i++) {
        var hit = _inRangeHits[i];
        var entity = hit.GetComponent<Entity>();

        if (entity == null) {
          continue;
        }
        
        var hitLoyal = hit.GetComponent<Loyal>();
        
        // Only owned or allied targets that are active and alive pass.
        if (!IsValidAllied(meLoyal, hitLoyal)) {
          continue;
        }
        
        if (IsTargetClaimed(entity)) {
          continue;
        }

        if (entity is BuildingConstruction) {
          continue;
        }

        var hitHealthy = hitLoyal.GetComponent<Healthy>();
        
        // targets that can be repaired (injured)
        if (hitHealthy == null || hitHealthy.MissingHitpoints <= 0) {
          continue;
        }

        // Other entity kinds with health are skipped.
        if (!(entity is Building) && !(entity is Unit)) {
          continue;
        }
        
        var hitUnit = entity as Unit;
        
        // Only mechanical units are repaired, as by a manual repair; other natures are skipped.
        if (hitUnit != null && hitUnit.NatureType != UnitNatureType.Mechanical) {
          continue;
        }
        
        // Moving units are skipped; buildings pass because hitUnit is null for them.
        if (hitUnit != null && hitUnit.GetComponent<Movable>().IsMoving() ) { 
          continue;
        }
        
        // The claim is taken before validation, so a target the behavior rejects stays claimed for
        // five seconds anyway.
        ClaimTarget(entity);
        
                  
        var parameterBag = new ParameterBag {
          TargetObject = entity
        };

        if (GetBehavior().ValidateAction(parameterBag)) {
          return CreateResponse(true, parameterBag);
        }
      }

      return CreateResponse(false);
    }
  }
}

/*
 * Moves entities in and out of buildings. Entering hands the entity to the building and
 * deactivates it. Exiting releases it, reactivates it and places it beside the building's Base
 * through FindHugPosition.
 */
using Entities;
using Entities.Buildings;
using Entities.Components;
using Placeables;
using UnityEngine;

namespace Utils {
    public static class BuildingUtils {

        public static void ExitBuilding(Building building, Entity exitingEntity) {
            building.ReleaseEntity(exitingEntity);
            exitingEntity.SetActive(true);
            exitingEntity.GetComponent<Movable>().Position = exitingEntity.GetComponent<Base>().FindHugPosition(building.GetComponent<Base>());
        }

        public static void ExitBuildingTowards(Building building, Entity exitingEntity, Vector3 towards) {
            building.ReleaseEntity(exitingEntity);
            exitingEntity.SetActive(true);
            // The same point drives both placement and facing, so the entity needs an Animated
            // component.
            exitingEntity.GetComponent<Movable>().Position = exitingEntity.GetComponent<Base>().FindHugPosition(building.GetComponent<Base>(), towards);
            exitingEntity.GetComponent<Animated>().SetDirectionTowards(towards);
        }

        public static void EnterBuilding(Building building, Entity enteringEntity) {
            building.ContainEntity(enteringEntity);
            enteringEntity.SetActive(false);
        }

        static Vector3 GetExitDirection(Vector3 from, Vector3 to)
        {
            // Returns a point one unit from the start toward the target; from (0,0,0) to (3,4,0)
            // it gives (0.6,0.8,0).
            return ( from+(to - from).normalized );
        }
        static Vector3 GetEntranceDirection(Vector3 from, Vector3 to)
        {
            // Rotates the offset from start to target by ten degrees about Z and adds it beyond
            // the target; from (0,0,0) to (1,0,0) this gives about (1.985,0.174,0).
            var q = Quaternion.Euler(0.0f,0,10.0f);			
            return to + q*(to - from);
        }
    }
}

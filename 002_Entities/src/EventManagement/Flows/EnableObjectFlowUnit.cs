/*
 * Shows or hides units for the duration of a flow and can restore them afterwards. OnExecute
 * deactivates every entity found within Radius of the placeholder and sets the referenced unit and
 * collection units active or inactive according to Enable. It records every object it touched and
 * ends at once; Cleanup reactivates all recorded objects when ReenableAfter is set.
 */
using System.Collections.Generic;
using Entities;
using EventManagement.Data;
using UnityEngine;
using Utils;

namespace EventManagement.Flows
{
    public class EnableObjectFlowUnit : FlowUnit
    {
        public bool Enable = true;
        public bool ReenableAfter = true;

        public UnitFlowData UnitData;
        public UnitCollectionFlowData UnitCollectionData;
        public FlowPlaceholder Placeholder;
        public float Radius;

        private readonly List<GameObject> _disabledObjects = new List<GameObject>();

        protected override void OnExecute()
        {
            if (Placeholder != null && Radius > 0)
            {
                // Objects in the radius are deactivated whatever Enable says, and only colliders
                // with an Entity component count.
                var colliders = Physics2D.OverlapCircleAll(Placeholder.transform.position, Radius, Mask.Entity.GetMask());
                foreach (var col in colliders)
                {
                    if (col.GetComponent<Entity>() == null)
                    {
                        continue;
                    }
                    _disabledObjects.Add(col.gameObject);
                    col.gameObject.SetActive(false);
                }
            }
            if (UnitData != null)
            {
                var unit = UnitData.GetUnit(false);
                if (unit != null)
                {
                    unit.gameObject.SetActive(Enable);
                    _disabledObjects.Add(unit.gameObject);
                }
            }
            if (UnitCollectionData != null)
            {
                foreach (var unit in UnitCollectionData.GetUnits())
                {
                    // As with the single unit, null entries in the collection are skipped.
                    if (unit == null)
                    {
                        continue;
                    }
                    unit.gameObject.SetActive(Enable);
                    _disabledObjects.Add(unit.gameObject);
                }
            }
            Started();
            Ended();
        }

        public override void Cleanup()
        {
            if (!ReenableAfter)
            {
                return;
            }
            // Everything recorded is set active, including units this unit had enabled. With
            // Enable false and ReenableAfter true, the units stay hidden only until cleanup.
            foreach (var gameObject in _disabledObjects)
            {
                gameObject.SetActive(true);
            }
        }

        public override bool IsDone()
        {
            return State == FlowUnitState.Done;
        }

        public override bool IsValid()
        {
            // Valid with any one target source; a placeholder alone also needs a positive Radius.
            return UnitData != null || UnitCollectionData != null || (Placeholder != null && Radius > 0);
        }
    }
}

/*
 * Moves units to another player. OnExecute collects Loyal components from a unit collection, from
 * unit data entries, and from every loyal of FromPlayer. It then assigns each one to Player and
 * can make the selectable ones blink.
 */
using System.Collections.Generic;
using System.Linq;
using Entities.Components;
using Entities.Units;
using EventManagement.Data;
using UnityEngine;

namespace EventManagement.Flows.Management
{
    public class SetPlayerFlowUnit : FlowUnit
    {
        public UnitCollectionFlowData UnitCollection;

        public List<Loyal> Loyals;

        public List<UnitFlowData> Units;
            
        public Player FromPlayer;

        public Player Player;

        /// <summary>
        /// When set, each reassigned object that has a Selectable blinks after changing owner.
        /// </summary>
        public bool Blink;
        
        protected override void OnExecute()
        {
            List<Loyal> loyals = new List<Loyal>();

            if (UnitCollection != null)
            {
                foreach (Unit unit in UnitCollection.GetUnits())
                {
                    Loyal loyal = unit != null ? unit.GetComponent<Loyal>() : null;

                    // Duplicates are checked only within the first two sources.
                    if (loyal != null && !loyals.Contains(loyal))
                    {
                        loyals.Add(loyal);
                    }
                }
            }

            foreach (UnitFlowData unitData in this.Units)
            {
                // forceCreate false means missing units are skipped rather than created.
                var unit = unitData.GetUnit(false);

                Loyal loyal = unit != null ? unit.GetComponent<Loyal>() : null;

                if (loyal != null && !loyals.Contains(loyal))
                {
                    loyals.Add(loyal);
                }
            }

            if (FromPlayer != null)
            {
                // These are appended without a duplicate check, so a loyal already gathered from
                // the other sources may be handled twice.
                loyals.AddRange(FromPlayer.GetLoyals());
            }
            
            foreach (Loyal loyal in loyals)
            {
                if (loyal == null)
                    continue;

                // Reassignment happens before Blink.
                loyal.SetPlayer(Player);

                if (Blink && loyal.GetComponent<Selectable>() != null)
                {
                    loyal.GetComponent<Selectable>().Blink();
                }
            }
            
            Started();
            Ended();
        }

        public override void Cleanup()
        {
        }

        public override bool IsDone()
        {
            return State == FlowUnitState.Done;
        }

        public override bool IsValid()
        {
            // Any entry in Loyals makes the unit invalid.
            if (Loyals != null && Loyals.Count > 0)
                return false;

            // Otherwise, a target Player and at least one source are required; an empty Units list
            // does not count as a source.
            return Player != null && (FromPlayer != null || UnitCollection != null || (Units != null && Units.Count > 0));
        }
    }
}

/*
 * Sets one relation between every pair of listed players and then refreshes their units. The
 * relation is set in both directions for each pair. Unit presentation is re-evaluated when any
 * listed player is active, and all their units' tasks can be cleared. One player's units can be
 * made to blink, and the fog of war units of inactive players are registered. Started is called
 * before the work and Ended after it.
 */
using System.Collections.Generic;
using System.Linq;
using Assemblies.Common.Enums;
using Entities.Components;
using Entities.Components.Control;
using Fow;
using Pathfinding.Formation;
using Pathfinding.Formation.FormationComposition;
using Services;
using UnityEngine;

namespace EventManagement.Flows.Management
{
    public class SetPlayerRelationsFlowUnit : FlowUnit
    {
        public List<Player> Players = new List<Player>();

        public Relation PlayerRelation;
        
        /// <summary>
        /// On by default: every loyal of each listed player loses its tasks, including the current
        /// one.
        /// </summary>
        public bool ResetTasks = true;
        
        /// <summary>
        /// Optional; this player's loyals blink whether or not it is in Players.
        /// </summary>
        public Player BlinkPlayer;

        protected override void OnExecute()
        {
            Started();

            foreach (Player playerA in Players)
            {
                if (playerA == null)
                    continue;
                
                // Pairs are ordered, so players A, B and C make six calls, including both A to B
                // and B to A.
                foreach (Player playerB in Players.Where(playerB => playerB != playerA))
                {
                    if (playerB == null)
                        continue;

                    PlayerManager.Default.SetRelationBetween(playerA, playerB, PlayerRelation);
                }
            }

            // Computed once; if any listed player is active, every loyal of every listed player
            // re-evaluates its presentation.
            var currentActive = Players.Any(player => player != null && player.Active);

            foreach (Player player in this.Players)
            {
                if (player == null)
                    continue;

                foreach (Loyal loyal in player.GetLoyals())
                {
                    if (currentActive)
                    {
                        // Presentation is evaluated after the relations above have been set.
                        loyal.GetComponent<Selectable>().EvaluatePresentation();
                    }
                    
                    if (ResetTasks)
                    {
                        loyal.GetComponent<Commanded>().ClearTasks(clearCurrent: true);
                    }

                }
            }
            
            if (BlinkPlayer != null)
            {
                foreach (Loyal loyal in BlinkPlayer.GetLoyals())
                {
                    if (loyal == null)
                        continue;
                    
                    var selectable = loyal.GetComponent<Selectable>();

                    if (selectable != null)
                    {
                        selectable.Blink();
                    }
                }
            }
            
            foreach (Player player in Players)
            {
                // Only the fog of war units of inactive players are registered.
                if (player == null || player.Active)
                    continue;

                foreach (FogOfWarUnit fogOfWarUnit in player.GetLoyals<FogOfWarUnit>())
                {
                    fogOfWarUnit.Register();
                }
            }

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
            // At least two players are needed to form a pair, and the relation must not be None.
            return Players.Count > 1 && PlayerRelation != Relation.None;
        }
    }
}

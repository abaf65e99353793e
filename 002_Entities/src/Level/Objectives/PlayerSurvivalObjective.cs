/*
 * Objective won once its depends-on objectives are complete and lost once the Player has no
 * buildings left.
 */
using System.Linq;
using Entities.Buildings;
using UnityEngine;

namespace Level.Objectives
{
    public class PlayerSurvivalObjective : Objective
    {
        [SerializeField] public Player Player;

        protected override void OnStart()
        {
        }

        protected override void OnCheckCompletion()
        {
            if (AreDepedsOnObjectivesComplete())
            {
                CompleteObjective();
            }
            // Completion is checked first, and FailObjective ignores completed objectives.
            if (!Player.GetLoyals<Building>().Any())
            {
                FailObjective();
            }
        }
    }
}

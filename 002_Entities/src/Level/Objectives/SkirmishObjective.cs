/*
 * Skirmish win rule: fails when Player owns no buildings, otherwise completes once no enemy of the
 * active player has an active Bot component.
 */
using System.Linq;
using AI.Bot;
using Entities.Buildings;
using Services;
using UnityEngine;

namespace Level.Objectives
{
    public class SkirmishObjective : Objective
    {
        [SerializeField] public Player Player;
        
        protected override void OnStart()
        {
        }

        protected override void OnCheckCompletion()
        {
            if (!Player.GetLoyals<Building>().Any())
            {
                FailObjective();
                return;
            }            
            foreach (var enemy in PlayerManager.Default.GetEnemiesOfActive())
            {
                // Enemies without a Bot component never block the win, while a single enemy with
                // an active Bot keeps the objective running.
                if (enemy.GetComponent<Bot>() != null && enemy.GetComponent<Bot>().Active)
                {
                    return;
                }
            }
            CompleteObjective();
        }
    }
}

/*
 * Completes once the assigned Player owns no Building loyals; it never fails on its own.
 */
using System.Linq;
using Entities.Buildings;
using UnityEngine;

namespace Level.Objectives
{
    public class EliminatePlayerObjective : Objective
    {
        [SerializeField] public Player Player;

        protected override void OnCheckCompletion()
        {
            if (!Player.GetLoyals<Building>().Any())
            {
                CompleteObjective();
            }
        }
    }
}

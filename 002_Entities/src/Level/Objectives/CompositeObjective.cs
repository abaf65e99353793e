/*
 * Objective that completes when every child in Objectives is complete, starting the children when
 * it starts and reacting to their close events; it also polls the same condition on each check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Level.Objectives
{
    public class CompositeObjective : Objective
    {
        public List<Objective> Objectives;

        public override string GetTitle()
        {
            // With two or more children the title shows a count, e.g. one of three complete gives
            // "Title (1/3)".
            return Objectives.Count < 2 ? base.GetTitle() : string.Format("{0} ({1})", Title, Objectives.Count(objective => objective.IsComplete) + "/" + Objectives.Count);
        }

        protected override void OnStart()
        {
            foreach (var objective in Objectives)
            {
                objective.StartObjective();
                objective.ObjectiveClosedDelegate += ObjectiveClosed;
            }
        }

        private void ObjectiveClosed(Objective objective)
        {
            if (Objectives.All(obj => obj.IsComplete))
            {
                CompleteObjective();
            }
            else
            {
                // Any close short of all children complete, a child failing included, only posts
                // an update.
                NotifyDelegateAboutUpdate();
            }
        }

        protected override void OnCheckCompletion()
        {
            if (Objectives.All(objective => objective.IsComplete))
            {
                CompleteObjective();
            }
        }
    }
}

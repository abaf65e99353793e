/*
 * Saves an objective's state, its linked entity Uids and its elapsed time, and restores them onto
 * the scene objective with the same GameObject name. Entity references survive the round trip only
 * as Uid strings, which are resolved against the entities rebuilt on load.
 */
using System.Collections.Generic;
using System.Linq;
using Entities;
using JetBrains.Annotations;
using Level.Objectives;

namespace Serialization.MainComponents
{
    public class ObjectiveSave : IStorable
    {
        [UsedImplicitly, Store] public string ObjectIdentifier;
        [UsedImplicitly, Store] public int State;
        [UsedImplicitly, Store] public List<string> Entities = new List<string>();
        [UsedImplicitly, Store] public float TotalElapsedTime;

        public ObjectiveSave()
        {
        }

        public ObjectiveSave(Objective objective)
        {
            ObjectIdentifier = objective.gameObject.name;
            // The enum is stored as its int value and cast back in OnAwakeSetupObjective.
            State = (int)objective.ObjectiveState;

            if (objective is IEntityList entityList)
            {
                // Null entries are dropped, so only live entities keep their Uid.
                Entities.AddRange(entityList.EntityList
                    .Where(e => e != null)
                    .Select(e => e.Uid));
            }

            if (objective is TimedObjective timedObjective)
            {
                TotalElapsedTime = timedObjective.TotalElapsedTime;
            }
        }

        public void OnAwakeSetupObjective(IEnumerable<Objective> objectives, IEnumerable<Entity> entitieses)
        {
            // The first objective with a matching name wins. If no name matches, the saved data is
            // ignored.
            Objective objective = objectives.FirstOrDefault(i => i.gameObject.name == ObjectIdentifier);
            if (objective != null)
            {
                objective.SetObjectiveState((Objective.State)State);

                if (objective is IEntityList entityList)
                {
                    // The list is rebuilt in the order of entitieses, not the saved order, and
                    // Uids with no matching entity are skipped.
                    entityList.SetEntityList(entitieses.Where(e => Entities.Contains(e.Uid)));
                }

                if (objective is TimedObjective timedObjective)
                {
                    timedObjective.SetTotalElapsedTime(TotalElapsedTime);
                }
            }
        }

        public void OnDeserialized()
        {
        }
    }
}

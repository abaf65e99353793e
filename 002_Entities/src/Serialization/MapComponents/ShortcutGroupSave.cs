/*
 * Persists a control group as its key code and the Uids of its living members, and rebuilds the
 * group from the loaded entities.
 */
using System.Collections.Generic;
using System.Linq;
using Entities;
using Entities.Components;
using JetBrains.Annotations;
using UnityEngine;

namespace Serialization.MapComponents
{
    public class ShortcutGroupSave : IStorable
    {
        [Store]
        [UsedImplicitly]
        public int Shortcut;

        [Store]
        [UsedImplicitly]
        public List<string> Entities = new List<string>();

        public ShortcutGroupSave()
        {
        }

        public ShortcutGroupSave(KeyCode keycode, List<Selectable> group)
        {
            Shortcut = (int)keycode;
            // Selectables that are null, have no entity or whose entity is dead are left out, so a
            // group can save with fewer members than it had.
            Entities.AddRange(from e in
                              from e in @group
                              where e != null && e.GetEntity() != null && e.GetEntity().IsAlive
                              select e
                              select e.GetEntity().Uid);
        }

        public void OnAwakeAddToDictionary(Dictionary<KeyCode, List<Selectable>> buffer, IEnumerable<Entity> allEntities)
        {
            // Members come back in the order of allEntities, not in the saved order.
            var entitiesInGroup = (from e in allEntities
                                   where this.Entities.Contains(e.Uid)
                                   select e.GetComponent<Selectable>()).ToList();

            if (entitiesInGroup.Count > 0)
            {
                // Dictionary.Add throws if the key is already present, so each shortcut can be
                // restored only once per buffer. An empty group adds no key at all.
                buffer.Add((KeyCode)Shortcut, entitiesInGroup);
            }
        }
    }
}

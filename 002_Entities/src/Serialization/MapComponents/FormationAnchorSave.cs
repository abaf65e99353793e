/*
 * Saves a formation anchor's Uid, position, formation type, direction and destination, along with
 * the Uids of its purpose and agent entities, and rebuilds those links onto an existing anchor.
 * OnAwakeSetupFormationAnchor resolves each Uid to a Movable component in otherEntities and adds
 * it either to Purpose or as a movable, then calls Init and finally sets the position. Uids that
 * don't resolve, or entities without a Movable, are skipped.
 */
using System.Collections.Generic;
using System.Linq;
using Entities;
using Entities.Components;
using Pathfinding.Formation;
using UnityEngine;

namespace Serialization.MapComponents
{
    public class FormationAnchorSave : IStorable
    {
        [Store, JetBrains.Annotations.UsedImplicitlyAttribute]
        public string Identifier;

        [Store, JetBrains.Annotations.UsedImplicitlyAttribute]
        public Vector2 Position;

        /// <summary>
        /// The formation's runtime type, stored through TypeSave and passed to Init on load.
        /// </summary>
        [Store, JetBrains.Annotations.UsedImplicitlyAttribute]
        public TypeSave FormationType;

        [Store, JetBrains.Annotations.UsedImplicitlyAttribute]
        public Vector2 Direction;

        [Store, JetBrains.Annotations.UsedImplicitlyAttribute]
        public Vector2 Destination;

        /// <summary>
        /// Purpose entries that are null, or whose entity is null, are left out when saving.
        /// </summary>
        [Store, JetBrains.Annotations.UsedImplicitlyAttribute]
        public List<string> Purpose = new List<string>();

        /// <summary>
        /// Agents whose Movable or entity is null are left out when saving.
        /// </summary>
        [Store, JetBrains.Annotations.UsedImplicitlyAttribute]
        public List<string> Movables = new List<string>();

        public FormationAnchorSave() { }

        public FormationAnchorSave(FormationAnchor formationAnchor)
        {
            // A null anchor leaves every field at its default value and both lists empty.
            if (formationAnchor == null)
            {
                return;
            }

            Identifier = formationAnchor.Uid;
            Position = formationAnchor.transform.position;
            Destination = formationAnchor.Destination;

            FormationType = new TypeSave(formationAnchor.Formation.GetType());

            Direction = formationAnchor.Direction;

            Purpose.AddRange(
                formationAnchor.Purpose
                    .Where(p => p != null && p.GetEntity() != null)
                    .Select(purpose => purpose.GetEntity().Uid));

            Movables.AddRange(
                formationAnchor.Agents
                    .Where(a => a != null && a.Movable != null && a.Movable.GetEntity() != null)
                    .Select(agent => agent.Movable.GetEntity().Uid));
        }

        public void OnAwakeSetupFormationAnchor(FormationAnchor formationAnchor, List<Entity> otherEntities)
        {
            formationAnchor.Uid = Identifier;

            foreach (string purpose in Purpose)
            {
                // Purpose Uids are resolved to Movable components too, just like the agents.
                Movable purposeComponent = GetEntityComponent<Movable>(purpose, otherEntities);
                if (purposeComponent != null)
                {
                    formationAnchor.Purpose.Add(purposeComponent);
                }
            }

            foreach (string movable in Movables)
            {
                Movable movableComponent = GetEntityComponent<Movable>(movable, otherEntities);
                if (movableComponent != null)
                {
                    formationAnchor.AddMovable(movableComponent);                    
                }
            }

            // The position is written after Init, so the saved position is the final value
            // whatever Init does to the transform.
            formationAnchor.Init(FormationType.Type, Destination, Direction, false);
            formationAnchor.transform.position = Position;
        }

        /// <summary>
        /// Returns the component of the first entity with the given Uid, or null when no entity
        /// matches or the entity lacks the component.
        /// </summary>
        private T GetEntityComponent<T>(string entityIdentifier, List<Entity> entities) where T : Component
        {
            Entity entity = entities.FirstOrDefault(e => e.Uid == entityIdentifier);
            return entity != null ? entity.GetComponent<T>() : default(T);
        }
    }
}

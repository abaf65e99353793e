/*
 * Keeps a list of the T components on entities that become loyal to the active player, fed by the
 * player's loyal-added and loyal-removed notifications. Subclasses hook into OnEntityAdded and
 * OnEntityRemoved, and readers get the same live list through GetManagedEntities.
 */
using System.Collections.Generic;
using UnityEngine;
using Entities.Components;

namespace Services
{
    public abstract class EntityManager<T> : MonoBehaviour where T : Component
    {
        public delegate void EntityListChangedChanged();
        public delegate void EntityRemoved(T entity);
        public delegate void EntityAdded(T entity);

        protected readonly List<T> AllEntities = new List<T>();

        protected virtual void Awake()
        {
            NotificationCenter.Default.AddObserver(LoyalAdded, "Player.LoyalAddedNotification");
            NotificationCenter.Default.AddObserver(LoyalRemoved, "Player.LoyalRemovedNotification");
        }

        protected virtual void OnDestroy()
        {
            NotificationCenter.Default.RemoveObserver(LoyalAdded);
            NotificationCenter.Default.RemoveObserver(LoyalRemoved);
        }

        private void LoyalAdded(Notification notification)
        {
            var loyal = (Loyal)notification.UserInfo;
            // Only entities of the player who is active when the notification arrives are tracked.
            if (loyal.Player != PlayerManager.Default.GetActive()) return;
            var entity = loyal.GetEntity().GetComponent<T>();
            // Entities without a T component are ignored.
            if (entity == null) return;
            AllEntities.Add(entity);
            OnEntityAdded(entity);
        }

        private void LoyalRemoved(Notification notification)
        {
            var loyal = (Loyal)notification.UserInfo;
            var entity = loyal.GetEntity().GetComponent<T>();
            // There is no player check here; an entity is removed only if the list holds it, so
            // each removal matches an earlier add.
            if (entity != null && AllEntities.Contains(entity))
            {
                AllEntities.Remove(entity);
                OnEntityRemoved(entity);
            }
        }

        protected virtual void OnEntityAdded(T entity) { }
        protected virtual void OnEntityRemoved(T entity) { }

        // Returns all units owned by active player
        public List<T> GetManagedEntities()
        {
            // The list itself is returned, so callers see later additions and removals.
            return AllEntities;
        }

    }
}

/*
 * Gives each unit and building that becomes loyal to the active player a debug window component,
 * and switches those windows on or off. It inherits the entity list from EntityManager and adds a
 * UnitDebug or BuildingDebug as each entity arrives. It also listens for the entity-debug
 * notification, which sets one shared enabled flag for all tracked entities. New entities start
 * with the last flag received, so entities that arrive after a toggle match the rest.
 */
using UnityEngine;
using Entities;
using Entities.Units;
using Entities.Buildings;

namespace Services.Debug { 
    public class DebugManager : EntityManager<Entity>
    {
        public const string EnableEntityDebugingNotification = "EntityDebugManager.EnableEntityDebugingNotification";
        public const string EnableFormationDebugingNotification = "EntityDebugManager.EnableFormationDebugingNotification";

        /// <summary>
        /// Last value received from the entity debug notification; false until the first one
        /// arrives.
        /// </summary>
        private bool _entityDebugEnabled;

        protected override void Awake()
        {
            base.Awake();
            NotificationCenter.Default.AddObserver(OnEnableEntityDebugingNotification, EnableEntityDebugingNotification);
            NotificationCenter.Default.AddObserver(OnEnableFormationDebugingNotification, EnableFormationDebugingNotification);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            NotificationCenter.Default.RemoveObserver(OnEnableEntityDebugingNotification, EnableEntityDebugingNotification);
            NotificationCenter.Default.RemoveObserver(OnEnableFormationDebugingNotification, EnableFormationDebugingNotification);
        }

        private void OnEnableFormationDebugingNotification(Notification notification)
        {
        }

        private void OnEnableEntityDebugingNotification(Notification notification)
        {
            // Any UserInfo that is not a boolean counts as false and disables the windows.
            _entityDebugEnabled = notification.UserInfo is bool && (bool)notification.UserInfo;
            foreach (var unit in AllEntities)
            {
                var debugComponent = GetDebugComponent(unit);
                if (debugComponent != null)
                {
                    debugComponent.enabled = _entityDebugEnabled;
                }
                else // Adds debug components at runtime
                {
                    AddDebugComponent(unit, _entityDebugEnabled);
                }
            }
        }

        protected override void OnEntityAdded(Entity entity)
        {
            // Skips entities that already have a debug component, so none gets two.
            if (GetDebugComponent(entity) != null) return;
            AddDebugComponent(entity, _entityDebugEnabled);
        }

        /// <summary>
        /// Entities that are neither Unit nor Building get no component, so they are tried again on
        /// each later toggle.
        /// </summary>
        private static void AddDebugComponent(Entity entity, bool enabled)
        {
            if (entity is Unit)
            {
                UnitDebug.AddTo(entity, enabled);
                return;
            }

            if (entity is Building)
            {
                BuildingDebug.AddTo(entity, enabled);
                return;
            }
        }

        private static EntityDebug GetDebugComponent(Entity entity)
        {
            EntityDebug debugComponent = entity.GetComponent<UnitDebug>();
            if (debugComponent == null) debugComponent = entity.GetComponent<BuildingDebug>();
            return debugComponent;
        }
    }
}

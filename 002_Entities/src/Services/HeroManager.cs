/*
 * Tracks Heroic entities through the shared EntityManager base and posts
 * HeroListChangedNotification, with no payload, whenever one is added or removed. Default caches
 * the instance set in Awake or finds it by scene search.
 */
using Entities.Components;
using UnityEngine;

namespace Services
{
    public class HeroManager : EntityManager<Heroic>
    {
        public const string HeroListChangedNotification = "HeroManager.HeroListChangedNotification";

        private static HeroManager _default;
        public static HeroManager Default
        {
            get
            {
                if (_default == null)
                {
                    _default = FindObjectOfType<HeroManager>();
                }

                return _default;
            }
        }

        protected override void Awake()
        {
            // The base Awake runs before the instance is published to Default.
            base.Awake();

            _default = this;
        }

        protected override void OnEntityAdded(Heroic entity)
        {
            NotificationCenter.Default.PostNotification(HeroListChangedNotification);
        }

        protected override void OnEntityRemoved(Heroic entity)
        {
            NotificationCenter.Default.PostNotification(HeroListChangedNotification);
        }
    }
}

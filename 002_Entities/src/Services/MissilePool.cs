/*
 * Keeps reusable missile objects in one queue per missile config name, parented under the pool
 * object. PoolMissilesForConfig builds a batch up front, GetMissile takes a queued missile or
 * builds a new one and activates it, and ReturnMissile parents, enqueues and deactivates it again.
 * CreateMissile registers the config and its queue on first use, so any config a missile was built
 * from has a queue.
 */
using System.Collections.Generic;
using Entities.Components.Attack.Configs;
using Missiles;
using UnityEngine;

namespace Services
{
    public class MissilePool : MonoBehaviour
    {
        /// <summary>
        /// Missiles built up front per config; GetMissile still builds more when a queue runs
        /// empty.
        /// </summary>
        private const int PoolSize = 10;

        private readonly Dictionary<string, MissileConfig> _missileConfigs = new Dictionary<string, MissileConfig>();
        private readonly Dictionary<string, Queue<Missile>> _missiles = new Dictionary<string, Queue<Missile>>();

        private static MissilePool _default;
        public static MissilePool Default
        {
            get
            {
                if (_default == null)
                {
                    _default = FindObjectOfType<MissilePool>();
                }
                return _default;
            }
        }

        public void Awake()
        {
            _default = this;
        }

        private void OnDestroy()
        {
            _default = null;
        }

        public void PoolMissilesForConfig(MissileConfig missileConfig)
        {
            // CreateMissile registers the name, so a second call for the same config adds nothing.
            if (_missileConfigs.ContainsKey(missileConfig.name))
            {
                return;
            }

            for (int i = 0; i < PoolSize; i++)
            {
                ReturnMissile(CreateMissile(missileConfig));
            }
        }

        public Missile GetMissile(MissileConfig missileConfig)
        {
            Missile missile = _missiles.ContainsKey(missileConfig.name) && _missiles[missileConfig.name].Count > 0
                ? _missiles[missileConfig.name].Dequeue()
                : CreateMissile(missileConfig);
            missile.Activate();
            return missile;
        }

        public void ReturnMissile(Missile missile)
        {
            missile.transform.SetParent(transform);
            // The queue for MissileConfigName must already exist, or the indexer throws
            // KeyNotFoundException.
            _missiles[missile.MissileConfigName].Enqueue(missile);
            missile.Deactivate();
        }

        private Missile CreateMissile(MissileConfig missileConfig)
        {
            if (!_missileConfigs.ContainsKey(missileConfig.name))
            {
                _missileConfigs[missileConfig.name] = missileConfig;
            }
            if (!_missiles.ContainsKey(missileConfig.name))
            {
                _missiles[missileConfig.name] = new Queue<Missile>();
            }
            Missile missile = missileConfig.CreateMissile(this);
            // The suffix is the queue length at creation. During pooling each missile is returned
            // before the next is built, so the ten get 0 to 9.
            missile.name += _missiles[missileConfig.name].Count;
            return missile;
        }
    }
}

/*
 * Keeps reusable effectors in one queue per effector config name. PoolEffectorsForConfig fills a
 * queue with five effectors the first time a config is seen. GetEffector takes one from the queue,
 * or builds a new one when the queue is empty, and activates it. ReturnEffector parents it back
 * under the pool, queues it and deactivates it. The queues and the config map are both filled in
 * CreateEffector, which every new effector passes through.
 */
using System.Collections.Generic;
using UnityEngine;
using Effectors;

namespace Services {
    public class EffectorPool : MonoBehaviour
    {
        private const int PoolSize = 5;
        private GameObject _tmpFlag;

        private static EffectorPool _default;
        public static EffectorPool Default
        {
            get
            {
                if (_default == null)
                {
                    _default = FindObjectOfType<EffectorPool>();
                }
                return _default;
            }
        }

        private readonly Dictionary<string, EffectorConfig> _effectorConfigs = new Dictionary<string, EffectorConfig>();
        private readonly Dictionary<string, Queue<Effector>> _effectors = new Dictionary<string, Queue<Effector>>();

        public void Awake()
        {
            _default = this;
        }

        private void OnDestroy()
        {
            _default = null;
        }

        public void PoolEffectorsForConfig(EffectorConfig effectorConfig)
        {
            // A config already registered, whether by an earlier call or by GetEffector creating
            // on demand, is not pooled again.
            if (_effectorConfigs.ContainsKey(effectorConfig.name)) return;
            for (int i = 0; i < PoolSize; i++) 			// Instantiates effector of effectorConfig to the pool in a queue called _effectors
            {
                ReturnEffector(CreateEffector(effectorConfig));
            }
        }

        public Effector GetEffector(EffectorConfig effectorConfig)
        {
            var effector = _effectors.ContainsKey(effectorConfig.name) && _effectors[effectorConfig.name].Count > 0 ? 		// If a pooled effector exists, it is taken from the queue.
                _effectors[effectorConfig.name].Dequeue() : CreateEffector(effectorConfig);			// If it doesn't exist, it creates the new effector.
            effector.Activate();
            return effector;
        }

        public void ReturnEffector(Effector effector)
        {
            effector.transform.SetParent(transform, false);			// the new effector is set as child in the default pool
            // The queue for this name must already exist; CreateEffector creates it for every
            // effector it builds.
            _effectors[effector.EffectorConfigName].Enqueue(effector);		// queuing the effector
            effector.Deactivate();
        }

        private Effector CreateEffector(EffectorConfig effectorConfig)
        {
            if (!_effectorConfigs.ContainsKey(effectorConfig.name))
            {
                _effectorConfigs[effectorConfig.name] = effectorConfig;		// Registers the effector config
            }
            if (!_effectors.ContainsKey(effectorConfig.name))
            {
                _effectors[effectorConfig.name] = new Queue<Effector>();
            }

            var effector = effectorConfig.CreateEffector();
            effector.gameObject.transform.SetParent(transform);
            // The suffix is the queue's current size, so pre-pooling names them 0 to 4, while
            // effectors built when the queue is empty all get 0.
            effector.name += _effectors[effectorConfig.name].Count;

            return effector;
        }
    }
}

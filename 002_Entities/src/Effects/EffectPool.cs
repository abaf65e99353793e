/*
 * Reuses effect objects instead of creating them anew. Effects are kept in one queue per config
 * name. A new one is made through the config only when that queue is empty. The GetEffect
 * overloads take an effect from the queue, place it, show it and, for entities, parent and scale
 * it. ReturnEffect hides an effect at once, but it goes back into its queue only in a later
 * Update, after it has become inactive. This lets effects with a fade-out finish first. Default
 * gives global access to the single pool in the scene.
 */
using System.Collections.Generic;
using Entities;
using UnityEngine;

namespace Effects
{
    public class EffectPool : MonoBehaviour
    {
        #region Fields

        private static EffectPool _default;

        private readonly Dictionary<string, Queue<Effect>> _effects = new Dictionary<string, Queue<Effect>>();

        private readonly List<Effect> _toBeQueued = new List<Effect>();

        #endregion

        #region Unity Bindings

        /// <summary>
        /// If Awake has not run yet, the pool is looked up in the scene on first use and cached.
        /// </summary>
        public static EffectPool Default
        {
            get
            {
                if (_default == null)
                    _default = FindObjectOfType<EffectPool>();
                return _default;
            }
        }

        public void Awake() => _default = this;
        private void OnDestroy() => _default = null;

        #endregion

        #region API

        public Effect GetEffect(EffectInput input)
        {
            // Unlike the overload below, this path has no null-config check, so a setup without a
            // config fails here.
            var effect = GetOrCreateEffect(input.EffectSetup.Config);
            effect.Place(input);
            effect.Show();
            return effect;
        }
        
        public Effect GetEffect(EffectConfig config, Vector2 position, bool objectBound = false)
        {
            return GetEffect(config, position, Vector2.zero, objectBound);
        }

        public Effect GetEffect(EffectConfig config, Vector2 position, Vector2 towards, bool objectBound = false)
        {
            if (config == null)
            {
                Debug.LogWarning("EffectPool received null EffectConfig in the GetEffect method. This is not OK");
                return null;
            }
            
            var effect = GetOrCreateEffect(config);

            effect.Place(position, objectBound);
            effect.Show();
            return effect;
        }

        /// <summary>
        /// The effect is dequeued right after a fresh one is added, so a new instance is handed out
        /// directly and never counts as pooled.
        /// </summary>
        private Effect GetOrCreateEffect(EffectConfig config)
        {
            if (!_effects.ContainsKey(config.name))
                _effects[config.name] = new Queue<Effect>();
                    
            var effects = _effects[config.name];

            if (effects.Count == 0)
                QueueEffect(config.Create(config.name));

            return effects.Dequeue();
        }

        public Effect GetEffect(EffectConfig config, GameObject parentObject)
        {
            return GetEffect(config, parentObject, Vector2.zero);
        }

        public Effect GetEffect(EffectConfig config, GameObject parentObject, Vector2 towards)
        {
            var effect = GetEffect(config, Vector2.zero, Vector2.zero, true);
            // worldPositionStays is false, so the local position set by Place with objectBound
            // true is kept relative to the parent.
            effect.transform.SetParent(parentObject.transform, false);
            return effect;
        }

        public Effect GetEffect(EffectConfig config, Entity entity)
        {
            return GetEffect(config, entity, Vector2.zero);
        }
        
        public Effect GetEffect(EffectConfig config, Entity entity, Vector2 towards)
        {
            var effect = GetEffect(config, Vector2.zero, towards, true);
            effect.transform.SetParent(entity.transform, false);
            var scale = new Vector3(1f, 1f, 1f);
            
            // Example for an entity of size (2, 3): Proportionate gives (2, 3, 2), SquareX gives
            // (2, 2, 2), SquareY gives (3, 3, 3), and NoScale keeps (1, 1, 1).
            switch (effect.EffectScale)
            {
                case EffectScale.NoScale:
                    break;
                case EffectScale.Proportionate:
                    scale = new Vector3(entity.SetOut.Size.x, entity.SetOut.Size.y, entity.SetOut.Size.x);
                    break;
                case EffectScale.SquareX:
                    scale = new Vector3(entity.SetOut.Size.x, entity.SetOut.Size.x, entity.SetOut.Size.x);
                    break;
                case EffectScale.SquareY:
                    scale = new Vector3(entity.SetOut.Size.y, entity.SetOut.Size.y, entity.SetOut.Size.y);
                    break;
            }
            
            effect.Scale(scale);
            return effect;
        }

        public void ReturnEffect(Effect effect)
        {
            effect.Hide();
            _toBeQueued.Add(effect);
        }

        public void Update()
        {
            // Unity's null check also catches effects whose GameObjects were destroyed while
            // waiting, so they are dropped before use.
            _toBeQueued.RemoveAll(effect => effect == null);

            foreach (var effect in _toBeQueued)
            {
                // Effects still fading out stay in the list and are checked again next frame.
                if (effect.isActiveAndEnabled) continue;
                QueueEffect(effect);
            }

            // Removes exactly the entries queued in the loop above, because queuing deactivated
            // them.
            _toBeQueued.RemoveAll(effect => !effect.isActiveAndEnabled);
        }

        public void QueueEffect(Effect effect)
        {
            effect.gameObject.SetActive(false);

            // Reparenting keeps the world position, so an effect returned from an entity stops
            // following it.
            if (transform != null)
                effect.transform.SetParent(transform, true);

            if (!_effects.ContainsKey(effect.gameObject.name))
                _effects[effect.gameObject.name] = new Queue<Effect>();

            _effects[effect.gameObject.name].Enqueue(effect);
        }

        /// <summary>
        /// A null or destroyed effect is treated as already pooled. Otherwise the queue under the
        /// effect's name is searched linearly.
        /// </summary>
        public bool IsBackInPool(Effect effect)
        {
            if (effect == null) return true;
            var key = effect.gameObject.name;
            return _effects.ContainsKey(key) && _effects[key].Contains(effect);
        }
        #endregion
    }
}

/*
 * Base asset for effect factories: a subclass builds the effect object, and Create names it and
 * copies the shared settings onto it.
 */
using UnityEngine;

namespace Effects
{
    public abstract class EffectConfig : ScriptableObject
    {
        public EffectScale EffectScale;
        public bool Rotated;
        
        protected abstract Effect OnCreate();

        public Effect Create(string effectName)
        {
            var result = OnCreate();
            // The name set here is the pool's queue key, so effects made from one config share one
            // queue.
            result.gameObject.name = effectName;
            result.EffectScale = EffectScale;
            result.Rotated = Rotated;
            return result;
        }
    }
}

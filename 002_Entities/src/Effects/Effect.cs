/*
 * Base component for every pooled visual effect: the pool and its callers position, show, play,
 * hide and scale effects only through these members.
 */
using UnityEngine;

namespace Effects
{
    public abstract class Effect : MonoBehaviour
    {
        /// <summary>
        /// Copied from the config in EffectConfig.Create; EffectPool reads it to size effects
        /// attached to an entity.
        /// </summary>
        public EffectScale EffectScale;
        public bool Rotated;
        public abstract bool Autoreturns { get; }
        public abstract void Play();
        public abstract void Place(EffectInput input);
        public abstract void Place(Vector2 position, bool objectBound);
        public abstract void Show();
        public abstract void Hide();
        public abstract void Resume();
        public abstract void Scale(Vector3 size);
        public abstract void Rotate(float angle);
        public abstract void OffsetBy(Vector3 offset);
    }
}

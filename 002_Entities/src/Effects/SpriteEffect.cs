/*
 * Pooled effect that plays an "Effect" animation clip through the Animated component. It can
 * return itself to the pool when the clip finishes. Its position is set from a point plus a fixed
 * Offset, and OffsetBy can shift it again.
 */
using Animations;
using Entities.Components;
using UnityEngine;

namespace Effects
{
    public class SpriteEffect : Effect
    {
        public bool AutoReturn;

        public bool Continous;
        public Vector2 Offset;

        private Vector3 _offsetPosition;

        public override bool Autoreturns => AutoReturn;

        public override void Play()
        {
            // Continous is passed to SetClip with AnimationFinished as the callback; that callback
            // is what returns the effect to the pool.
            GetComponent<Animated>().SetClip("Effect", Continous, null, AnimationFinished);
        }

        public override void Place(EffectInput input)
        {
        }

        public override void Resume()
        {
            
        }

        private void AnimationFinished()
        {
            if (AutoReturn)
            {
                EffectPool.Default.ReturnEffect(this);
            }
        }

        public override void Place(Vector2 position, bool objectBound)
        {
            transform.position = position + Offset;
        }

        public override void Show()
        {
            gameObject.SetActive(true);
        }

        public override void Hide()
        {
            gameObject.SetActive(false);
        }

        public override void Scale(Vector3 size)
        {
            transform.localScale = size;
        }

        public override void Rotate(float angle)
        {

        }

        /// <summary>
        /// The previous offset is removed before the new one is added, so calls replace each other.
        /// For example, (1,0) then (0,2) leaves a net shift of (0,2).
        /// </summary>
        public override void OffsetBy(Vector3 offset)
        {
            transform.position -= _offsetPosition;

            _offsetPosition = offset;

            transform.position += _offsetPosition;
        }
    }
}

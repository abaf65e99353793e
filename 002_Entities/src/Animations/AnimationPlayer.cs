/*
 * Plays a sprite animation clip on a SpriteRenderer, advancing one frame whenever the built-up
 * time passes the current frame's duration divided by the speed modifier. Play adds Time.deltaTime
 * on each call, so it is meant to run once per frame. Triggers fire as their frame is shown,
 * through SendMessage and an optional callback. A clip that does not repeat ends with an
 * AnimationFinished message, a reset and the end callback.
 */
using System;
using UnityEngine;

namespace Animations
{
    public class AnimationPlayer : MonoBehaviour
    {
        /// <summary>
        /// Time since the last frame change; it resets whenever the frame advances or a new clip is
        /// set.
        /// </summary>
        [SerializeField]
        private float _deltaTime;

        /// <summary>
        /// Index of the next frame to show. It runs up to Frames.Count, which marks the end of a
        /// pass.
        /// </summary>
        [SerializeField]
        private int _index;

        [SerializeField]
        private bool _paused;

        [SerializeField]
        private AnimationClip _animationClip;

        [SerializeField]
        private bool _repeat;

        [SerializeField]
        private float _speedModifier;

        [SerializeField]
        private Action<AnimationClipTrigger> _triggerCallback;

        [SerializeField]
        private Action _endCallback;

        [SerializeField]
        private SpriteRenderer _spriteRenderer;

        /// <summary>
        /// Fetches the renderer on this object the first time it is needed, adding one if none
        /// exists.
        /// </summary>
        private SpriteRenderer SpriteRenderer
        {
            get
            {
                if (_spriteRenderer != null)
                {
                    return _spriteRenderer;
                }
                _spriteRenderer = gameObject.GetComponent<SpriteRenderer>();
                if (_spriteRenderer == null) _spriteRenderer = gameObject.AddComponent<SpriteRenderer>();
                return _spriteRenderer;
            }
        }

        /// <summary>
        /// Callbacks, repeat and speed are always replaced. Setting a clip with the same name as
        /// the current one keeps its frame index and timing, so calling this on every update does
        /// not restart the animation. A null clip logs a warning and clears the clip, which stops
        /// Play.
        /// </summary>
        public void SetClip(AnimationClip animationClip, bool repeat, Action<AnimationClipTrigger> triggerCallback = null, Action endCallback = null, float speedModifier = 1f)
        {
            _triggerCallback = triggerCallback;
            _endCallback = endCallback;
            _repeat = repeat;
            _speedModifier = speedModifier;

            if (_animationClip != null && animationClip != null && _animationClip.Name == animationClip.Name)
            {
                return;
            }

            if (animationClip == null)
            {
                Debug.LogWarning("AnimationPlayer - someone is attempting to set a clip that is null");
            }
            else
            {
                SpriteRenderer.flipX = animationClip.IsFlipped;
                SpriteRenderer.sprite = animationClip.GetFirstFrameSprite();
            }
            _animationClip = animationClip;
            _index = 0;
            _deltaTime = 0f;
        }

        public void SetSpeedModifier(float speedModifier)
        {
            _speedModifier = speedModifier;
        }

        public void Pause()
        {
            _paused = true;
        }

        public void Resume()
        {
            _paused = false;
        }

        public bool HasClip()
        {
            return _animationClip != null;
        }

        public AnimationClip GetClip()
        {
            return _animationClip;
        }

        public bool IsPlayingClip(string clipName)
        {
            return HasClip() ? _animationClip.Name == clipName : false;
        }

        /// <summary>
        /// Restores speed 1 and the unpaused state, but leaves the end callback and the repeat flag
        /// as they were.
        /// </summary>
        public void ResetClip()
        {
            _animationClip = null;
            _triggerCallback = null;
            _index = 0;
            _deltaTime = 0f;
            _paused = false;
            _speedModifier = 1f;
        }

        public void Play()
        {
            if (_paused || !HasClip())
            {
                return;
            }

            // At speed 2, a 0.1 second frame advances once more than 0.05 seconds have built up.
            // The first frame set by SetClip stays until the duration at index 0 has passed.
            _deltaTime += Time.deltaTime;

            if(_deltaTime > _animationClip.GetFrameDuration(_index) / _speedModifier)
            {
                // Frame one past the last: either finish the clip, resetting it before the end
                // callback so that a clip the callback sets is kept, or wrap to the start.
                if (_index >= _animationClip.Frames.Count)
                {
                    if (!_repeat)
                    {
                        gameObject.SendMessage("AnimationFinished", SendMessageOptions.DontRequireReceiver);
                        ResetClip();
                        if (_endCallback != null)
                        {
                            _endCallback();
                        }
                        return;
                    }
                    _index = 0;
                }

                // Triggers are matched against the index about to be shown, which for repeating
                // clips is after the wrap to 0.
                foreach (var trigger in _animationClip.Triggers)
                {
                    if (trigger.Index == _index)
                    {
                        SendMessage("AnimationTrigger", trigger, SendMessageOptions.DontRequireReceiver);
                        if (_triggerCallback != null)
                        {
                            _triggerCallback(trigger);
                        }
                    }
                }

                // A trigger message or callback may have reset or cleared the clip, and in that
                // case nothing more is drawn.
                if (!HasClip())
                {
                    return;
                }

                SpriteRenderer.sprite = _animationClip.GetFrameSprite(_index);
                _index++;
                _deltaTime = 0;
            }
        }

        /// <summary>
        /// For a clip with frames, jumps to the last frame's sprite without firing triggers or the
        /// end callback. With no clip, the sprite is cleared.
        /// </summary>
        public void FinishClip()
        {
            if (_animationClip == null)
            {
                _index = 0;
                SpriteRenderer.sprite = null;
            }
            else
            {
                _index = _animationClip.Frames.Count - 1;
                SpriteRenderer.sprite = _animationClip.GetFrameSprite(_index);
            }
        }
    }
}

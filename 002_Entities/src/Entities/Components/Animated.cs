/*
 * Picks the sprite and animation clips of a GameObject from a RenderedConfig using three values:
 * state, group and facing direction. Each change to these values ends in SetDirectionSprite. That
 * method either restarts a looping Idle clip, or assigns the static sprite when a non-Idle clip is
 * playing or no Idle clip exists. Update drives the AnimationPlayer every frame while it holds a
 * clip. Clip lookups fall back from the current state to Default. The _stateChanged flag makes
 * SetClip restart a clip of the same name after a state or group change.
 */
using System.Collections.Generic;
using System.Linq;
using Assemblies.Common;
using Assemblies.Common.Enums;
using Animations;
using Configuration;
using JetBrains.Annotations;
using Placeables;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Entities.Components
{
    [RequireComponent(typeof(AnimationPlayer), typeof(SpriteRenderer))]
    public class Animated : MonoBehaviour
    {
        public const string GroupIdle = "Idle";
        public const string GroupConstruction = "Construction";
        private const string StateDefault = "Default";
        [SerializeField] private RenderedConfig _renderedConfig;

        [SerializeField] private AnimationPlayer _animationPlayer;

        [SerializeField] private string _state = StateDefault;

        [SerializeField] private string _group = GroupIdle;

        [SerializeField] private Direction _direction = Direction.DownRight;
        /// <summary>
        /// Set by SetState, SetGroup and ResetGroup and cleared when SetClip hands a clip to the
        /// player; ResetToDefaultState and ResetToIdleGroup leave it untouched.
        /// </summary>
        private bool _stateChanged = false;

        public RenderedConfig RenderedConfig => _renderedConfig;

        public string CurrentState => _state;

        public Sprite CurrentSprite => GetComponent<SpriteRenderer>().sprite;

        public void Start()
        {
            SetDirectionSprite();
        }

        public static Animated AddTo(Component component, RenderedConfig config)
        {
            var animated = component.gameObject.AddComponent<Animated>();

            // SetRenderedConfig runs before _animationPlayer is assigned, so its
            // SetDirectionSprite takes the static-sprite branch; the Idle-group sprite is then set
            // explicitly.
            animated.SetRenderedConfig(config);

            animated._animationPlayer = component.gameObject.GetComponent<AnimationPlayer>()
                                        ?? component.gameObject.AddComponent<AnimationPlayer>();

            component.gameObject.GetComponent<SpriteRenderer>().sprite =
                config.GetDirectionSprite(animated._state, animated._direction, GroupIdle);

            return animated;
        }

        [UsedImplicitly]
        public void Died()
        {
            ResetClip();
        }

        private void SetDirectionSprite()
        {
            var spriteRenderer = GetComponent<SpriteRenderer>();

            if (spriteRenderer == null)
            {
                return;
            }

            // The Idle clip restarts, looping, only when a player exists, it is empty or already
            // idle, and an Idle clip exists for the current or Default state; a running non-Idle
            // clip is left alone.
            if (
                _animationPlayer != null &&
                (
                    !_animationPlayer.HasClip() ||
                    _animationPlayer.GetClip().Group == GroupIdle
                ) &&
                GetClip(GroupIdle))
            {
                _animationPlayer.ResetClip();
                SetClip(GroupIdle, true);
            }
            else
            {
                var sprite = GetDirectionSprite();
                if (spriteRenderer.sprite != sprite)
                {
                    spriteRenderer.sprite = sprite;
                }
            }
        }

        public Sprite GetDirectionSprite(Direction? customDirection = null, string customState = null)
        {
            // The custom arguments override state and direction for this lookup only; the current
            // group is always used.
            return _renderedConfig.GetDirectionSprite(customState ?? _state, customDirection ?? _direction, _group);
        }

        public void SetRenderedConfig(RenderedConfig config)
        {
            _renderedConfig = config;

            SetDirectionSprite();
        }

        protected void Update()
        {
            if (_animationPlayer != null && _animationPlayer.HasClip())
            {
                _animationPlayer.Play();
            }
        }

        public void SetClip(string clipName, bool repeat = false)
        {
            SetClip(clipName, repeat, null, 1.0f);
        }

        public void SetClip(
            string clipName,
            bool repeat,
            System.Action<AnimationClipTrigger> triggerCallback = null,
            float speedModifier = 1.0f
        )
        {
            SetClip(clipName, repeat, triggerCallback, null, speedModifier);
        }

        public void SetClip(
            string clipName,
            bool repeat,
            System.Action<AnimationClipTrigger> triggerCallback = null,
            System.Action endCallback = null,
            float speedModifier = 1.0f
        )
        {
        
            // This uses the Default-state fallback, so a clip missing from the current state can
            // still play from Default.
            var clip = GetClip(clipName);

            if (clip == null)
            {
                Debug.LogWarning($"Animated failed to get the clip named: {clipName}");
                return;
            }

            //stop if same clip is playing
            if (_animationPlayer.IsPlayingClip(clip.Name) && !_stateChanged) 
            {
                // The same clip is already running and nothing changed, so its progress is kept
                // and only its speed is updated.
                _animationPlayer.SetSpeedModifier(speedModifier);
                return;
            }
            
            _animationPlayer.SetClip(clip, repeat, triggerCallback, endCallback, speedModifier);
            // After this, a repeated call with the same clip name keeps the clip running instead
            // of restarting it.
            _stateChanged = false;
        }

        public bool IsPlayingClip(string name)
        {
            return _animationPlayer.IsPlayingClip(name);
        }

        public string GetClipGroup()
        {
            return _animationPlayer.GetClip().Group;
        }

        public void FinishClip()
        {
            if (_animationPlayer != null)
            {
                _animationPlayer.FinishClip();
            }
        }

        public AnimationClip GetClip(string clipName, bool fallback = true)
        {
            // Example: in state Keep, asking for Construction tries (Keep, Construction,
            // direction), then (Default, Construction, direction); passing false for fallback
            // gives null instead.
            var clip = _renderedConfig.GetAnimationsCollection().GetClip(_state, clipName, _direction);

            if (clip == null && fallback)
            {
                clip = _renderedConfig.GetAnimationsCollection().GetClip(StateDefault, clipName, _direction);
            }

            return clip;
        }

        public void ResetClip()
        {
            if (_animationPlayer != null)
            {
                _animationPlayer.ResetClip();
            }

            // Reapplies the look after the player is reset; SetDirectionSprite then chooses
            // between the Idle clip and the static sprite.
            SetDirectionSprite();
        }

        public void SetGroup(string group = GroupIdle)
        {
            _group = group;
            _stateChanged = true;
            SetDirectionSprite();
        }
        
        public bool IsGroupConstruction(){
            return _group == GroupConstruction;
        }

        public void ResetGroup()
        {
            _group = GroupIdle;
            _stateChanged = true;
            SetDirectionSprite();
        }

        public void SetState(string state, string group = GroupIdle)
        {
            // The group defaults to Idle, so SetState("Keep") also leaves any construction group;
            // both values are applied in a single SetDirectionSprite call.
            _group = group;
            _state = state;
            _stateChanged = true;
            SetDirectionSprite();
        }
        
        public string GetState()
        {
            return _state;
        }

        public void ResetToDefaultState()
        {
            // Unlike SetState, this does not set _stateChanged, so a following SetClip with an
            // unchanged clip name does not restart the clip.
            _state = StateDefault;
            SetDirectionSprite();
        }

        public void ResetToIdleGroup()
        {
            _group = GroupIdle;
            SetDirectionSprite();
        }

        public List<string> GetSupportedStates()
        {
            return _renderedConfig.SupportedStates.ToList();
        }

        public List<string> GetSupportedGroups(string state = StateDefault)
        {
            return _renderedConfig.GetSupportedGroups(state);
        }

        public void SetRandomDirection()
        {
            var directionsCount = _renderedConfig.SupportedDirections.Count();
            // Random.Range with int arguments excludes the upper bound, so the index runs from 0
            // to count-1.
            SetDirection(_renderedConfig.SupportedDirections.ElementAt(Random.Range(0, directionsCount)));
        }

        public void SetDirectionTowards(Vector3 position)
        {
            SetDirectionFromVector(position - transform.position);
        }

        public void SetDirectionFromVector(Vector2 directionVector)
        {
            var direction = DirectionsVectors.Instance.GetDirectionFromVector(directionVector);

            // Unsupported directions are ignored silently here, whereas SetDirection logs a
            // warning.
            if (_renderedConfig.SupportedDirections.Contains(direction))
            {
                SetDirection(direction);
            }
        }

        public Vector2 GetVectorFromDirection()
        {
            return DirectionsVectors.Instance.GetVectorFromDirection(_direction);
        }

        public Direction GetDirection()
        {
            return _direction;
        }

        public Direction[] GetSupportedDirections()
        {
            return _renderedConfig.SupportedDirections.ToArray();
        }

        public void SetDirection(Direction direction)
        {
            if (!_renderedConfig.SupportedDirections.Contains(direction))
            {
                Debug.LogWarning(
                    $"Animated SetDirection called with unsupported direction:{direction}. Supported directions are:{string.Join(", ", _renderedConfig.SupportedDirections.Select(x => x.ToString()).ToArray())}");
                return;
            }

            // An unchanged facing returns early, so Base.DirectionChange and the sprite refresh
            // run only on real changes.
            if (_direction == direction)
            {
                return;
            }

            if (_renderedConfig.SupportsFlipping)
            {
                // flipX is only written when the config supports flipping; otherwise it keeps its
                // previous value.
                GetComponent<SpriteRenderer>().flipX = direction.FlipX();
            }

            // Must be assigned before SetDirectionSprite, which reads _direction for the lookup.
            _direction = direction;

            //for placeables (i.e. staircase which has Placeable component), we have to do some stuff after direction change
            if (GetComponent<Base>() != null)
            {
                GetComponent<Base>().DirectionChange();
            }

            SetDirectionSprite();

        }

        public Direction GetOtherDirection(bool next, Direction? customDirection = null)
        {
            var direction = customDirection ?? _direction;
            var supportedDirections = GetSupportedDirections();
            
            // With zero or one supported direction, the input direction is returned unchanged.
            if (supportedDirections.Length <= 1)
            {
                return direction; //this is not correct, but what you can do with just one direction left
            }

            var newDirection = next ? direction.Next() : direction.Previous();

            // Steps one direction at a time in the chosen rotation, skipping directions the config
            // does not support.
            while (supportedDirections.Length > 0 && !supportedDirections.Contains(newDirection))
            {
                newDirection = next ? newDirection.Next() : newDirection.Previous();
            }

            return newDirection;
        }

        public string GetOtherState(bool next, string customState = null)
        {
            var state = customState ?? _state;
            var supportedStates = GetSupportedStates();

            if (supportedStates.Count <= 1)
            {
                return state; //nothing better to return, only once supported state
            }
            
            // Wraps at both ends: with [Default, Keep, Castle], next from Castle gives Default and
            // previous from Default gives Castle; an unlisted state has index -1, so next gives
            // the first entry and previous the last.
            var index = supportedStates.IndexOf(state);
            return next
                ? supportedStates[index + 1 < supportedStates.Count ? index + 1 : 0]
                : supportedStates[index - 1 >= 0 ? index - 1 : supportedStates.Count - 1];
        }

        public void OnValidate()
        {
            // Skipped until a config is assigned; otherwise reapplies flip, sprite and placeable
            // direction handling after serialized fields change in the editor.
            if (_renderedConfig == null)
            {
                return;
            }

            if (_renderedConfig.SupportsFlipping)
            {
                GetComponent<SpriteRenderer>().flipX = _direction.FlipX();
            }

            SetDirectionSprite();
            
            if (GetComponent<Base>() != null)
            {
                GetComponent<Base>().DirectionChange();
            }
        }
    }
}

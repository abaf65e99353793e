// Stand-in for the Unity engine: UnityEngine.UI controls (Selectable, Button, Toggle, ToggleGroup,
// Slider). They hold their values and raise their events when set through their public API or when
// the EventSystem delivers pointer events to them; nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [Serializable]
    public struct ColorBlock
    {
        public Color normalColor;
        public Color highlightedColor;
        public Color pressedColor;
        public Color selectedColor;
        public Color disabledColor;
        public float colorMultiplier;
        public float fadeDuration;

        public static ColorBlock defaultColorBlock => new ColorBlock
        {
            normalColor = Color.white,
            highlightedColor = new Color(0.96f, 0.96f, 0.96f, 1f),
            pressedColor = new Color(0.78f, 0.78f, 0.78f, 1f),
            selectedColor = new Color(0.96f, 0.96f, 0.96f, 1f),
            disabledColor = new Color(0.78f, 0.78f, 0.78f, 0.5f),
            colorMultiplier = 1f,
            fadeDuration = 0.1f
        };
    }

    [Serializable]
    public struct Navigation
    {
        public enum Mode
        {
            None = 0,
            Horizontal = 1,
            Vertical = 2,
            Automatic = 3,
            Explicit = 4
        }

        public Mode mode { get; set; }
        public Selectable selectOnUp { get; set; }
        public Selectable selectOnDown { get; set; }
        public Selectable selectOnLeft { get; set; }
        public Selectable selectOnRight { get; set; }

        public static Navigation defaultNavigation => new Navigation { mode = Mode.Automatic };
    }

    [Serializable]
    public struct SpriteState
    {
        public Sprite highlightedSprite { get; set; }
        public Sprite pressedSprite { get; set; }
        public Sprite selectedSprite { get; set; }
        public Sprite disabledSprite { get; set; }
    }

    public class Selectable : UIBehaviour, IMoveHandler, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler,
        IPointerExitHandler, ISelectHandler, IDeselectHandler
    {
        public enum Transition
        {
            None = 0,
            ColorTint = 1,
            SpriteSwap = 2,
            Animation = 3
        }

        private bool _interactable = true;

        public Navigation navigation { get; set; } = Navigation.defaultNavigation;
        public Transition transition { get; set; } = Transition.ColorTint;
        public ColorBlock colors { get; set; } = ColorBlock.defaultColorBlock;
        public SpriteState spriteState { get; set; }
        public Graphic targetGraphic { get; set; }

        public Image image
        {
            get => targetGraphic as Image;
            set => targetGraphic = value;
        }

        public bool interactable
        {
            get => _interactable;
            set
            {
                if (_interactable == value)
                {
                    return;
                }

                _interactable = value;
                if (!value && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject)
                {
                    EventSystem.current.SetSelectedGameObject(null);
                }
            }
        }

        /// <summary>True while the pointer is over the control (not an engine member; for hosts and tests).</summary>
        public bool isPointerInside { get; private set; }

        /// <summary>True while a pointer is pressed on the control (not an engine member; for hosts and tests).</summary>
        public bool isPointerDown { get; private set; }

        /// <summary>Interactable, and no CanvasGroup above says otherwise.</summary>
        public virtual bool IsInteractable()
        {
            if (!_interactable)
            {
                return false;
            }

            for (var t = transform; t != null; t = t.parent)
            {
                var group = t.GetComponent<CanvasGroup>();
                if (group != null && group.enabled)
                {
                    if (!group.interactable)
                    {
                        return false;
                    }

                    if (group.ignoreParentGroups)
                    {
                        break;
                    }
                }
            }

            return true;
        }

        public virtual void Select()
        {
            var system = EventSystem.current;
            if (system == null || system.alreadySelecting)
            {
                return;
            }

            system.SetSelectedGameObject(gameObject);
        }

        protected bool IsSelected()
        {
            var system = EventSystem.current;
            return system != null && system.currentSelectedGameObject == gameObject;
        }

        public virtual void OnMove(AxisEventData eventData)
        {
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }

            if (IsInteractable() && navigation.mode != Navigation.Mode.None && EventSystem.current != null)
            {
                EventSystem.current.SetSelectedGameObject(gameObject, eventData);
            }

            isPointerDown = true;
        }

        public virtual void OnPointerUp(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                isPointerDown = false;
            }
        }

        public virtual void OnPointerEnter(PointerEventData eventData) => isPointerInside = true;

        public virtual void OnPointerExit(PointerEventData eventData) => isPointerInside = false;

        public virtual void OnSelect(BaseEventData eventData)
        {
        }

        public virtual void OnDeselect(BaseEventData eventData)
        {
        }

        /// <summary>
        /// This returns the explicit neighbour whatever the navigation mode, even None, unlike
        /// Unity. Unity returns it only in Explicit mode, searches the scene for the nearest
        /// selectable in Automatic or a matching Horizontal/Vertical mode, and otherwise gives
        /// null. The same holds for the three methods below.
        /// </summary>
        public virtual Selectable FindSelectableOnLeft() => navigation.selectOnLeft;

        public virtual Selectable FindSelectableOnRight() => navigation.selectOnRight;

        public virtual Selectable FindSelectableOnUp() => navigation.selectOnUp;

        public virtual Selectable FindSelectableOnDown() => navigation.selectOnDown;
    }

    public class Button : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        private void Press()
        {
            if (!IsActive() || !IsInteractable())
            {
                return;
            }

            onClick.Invoke();
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }

            Press();
        }

        public virtual void OnSubmit(BaseEventData eventData) => Press();
    }

    public class ToggleGroup : UIBehaviour
    {
        private readonly List<Toggle> _toggles = new List<Toggle>();

        public bool allowSwitchOff { get; set; }

        public void RegisterToggle(Toggle toggle)
        {
            if (!_toggles.Contains(toggle))
            {
                _toggles.Add(toggle);
            }
        }

        public void UnregisterToggle(Toggle toggle) => _toggles.Remove(toggle);

        /// <summary>Turns the other toggles of the group off.</summary>
        public void NotifyToggleOn(Toggle toggle, bool sendCallback = true)
        {
            // This stub does not check that the toggle belongs to the group, unlike Unity, which
            // throws ArgumentException for a toggle outside it.
            foreach (var other in _toggles.ToArray())
            {
                if (other == toggle)
                {
                    continue;
                }

                if (sendCallback)
                {
                    other.isOn = false;
                }
                else
                {
                    other.SetIsOnWithoutNotify(false);
                }
            }
        }

        public bool AnyTogglesOn() => _toggles.Exists(t => t.isOn);

        public IEnumerable<Toggle> ActiveToggles() => _toggles.FindAll(t => t.isOn);

        public Toggle GetFirstActiveToggle() => _toggles.Find(t => t.isOn);

        public void SetAllTogglesOff(bool sendCallback = true)
        {
            var oldAllowSwitchOff = allowSwitchOff;
            allowSwitchOff = true;
            foreach (var toggle in _toggles.ToArray())
            {
                if (sendCallback)
                {
                    toggle.isOn = false;
                }
                else
                {
                    toggle.SetIsOnWithoutNotify(false);
                }
            }

            allowSwitchOff = oldAllowSwitchOff;
        }
    }

    public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler
    {
        public enum ToggleTransition
        {
            None = 0,
            Fade = 1
        }

        [Serializable]
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        private bool _isOn;
        private ToggleGroup _group;

        public ToggleTransition toggleTransition { get; set; } = ToggleTransition.Fade;
        public Graphic graphic { get; set; }
        public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();

        public ToggleGroup group
        {
            get => _group;
            set
            {
                if (_group != null)
                {
                    _group.UnregisterToggle(this);
                }

                _group = value;
                if (_group != null)
                {
                    // This registers the toggle even while it is inactive, unlike Unity, which
                    // registers a toggle with its group only when the toggle is active.
                    _group.RegisterToggle(this);
                    if (_isOn && IsActive())
                    {
                        _group.NotifyToggleOn(this);
                    }
                }
            }
        }

        public bool isOn
        {
            get => _isOn;
            set => Set(value, true);
        }

        public void SetIsOnWithoutNotify(bool value) => Set(value, false);

        private void Set(bool value, bool sendCallback)
        {
            if (_isOn == value)
            {
                return;
            }

            _isOn = value;
            if (_group != null && _group.isActiveAndEnabled && IsActive())
            {
                // In a group that may not be all off, the last toggle on stays on.
                if (_isOn || (!_group.AnyTogglesOn() && !_group.allowSwitchOff))
                {
                    _isOn = true;
                    _group.NotifyToggleOn(this, sendCallback);
                }
            }

            if (graphic != null)
            {
                // The alpha jumps at once even with the Fade transition, unlike Unity, which
                // cross-fades the graphic over 0.1 seconds unless toggleTransition is None.
                graphic.canvasRenderer.SetAlpha(_isOn ? 1f : 0f);
            }

            if (sendCallback)
            {
                onValueChanged.Invoke(_isOn);
            }
        }

        private void InternalToggle()
        {
            if (!IsActive() || !IsInteractable())
            {
                return;
            }

            isOn = !isOn;
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }

            InternalToggle();
        }

        public virtual void OnSubmit(BaseEventData eventData) => InternalToggle();
    }

    public class Slider : Selectable, IDragHandler, IInitializePotentialDragHandler
    {
        public enum Direction
        {
            LeftToRight = 0,
            RightToLeft = 1,
            BottomToTop = 2,
            TopToBottom = 3
        }

        [Serializable]
        public class SliderEvent : UnityEvent<float>
        {
        }

        private float _minValue;
        private float _maxValue = 1f;
        private bool _wholeNumbers;
        private float _value;

        public RectTransform fillRect { get; set; }
        public RectTransform handleRect { get; set; }
        public Direction direction { get; set; } = Direction.LeftToRight;
        public SliderEvent onValueChanged { get; set; } = new SliderEvent();

        public float minValue
        {
            get => _minValue;
            set
            {
                _minValue = value;
                Set(_value, true);
            }
        }

        public float maxValue
        {
            get => _maxValue;
            set
            {
                _maxValue = value;
                Set(_value, true);
            }
        }

        public bool wholeNumbers
        {
            get => _wholeNumbers;
            set
            {
                _wholeNumbers = value;
                Set(_value, true);
            }
        }

        public virtual float value
        {
            get => _wholeNumbers ? Mathf.Round(_value) : _value;
            set => Set(value, true);
        }

        public float normalizedValue
        {
            get => Mathf.Approximately(minValue, maxValue) ? 0f : Mathf.InverseLerp(minValue, maxValue, value);
            set => this.value = Mathf.Lerp(minValue, maxValue, value);
        }

        public virtual void SetValueWithoutNotify(float input) => Set(input, false);

        protected virtual void Set(float input, bool sendCallback)
        {
            var newValue = ClampValue(input);
            if (_value == newValue)
            {
                return;
            }

            // fillRect and handleRect are never moved in this stub, unlike Unity, which updates
            // their anchors after every value change.
            _value = newValue;
            if (sendCallback)
            {
                onValueChanged.Invoke(newValue);
            }
        }

        private float ClampValue(float input)
        {
            // Swapped bounds still clamp into the span between them, unlike Unity, which calls
            // Mathf.Clamp with minValue and maxValue as given. There, min 1, max 0 and input 0.5
            // give 1, where this stub gives 0.5.
            var result = Mathf.Clamp(input, Math.Min(_minValue, _maxValue), Math.Max(_minValue, _maxValue));
            return _wholeNumbers ? Mathf.Round(result) : result;
        }

        // Dragging moves the value by where the pointer is along the slider's screen rectangle.
        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!IsActive() || !IsInteractable() || eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }

            UpdateFromPointer(eventData.position);
        }

        public virtual void OnInitializePotentialDrag(PointerEventData eventData)
        {
            eventData.useDragThreshold = false;
        }

        public override void OnPointerDown(PointerEventData eventData)
        {
            base.OnPointerDown(eventData);
            if (IsActive() && IsInteractable() && eventData.button == PointerEventData.InputButton.Left)
            {
                UpdateFromPointer(eventData.position);
            }
        }

        private void UpdateFromPointer(Vector2 position)
        {
            var rt = transform as RectTransform;
            if (rt == null)
            {
                return;
            }

            // The screen position is compared directly with the slider's own world corners, with
            // no camera conversion and no handle offset. Unity instead maps the pointer into the
            // fill or handle area's local rectangle through the event camera, and a press on the
            // handle does not make the value jump.
            var corners = new Vector3[4];
            rt.GetWorldCorners(corners);
            var horizontal = direction == Direction.LeftToRight || direction == Direction.RightToLeft;
            var min = horizontal ? corners[0].x : corners[0].y;
            var max = horizontal ? corners[2].x : corners[2].y;
            if (Mathf.Approximately(min, max))
            {
                return;
            }

            var t = Mathf.Clamp01(((horizontal ? position.x : position.y) - min) / (max - min));
            if (direction == Direction.RightToLeft || direction == Direction.TopToBottom)
            {
                t = 1f - t;
            }

            normalizedValue = t;
        }
    }
}

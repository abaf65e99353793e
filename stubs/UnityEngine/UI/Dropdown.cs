// Stand-in for the Unity engine: UnityEngine.UI.Dropdown and InputField. They hold their values and
// raise their events as the engine does; no list or caret is drawn.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Dropdown : Selectable, IPointerClickHandler, ISubmitHandler, ICancelHandler
    {
        [Serializable]
        public class OptionData
        {
            public OptionData()
            {
            }

            public OptionData(string text)
            {
                this.text = text;
            }

            public OptionData(Sprite image)
            {
                this.image = image;
            }

            public OptionData(string text, Sprite image)
            {
                this.text = text;
                this.image = image;
            }

            public string text { get; set; }
            public Sprite image { get; set; }
        }

        [Serializable]
        public class OptionDataList
        {
            public List<OptionData> options { get; set; } = new List<OptionData>();
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int>
        {
        }

        private readonly OptionDataList _options = new OptionDataList();
        private int _value;

        public RectTransform template { get; set; }
        public Text captionText { get; set; }
        public Image captionImage { get; set; }
        public Text itemText { get; set; }
        public Image itemImage { get; set; }
        public float alphaFadeSpeed { get; set; } = 0.15f;
        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();

        /// <summary>True while the list is shown (not an engine member; for hosts and tests).</summary>
        public bool isExpanded { get; private set; }

        public List<OptionData> options
        {
            get => _options.options;
            set
            {
                _options.options = value ?? new List<OptionData>();
                RefreshShownValue();
            }
        }

        public int value
        {
            get => _value;
            set => Set(value, true);
        }

        public void SetValueWithoutNotify(int input) => Set(input, false);

        private void Set(int input, bool sendCallback)
        {
            if (input == _value || options.Count == 0)
            {
                return;
            }

            _value = Mathf.Clamp(input, 0, options.Count - 1);
            RefreshShownValue();
            if (sendCallback)
            {
                onValueChanged.Invoke(_value);
            }
        }

        public void RefreshShownValue()
        {
            var data = _value >= 0 && _value < options.Count ? options[_value] : new OptionData();
            if (captionText != null)
            {
                captionText.text = data.text ?? string.Empty;
            }

            if (captionImage != null)
            {
                captionImage.sprite = data.image;
                captionImage.enabled = data.image != null;
            }
        }

        public void AddOptions(List<OptionData> options)
        {
            this.options.AddRange(options);
            RefreshShownValue();
        }

        public void AddOptions(List<string> options)
        {
            foreach (var option in options)
            {
                this.options.Add(new OptionData(option));
            }

            RefreshShownValue();
        }

        public void AddOptions(List<Sprite> options)
        {
            foreach (var option in options)
            {
                this.options.Add(new OptionData(option));
            }

            RefreshShownValue();
        }

        public void ClearOptions()
        {
            options.Clear();
            _value = 0;
            RefreshShownValue();
        }

        public void Show()
        {
            if (IsActive() && IsInteractable())
            {
                isExpanded = true;
            }
        }

        public void Hide() => isExpanded = false;

        public virtual void OnPointerClick(PointerEventData eventData) => Show();

        public virtual void OnSubmit(BaseEventData eventData) => Show();

        public virtual void OnCancel(BaseEventData eventData) => Hide();
    }

    public class InputField : Selectable, IPointerClickHandler, ISubmitHandler, IUpdateSelectedHandler
    {
        public enum ContentType
        {
            Standard = 0,
            Autocorrected = 1,
            IntegerNumber = 2,
            DecimalNumber = 3,
            Alphanumeric = 4,
            Name = 5,
            EmailAddress = 6,
            Password = 7,
            Pin = 8,
            Custom = 9
        }

        public enum InputType
        {
            Standard = 0,
            AutoCorrect = 1,
            Password = 2
        }

        public enum CharacterValidation
        {
            None = 0,
            Integer = 1,
            Decimal = 2,
            Alphanumeric = 3,
            Name = 4,
            EmailAddress = 5
        }

        public enum LineType
        {
            SingleLine = 0,
            MultiLineSubmit = 1,
            MultiLineNewline = 2
        }

        public delegate char OnValidateInput(string text, int charIndex, char addedChar);

        [Serializable]
        public class SubmitEvent : UnityEvent<string>
        {
        }

        [Serializable]
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        private string _text = string.Empty;
        private int _characterLimit;
        private bool _focused;

        public Text textComponent { get; set; }
        public Graphic placeholder { get; set; }
        /// <summary>
        /// This setter only stores the value. In Unity, setting contentType also resets lineType,
        /// inputType and characterValidation to match it.
        /// </summary>
        public ContentType contentType { get; set; } = ContentType.Standard;
        public InputType inputType { get; set; } = InputType.Standard;
        public CharacterValidation characterValidation { get; set; } = CharacterValidation.None;
        public LineType lineType { get; set; } = LineType.SingleLine;
        public bool readOnly { get; set; }
        public bool shouldHideMobileInput { get; set; }
        public char asteriskChar { get; set; } = '*';
        public float caretBlinkRate { get; set; } = 0.85f;
        public int caretWidth { get; set; } = 1;
        public Color caretColor { get; set; } = new Color(50f / 255f, 50f / 255f, 50f / 255f, 1f);
        public Color selectionColor { get; set; } = new Color(168f / 255f, 206f / 255f, 1f, 192f / 255f);
        public int caretPosition { get; set; }
        public int selectionAnchorPosition { get; set; }
        public int selectionFocusPosition { get; set; }
        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public OnValidateInput onValidateInput { get; set; }

        public bool multiLine => lineType != LineType.SingleLine;
        public bool isFocused => _focused;
        public bool wasCanceled { get; private set; }

        public int characterLimit
        {
            get => _characterLimit;
            set
            {
                _characterLimit = Math.Max(0, value);
                if (_characterLimit > 0 && _text.Length > _characterLimit)
                {
                    text = _text.Substring(0, _characterLimit);
                }
            }
        }

        public string text
        {
            get => _text;
            set => SetText(value, true);
        }

        public void SetTextWithoutNotify(string input) => SetText(input, false);

        private void SetText(string value, bool sendCallback)
        {
            // This stub never applies characterValidation or onValidateInput to text set from
            // script, so every character is kept. Unity runs the chosen validation over the new
            // text.
            value ??= string.Empty;
            if (!multiLine)
            {
                value = value.Replace("\r", string.Empty).Replace("\n", string.Empty);
            }

            if (_characterLimit > 0 && value.Length > _characterLimit)
            {
                value = value.Substring(0, _characterLimit);
            }

            if (_text == value)
            {
                return;
            }

            _text = value;
            caretPosition = selectionAnchorPosition = selectionFocusPosition = _text.Length;
            UpdateLabel();
            if (sendCallback)
            {
                onValueChanged.Invoke(_text);
            }
        }

        public void ForceLabelUpdate() => UpdateLabel();

        private void UpdateLabel()
        {
            if (textComponent != null)
            {
                textComponent.text = contentType == ContentType.Password || inputType == InputType.Password
                    ? new string(asteriskChar, _text.Length)
                    : _text;
            }

            if (placeholder != null)
            {
                placeholder.enabled = string.IsNullOrEmpty(_text);
            }
        }

        /// <summary>Focuses the field at once (the engine does it on the next frame).</summary>
        public void ActivateInputField()
        {
            if (!IsActive() || !IsInteractable())
            {
                return;
            }

            // Focusing selects the whole text, so the first typed character replaces it.
            if (!_focused)
            {
                _replaceOnType = true;
            }

            _focused = true;
            wasCanceled = false;
            caretPosition = selectionAnchorPosition = selectionFocusPosition = _text.Length;
        }

        private bool _replaceOnType;

        /// <summary>Leaves the field; a focused field raises onEndEdit with its text.</summary>
        public void DeactivateInputField()
        {
            if (!_focused)
            {
                return;
            }

            _focused = false;
            UpdateLabel();
            onEndEdit.Invoke(_text);
        }

        /// <summary>Types the characters at the end of the text, through onValidateInput and the character limit
        /// (not an engine member; for hosts and tests). A newline in a single-line field ends the edit.</summary>
        public void SimulateTyping(string characters)
        {
            if (readOnly || characters == null)
            {
                return;
            }

            if (_replaceOnType && characters.Length > 0)
            {
                _replaceOnType = false;
                text = string.Empty;
            }

            foreach (var c in characters)
            {
                if ((c == '\n' || c == '\r') && !multiLine)
                {
                    DeactivateInputField();
                    return;
                }

                var added = onValidateInput != null ? onValidateInput(_text, _text.Length, c) : c;
                if (added == 0 || (_characterLimit > 0 && _text.Length >= _characterLimit))
                {
                    continue;
                }

                text = _text + added;
            }
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            ActivateInputField();
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
            base.OnDeselect(eventData);
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                ActivateInputField();
            }
        }

        public virtual void OnSubmit(BaseEventData eventData)
        {
            if (IsActive() && IsInteractable() && !_focused)
            {
                ActivateInputField();
            }
        }

        /// <summary>
        /// This handler is empty, so no key or character events are read while the field is
        /// selected. Unity does its typing and caret keys here; in this stub, SimulateTyping and
        /// Update stand in for them.
        /// </summary>
        public virtual void OnUpdateSelected(BaseEventData eventData)
        {
        }

        /// <summary>Enter ends the edit of a focused single-line field, in the frame the key goes down.</summary>
        private void Update()
        {
            if (_focused && !multiLine && (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter)))
            {
                DeactivateInputField();
            }
        }

        /// <summary>
        /// shift is ignored here, and the selection positions stay where they were. In Unity, shift
        /// extends the selection, and otherwise the selection collapses onto the caret.
        /// </summary>
        public void MoveTextEnd(bool shift) => caretPosition = _text.Length;

        public void MoveTextStart(bool shift) => caretPosition = 0;
    }
}

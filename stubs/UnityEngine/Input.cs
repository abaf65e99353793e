// Stand-in for the Unity engine: UnityEngine.Input, whose state the host sets (SetKey, SetMousePosition, ...) before each frame.
// Down and Up flags last for the one frame that follows the change.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Keeps the engine's input state as sets of held keys, plus one-frame sets of pressed and
    /// released keys, filled by the host setters and read through the engine's query methods.
    /// EndFrame empties the one-frame state, and ResetAll also drops held keys, axis overrides and
    /// smoothing. Apart from the comments below, it behaves as UnityEngine.Input does for the
    /// members it defines.
    /// </summary>
    public static class Input
    {
        private static readonly HashSet<KeyCode> Held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> Down = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> Up = new HashSet<KeyCode>();
        private static readonly Dictionary<string, float> AxisOverrides = new Dictionary<string, float>();
        private static readonly Dictionary<string, float> SmoothedAxes = new Dictionary<string, float>();
        private static string _inputString = "";
        private static string _nextInputString = "";
        private static Vector3 _mousePosition;
        private static Vector3 _previousMousePosition;
        private static Vector2 _mouseScrollDelta;
        private static int _smoothedFrame = -1;

        public static Vector3 mousePosition => _mousePosition;
        public static Vector2 mouseScrollDelta => _mouseScrollDelta;
        public static string inputString => _inputString;
        public static bool anyKey => Held.Count > 0;
        public static bool anyKeyDown => Down.Count > 0;
        /// <summary>
        /// mousePresent is always true here, and there is never touch input: touchSupported is
        /// always false and touchCount is always 0. In Unity these report the device that is
        /// actually present.
        /// </summary>
        public static bool mousePresent => true;
        public static bool touchSupported => false;
        public static int touchCount => 0;
        public static bool multiTouchEnabled { get; set; }
        public static bool simulateMouseWithTouches { get; set; } = true;

        // ---- Host setters ----

        /// <summary>Host: presses or releases a key (mouse buttons are KeyCode.Mouse0..6).</summary>
        public static void SetKey(KeyCode key, bool pressed)
        {
            if (pressed)
            {
                if (Held.Add(key)) Down.Add(key);
            }
            else if (Held.Remove(key))
            {
                Up.Add(key);
            }
        }

        /// <summary>Host: presses or releases a mouse button (0 left, 1 right, 2 middle).</summary>
        public static void SetMouseButton(int button, bool pressed) => SetKey(KeyCode.Mouse0 + button, pressed);

        /// <summary>Host: the mouse position in pixels, origin at the bottom left.</summary>
        public static void SetMousePosition(Vector3 position)
        {
            _mousePosition = position;
        }

        /// <summary>Host: the scroll of the coming frame (y is the wheel).</summary>
        public static void SetMouseScrollDelta(Vector2 delta)
        {
            _mouseScrollDelta = delta;
        }

        /// <summary>Host: characters typed during the coming frame.</summary>
        public static void AddInputString(string text)
        {
            _nextInputString += text;
            _inputString = _nextInputString;
        }

        /// <summary>Host: forces an axis to a value (null clears it), instead of deriving it from keys.</summary>
        public static void SetAxis(string axisName, float? value)
        {
            if (value.HasValue) AxisOverrides[axisName] = value.Value;
            else AxisOverrides.Remove(axisName);
        }

        internal static void EndFrame()
        {
            Down.Clear();
            Up.Clear();
            _mouseScrollDelta = Vector2.zero;
            _nextInputString = "";
            _inputString = "";
            _previousMousePosition = _mousePosition;
        }

        internal static void ResetAll()
        {
            Held.Clear();
            EndFrame();
            AxisOverrides.Clear();
            SmoothedAxes.Clear();
            _mousePosition = Vector3.zero;
            _previousMousePosition = Vector3.zero;
            _smoothedFrame = -1;
        }

        // ---- Keys and buttons ----

        public static bool GetKey(KeyCode key) => Held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => Down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => Up.Contains(key);
        public static bool GetKey(string name) => Held.Contains(KeyFromName(name));
        public static bool GetKeyDown(string name) => Down.Contains(KeyFromName(name));
        public static bool GetKeyUp(string name) => Up.Contains(KeyFromName(name));
        public static bool GetMouseButton(int button) => Held.Contains(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => Down.Contains(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => Up.Contains(KeyCode.Mouse0 + button);

        private static readonly Dictionary<string, KeyCode[]> Buttons = new Dictionary<string, KeyCode[]>
        {
            { "Submit", new[] { KeyCode.Return, KeyCode.KeypadEnter, KeyCode.JoystickButton0 } },
            { "Cancel", new[] { KeyCode.Escape, KeyCode.JoystickButton1 } },
            { "Fire1", new[] { KeyCode.LeftControl, KeyCode.Mouse0, KeyCode.JoystickButton0 } },
            { "Fire2", new[] { KeyCode.LeftAlt, KeyCode.Mouse1, KeyCode.JoystickButton1 } },
            { "Fire3", new[] { KeyCode.LeftShift, KeyCode.Mouse2, KeyCode.JoystickButton2 } },
            { "Jump", new[] { KeyCode.Space, KeyCode.JoystickButton3 } }
        };

        private static KeyCode[] ButtonKeys(string buttonName)
        {
            if (Buttons.TryGetValue(buttonName, out var keys)) return keys;
            throw new ArgumentException("Input Button " + buttonName + " is not setup.");
        }

        public static bool GetButton(string buttonName) => Array.Exists(ButtonKeys(buttonName), Held.Contains);
        public static bool GetButtonDown(string buttonName) => Array.Exists(ButtonKeys(buttonName), Down.Contains);
        public static bool GetButtonUp(string buttonName) => Array.Exists(ButtonKeys(buttonName), Up.Contains);

        // ---- Axes ----

        private static float KeyAxis(KeyCode negative, KeyCode positive, KeyCode altNegative, KeyCode altPositive)
        {
            var value = 0f;
            if (Held.Contains(positive) || Held.Contains(altPositive)) value += 1f;
            if (Held.Contains(negative) || Held.Contains(altNegative)) value -= 1f;
            return value;
        }

        public static float GetAxisRaw(string axisName)
        {
            if (AxisOverrides.TryGetValue(axisName, out var forced)) return forced;
            switch (axisName)
            {
                case "Horizontal":
                    return KeyAxis(KeyCode.LeftArrow, KeyCode.RightArrow, KeyCode.A, KeyCode.D);
                case "Vertical":
                    return KeyAxis(KeyCode.DownArrow, KeyCode.UpArrow, KeyCode.S, KeyCode.W);
                case "Mouse X":
                    return (_mousePosition.x - _previousMousePosition.x) * 0.1f;
                case "Mouse Y":
                    return (_mousePosition.y - _previousMousePosition.y) * 0.1f;
                case "Mouse ScrollWheel":
                    return _mouseScrollDelta.y * 0.1f;
                default:
                    if (Buttons.ContainsKey(axisName)) return GetButton(axisName) ? 1f : 0f;
                    throw new ArgumentException("Input Axis " + axisName + " is not setup.");
            }
        }

        /// <summary>Key axes move towards their target at 3 units a second and snap to 0 on reversal, as the engine's default axes do.</summary>
        public static float GetAxis(string axisName)
        {
            var raw = GetAxisRaw(axisName);
            if (axisName != "Horizontal" && axisName != "Vertical" || AxisOverrides.ContainsKey(axisName)) return raw;
            if (_smoothedFrame != Time.frameCount)
            {
                _smoothedFrame = Time.frameCount;
                foreach (var name in new[] { "Horizontal", "Vertical" })
                {
                    SmoothedAxes.TryGetValue(name, out var value);
                    var target = GetAxisRaw(name);
                    if (target != 0f && Math.Sign(target) != Math.Sign(value)) value = 0f;
                    value = Mathf.MoveTowards(value, target, 3f * Time.unscaledDeltaTime);
                    SmoothedAxes[name] = value;
                }
            }

            return SmoothedAxes[axisName];
        }

        public static void ResetInputAxes()
        {
            // This only drops the smoothed Horizontal and Vertical values; held keys, Down/Up
            // flags, overrides and buttons are left as they are. Unity's ResetInputAxes instead
            // sets all axes and buttons to 0 for one frame.
            SmoothedAxes.Clear();
        }

        private static readonly Dictionary<string, KeyCode> Names = BuildNames();

        private static Dictionary<string, KeyCode> BuildNames()
        {
            var names = new Dictionary<string, KeyCode>
            {
                { "backspace", KeyCode.Backspace }, { "delete", KeyCode.Delete }, { "tab", KeyCode.Tab }, { "clear", KeyCode.Clear },
                { "return", KeyCode.Return }, { "enter", KeyCode.KeypadEnter }, { "pause", KeyCode.Pause }, { "escape", KeyCode.Escape },
                { "space", KeyCode.Space }, { "up", KeyCode.UpArrow }, { "down", KeyCode.DownArrow }, { "right", KeyCode.RightArrow },
                { "left", KeyCode.LeftArrow }, { "insert", KeyCode.Insert }, { "home", KeyCode.Home }, { "end", KeyCode.End },
                { "page up", KeyCode.PageUp }, { "page down", KeyCode.PageDown }, { "right shift", KeyCode.RightShift },
                { "left shift", KeyCode.LeftShift }, { "right ctrl", KeyCode.RightControl }, { "left ctrl", KeyCode.LeftControl },
                { "right alt", KeyCode.RightAlt }, { "left alt", KeyCode.LeftAlt }, { "right cmd", KeyCode.RightCommand },
                { "left cmd", KeyCode.LeftCommand }, { "numlock", KeyCode.Numlock }, { "caps lock", KeyCode.CapsLock },
                { "scroll lock", KeyCode.ScrollLock }, { "[.]", KeyCode.KeypadPeriod }, { "[/]", KeyCode.KeypadDivide },
                { "[*]", KeyCode.KeypadMultiply }, { "[-]", KeyCode.KeypadMinus }, { "[+]", KeyCode.KeypadPlus }, { "equals", KeyCode.KeypadEquals },
                { "-", KeyCode.Minus }, { "=", KeyCode.Equals }, { ",", KeyCode.Comma }, { ".", KeyCode.Period }, { "/", KeyCode.Slash },
                { ";", KeyCode.Semicolon }, { "'", KeyCode.Quote }, { "[", KeyCode.LeftBracket }, { "]", KeyCode.RightBracket },
                { "\\", KeyCode.Backslash }, { "`", KeyCode.BackQuote }
            };
            for (var i = 0; i < 26; i++) names[((char)('a' + i)).ToString()] = KeyCode.A + i;
            for (var i = 0; i < 10; i++)
            {
                names[i.ToString()] = KeyCode.Alpha0 + i;
                names["[" + i + "]"] = KeyCode.Keypad0 + i;
            }

            for (var i = 1; i <= 15; i++) names["f" + i] = KeyCode.F1 + (i - 1);
            for (var i = 0; i < 7; i++) names["mouse " + i] = KeyCode.Mouse0 + i;
            return names;
        }

        private static KeyCode KeyFromName(string name)
        {
            if (name != null && Names.TryGetValue(name, out var key)) return key;
            throw new ArgumentException("Input Key named: " + name + " is unknown");
        }
    }
}

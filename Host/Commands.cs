/*
 * Turns text commands, one per line, into simulated player input and steps the player loop so the
 * game sees that input frame by frame. Run keeps calling Execute until the input ends or Finished
 * is set. Execute skips blank and '#' lines, splits the rest into words and passes the lowercased
 * first word to Dispatch, which calls the key, mouse, UI, typing, wait and state helpers. Mouse
 * positions go through Point, which can convert world coordinates with the main camera and clamps
 * to the screen; each move drives both Input and the EventSystem. Malformed arguments are reported
 * and skipped, and a quit requested by the game ends the run after the current line.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using InputButton = UnityEngine.EventSystems.PointerEventData.InputButton;

namespace Host
{
    /// <summary>
    /// Player input, one command a line (the README lists them). Every command that gives input is
    /// followed by one frame; a press or click spans two frames (down, then up), as the engine sees it.
    /// </summary>
    public class Commands
    {
        /// <summary>
        /// Each drag takes one press frame, then DragSteps move frames, then one release frame:
        /// seven frames with 5.
        /// </summary>
        private const int DragSteps = 5;

        /// <summary>
        /// Receives the host's own messages (unknown command, unreadable line, missing UI object)
        /// and the state printout.
        /// </summary>
        private readonly TextWriter _output;

        public Commands(TextWriter output)
        {
            _output = output;
        }

        /// <summary>Set by `quit` or once the game asked to quit.</summary>
        public bool Finished { get; private set; }

        /// <summary>Runs the commands until the input ends or the run is finished.</summary>
        public void Run(TextReader input)
        {
            string line;
            // Finished is tested before each read, so no line is consumed after `quit` or a quit
            // request.
            while (!Finished && (line = input.ReadLine()) != null)
            {
                Execute(line);
            }
        }

        public void Execute(string line)
        {
            line = line.Trim();
            // Blank lines and '#' lines are skipped without stepping a frame.
            if (line.Length == 0 || line.StartsWith("#"))
            {
                return;
            }

            // A null separator array splits on any whitespace; words[0] always exists because the
            // trimmed line is not empty here.
            var words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            // rest keeps inner spaces for commands taking a name or free text, e.g. "ui Panel/Ok
            // Button" gives "Panel/Ok Button".
            var rest = line.Substring(words[0].Length).Trim();
            try
            {
                Dispatch(words[0].ToLowerInvariant(), words, rest);
            }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentOutOfRangeException)
            {
                // Bad numbers, too few words and bad substrings end only this line; any other
                // exception still propagates to the caller of Execute.
                _output.WriteLine("[host] cannot read: " + line);
            }

            // Checked after every line, unreadable ones included, so a quit asked for during this
            // command's frames stops Run.
            if (Application.IsQuitRequested)
            {
                Finished = true;
            }
        }

        private void Dispatch(string command, string[] words, string rest)
        {
            switch (command)
            {
                case "key":
                    Key(words);
                    break;
                case "mouse":
                    // A bare move changes no button and takes one frame.
                    MoveMouse(Point(words, 1));
                    Frame();
                    break;
                case "click":
                    Click(Point(words, 1), InputButton.Left);
                    break;
                case "rclick":
                    Click(Point(words, 1), InputButton.Right);
                    break;
                case "drag":
                    // With a leading "world" the first point takes three words (world x y), so the
                    // second point starts at index 4 and is converted as a world point too; "drag
                    // 10 20 30 40" reads (10,20) then (30,40).
                    var world = words[1].ToLowerInvariant() == "world";
                    var from = Point(words, 1);
                    var to = Point(words, world ? 4 : 3, world);
                    Drag(from, to);
                    break;
                case "ui":
                    ClickUi(rest);
                    break;
                case "select":
                    // The dropdown name is everything before the last space and the option index
                    // is the last word; with no space LastIndexOf gives -1, Substring throws
                    // ArgumentOutOfRangeException and the line is reported as unreadable.
                    Select(rest.Substring(0, rest.LastIndexOf(' ')).Trim(), Int(words[words.Length - 1]));
                    break;
                case "type":
                    Type(rest);
                    break;
                case "wait":
                    // Steps one frame per count and stops early on a quit request; zero or a
                    // negative count steps nothing.
                    var frames = Int(words[1]);
                    for (var i = 0; i < frames && !Application.IsQuitRequested; i++)
                    {
                        Frame();
                    }

                    break;
                case "state":
                    StatePrinter.Print(_output);
                    break;
                case "quit":
                    Finished = true;
                    break;
                default:
                    _output.WriteLine("[host] unknown command: " + command);
                    break;
            }
        }

        private static void Frame() => PlayerLoop.Step();

        // ---- Keys ----

        private void Key(string[] words)
        {
            var action = words[1].ToLowerInvariant();
            // "key down X" only presses, "key up X" only releases, and "key X" presses and
            // releases, which takes two frames.
            var name = action == "down" || action == "up" ? words[2] : words[1];
            if (!TryKey(name, out var key))
            {
                _output.WriteLine("[host] unknown key: " + name);
                return;
            }

            if (action != "up")
            {
                Input.SetKey(key, true);
                Frame();
            }

            if (action != "down")
            {
                Input.SetKey(key, false);
                Frame();
            }
        }

        private static bool TryKey(string name, out KeyCode key)
        {
            if (name.Length == 1 && char.IsDigit(name[0]))
            {
                // A single digit maps to the top-row keys: '7' gives KeyCode.Alpha0 + 7, which is
                // Alpha7.
                key = KeyCode.Alpha0 + (name[0] - '0');
                return true;
            }

            // Enum.TryParse ignores case here but also accepts numeric strings, returning values
            // that may have no named member; IsDefined rejects those.
            return Enum.TryParse(name, true, out key) && Enum.IsDefined(typeof(KeyCode), key);
        }

        // ---- Mouse ----

        /// <summary>The screen point at words[index..], or a world point through the main camera after the word "world".</summary>
        private Vector2 Point(string[] words, int index, bool world = false)
        {
            // "world" may also stand at the given index itself, so either point of a drag can be a
            // world point.
            if (words[index].ToLowerInvariant() == "world")
            {
                world = true;
                index++;
            }

            // Both coordinates are parsed in the invariant culture, so '.' is the decimal point; a
            // missing y word throws IndexOutOfRangeException.
            var point = new Vector2(Float(words[index]), Float(words[index + 1]));
            if (world)
            {
                var camera = Camera.main;
                if (camera == null)
                {
                    // With no main camera a world point cannot be converted, and this
                    // FormatException makes Execute report the line as unreadable.
                    throw new FormatException();
                }

                // The world point is taken at z = 0 and only the screen x and y are kept; the
                // clamp below turns x = 2500 on a 1920-wide screen into 1919.
                var screen = camera.WorldToScreenPoint(new Vector3(point.x, point.y, 0f));
                point = new Vector2(screen.x, screen.y);
            }

            // A player's pointer stays on the screen: a point beyond it stops at its edge.
            return new Vector2(Mathf.Clamp(point.x, 0f, Screen.width - 1), Mathf.Clamp(point.y, 0f, Screen.height - 1));
        }

        private static void MoveMouse(Vector2 point)
        {
            // Moves both the polled mouse position and the EventSystem pointer, so code reading
            // either sees the same point.
            Input.SetMousePosition(new Vector3(point.x, point.y, 0f));
            EventSystem.SimulatePointerMove(point);
        }

        private static void Click(Vector2 point, InputButton button)
        {
            MoveMouse(point);
            // Press and release fall in separate frames at the same point, matching the two-frame
            // click described for the class.
            Input.SetMouseButton((int)button, true);
            EventSystem.SimulatePointerDown(point, button);
            Frame();
            Input.SetMouseButton((int)button, false);
            EventSystem.SimulatePointerUp(point, button);
            Frame();
        }

        private static void Drag(Vector2 from, Vector2 to)
        {
            MoveMouse(from);
            Input.SetMouseButton(0, true);
            // Drags always use the left button (index 0); it goes down at the start point one
            // frame before the first move.
            EventSystem.SimulatePointerDown(from);
            Frame();
            for (var i = 1; i <= DragSteps; i++)
            {
                // Steps start at i = 1 so the last one lands exactly on to: from (0,0) to (100,0)
                // the pointer passes x = 20, 40, 60, 80, 100.
                MoveMouse(Vector2.Lerp(from, to, (float)i / DragSteps));
                Frame();
            }

            Input.SetMouseButton(0, false);
            // The release happens at the end point, after the last move frame.
            EventSystem.SimulatePointerUp(to);
            Frame();
        }

        // ---- UI ----

        /// <summary>
        /// The active object with this name (or path "A/B"); "NAME#k" is the k-th of several with that
        /// name, counted as on the screen: from the top, then from the left.
        /// </summary>
        public static GameObject FindUi(string name)
        {
            // Defaults to the first match; a '#' at position 0 stays part of the name, and a
            // suffix that is not an integer leaves the whole string as the name.
            var index = 1;
            var hash = name.LastIndexOf('#');
            if (hash > 0 && int.TryParse(name.Substring(hash + 1), out var parsed))
            {
                index = parsed;
                name = name.Substring(0, hash);
            }

            if (name.Contains("/"))
            {
                // GameObject.Find yields a single object, so a path with any index other than 1
                // finds nothing.
                var found = index == 1 ? GameObject.Find(name) : null;
                return found != null && Visible(found) ? found : null;
            }

            // Sorted by descending y, then ascending x; Skip with a count of 0 or less skips
            // nothing, so "#0" acts like "#1", and an index past the match count gives null.
            return GameObject.AllInLoadedScenes()
                .Where(g => g.activeInHierarchy && g.name == name && Visible(g))
                .OrderByDescending(g => g.transform.position.y)
                .ThenBy(g => g.transform.position.x)
                .Skip(index - 1)
                .FirstOrDefault();
        }

        /// <summary>What a player can see: no disabled canvas and no transparent canvas group above it.</summary>
        internal static bool Visible(GameObject gameObject)
        {
            // Walks from the object up to the root, so any ancestor can hide it; a disabled
            // CanvasGroup hides nothing, whatever its alpha.
            for (var t = gameObject.transform; t != null; t = t.parent)
            {
                var canvas = t.GetComponent<Canvas>();
                var group = t.GetComponent<CanvasGroup>();
                if ((canvas != null && !canvas.enabled) || (group != null && group.enabled && group.alpha <= 0f))
                {
                    return false;
                }
            }

            return true;
        }

        private void ClickUi(string name)
        {
            var target = FindUi(name);
            if (target == null)
            {
                _output.WriteLine("[host] no active UI object named " + name);
                return;
            }

            // Clicks the object itself rather than a screen point, then steps one frame.
            EventSystem.SimulateClickOn(target);
            Frame();
        }

        private void Select(string name, int index)
        {
            var target = FindUi(name);
            var dropdown = target != null ? target.GetComponent<Dropdown>() : null;
            if (dropdown == null)
            {
                _output.WriteLine("[host] no active dropdown named " + name);
                return;
            }

            // A dropdown that is not interactable or an index outside 0..options.Count-1 is
            // refused with no frame; with three options, 3 is refused.
            if (!dropdown.IsInteractable() || index < 0 || index >= dropdown.options.Count)
            {
                _output.WriteLine("[host] " + name + " cannot be set to " + index);
                return;
            }

            // The value is set directly, without opening the option list, and one frame follows.
            dropdown.value = index;
            Frame();
        }

        private static void Type(string text)
        {
            // Text goes to the first InputField found that is focused; with none focused it goes
            // to Input.AddInputString. Either way one frame follows.
            var field = UnityEngine.Object.FindObjectsOfType<InputField>().FirstOrDefault(f => f.isFocused);
            if (field != null)
            {
                field.SimulateTyping(text);
            }
            else
            {
                Input.AddInputString(text);
            }

            Frame();
        }

        /// <summary>
        /// A malformed number throws FormatException, which Execute reports as an unreadable line.
        /// </summary>
        private static int Int(string word) => int.Parse(word, CultureInfo.InvariantCulture);

        private static float Float(string word) => float.Parse(word, CultureInfo.InvariantCulture);
    }
}

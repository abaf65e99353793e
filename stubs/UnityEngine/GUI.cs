// Stand-in for the Unity engine: immediate-mode GUI (GUI, GUILayout, GUIStyle, GUIContent, GUISkin)
// and Gizmos. Styles keep their values; nothing is drawn, buttons are never pressed.
using System;

namespace UnityEngine
{
    public class GUIStyleState
    {
        public Texture2D background { get; set; }
        public Color textColor { get; set; } = Color.black;
        public Texture2D[] scaledBackgrounds { get; set; } = new Texture2D[0];
    }

    public sealed class GUIContent
    {
        /// <summary>
        /// Each read makes a new empty content here, whereas Unity's GUIContent.none is one shared
        /// instance.
        /// </summary>
        public static GUIContent none => new GUIContent(string.Empty);

        public GUIContent()
        {
        }

        public GUIContent(string text)
        {
            this.text = text;
        }

        public GUIContent(Texture image)
        {
            this.image = image;
        }

        public GUIContent(string text, Texture image)
        {
            this.text = text;
            this.image = image;
        }

        public GUIContent(string text, string tooltip)
        {
            this.text = text;
            this.tooltip = tooltip;
        }

        public GUIContent(string text, Texture image, string tooltip)
        {
            this.text = text;
            this.image = image;
            this.tooltip = tooltip;
        }

        public GUIContent(GUIContent src)
        {
            text = src.text;
            image = src.image;
            tooltip = src.tooltip;
        }

        public string text { get; set; } = string.Empty;
        public Texture image { get; set; }
        public string tooltip { get; set; } = string.Empty;
    }

    public enum ImagePosition
    {
        ImageLeft = 0,
        ImageAbove = 1,
        ImageOnly = 2,
        TextOnly = 3
    }

    public enum TextClipping
    {
        Overflow = 0,
        Clip = 1
    }

    public sealed class GUIStyle
    {
        public GUIStyle()
        {
        }

        /// <summary>A copy of other's settings.</summary>
        public GUIStyle(GUIStyle other)
        {
            if (other == null)
            {
                return;
            }

            name = other.name;
            normal = Copy(other.normal);
            hover = Copy(other.hover);
            active = Copy(other.active);
            focused = Copy(other.focused);
            onNormal = Copy(other.onNormal);
            onHover = Copy(other.onHover);
            onActive = Copy(other.onActive);
            onFocused = Copy(other.onFocused);
            border = Copy(other.border);
            margin = Copy(other.margin);
            padding = Copy(other.padding);
            overflow = Copy(other.overflow);
            font = other.font;
            fontSize = other.fontSize;
            fontStyle = other.fontStyle;
            alignment = other.alignment;
            wordWrap = other.wordWrap;
            richText = other.richText;
            clipping = other.clipping;
            imagePosition = other.imagePosition;
            contentOffset = other.contentOffset;
            fixedWidth = other.fixedWidth;
            fixedHeight = other.fixedHeight;
            stretchWidth = other.stretchWidth;
            stretchHeight = other.stretchHeight;
        }

        /// <summary>A style named after a built-in one (its look is not known here).</summary>
        public GUIStyle(string styleName)
        {
            name = styleName;
        }

        /// <summary>
        /// Unity returns the current skin's style of that name; here every conversion makes a new
        /// style carrying only the name and default settings.
        /// </summary>
        public static implicit operator GUIStyle(string str) => new GUIStyle(str);

        /// <summary>
        /// A new style on every read, where Unity keeps one cached instance.
        /// </summary>
        public static GUIStyle none => new GUIStyle();

        private static GUIStyleState Copy(GUIStyleState s) => new GUIStyleState { background = s.background, textColor = s.textColor, scaledBackgrounds = s.scaledBackgrounds };

        private static RectOffset Copy(RectOffset r) => new RectOffset(r.left, r.right, r.top, r.bottom);

        public string name { get; set; } = string.Empty;
        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public GUIStyleState hover { get; set; } = new GUIStyleState();
        public GUIStyleState active { get; set; } = new GUIStyleState();
        public GUIStyleState focused { get; set; } = new GUIStyleState();
        public GUIStyleState onNormal { get; set; } = new GUIStyleState();
        public GUIStyleState onHover { get; set; } = new GUIStyleState();
        public GUIStyleState onActive { get; set; } = new GUIStyleState();
        public GUIStyleState onFocused { get; set; } = new GUIStyleState();
        public RectOffset border { get; set; } = new RectOffset();
        public RectOffset margin { get; set; } = new RectOffset();
        public RectOffset padding { get; set; } = new RectOffset();
        public RectOffset overflow { get; set; } = new RectOffset();
        public Font font { get; set; }
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public bool wordWrap { get; set; }
        public bool richText { get; set; } = true;
        public TextClipping clipping { get; set; }
        public ImagePosition imagePosition { get; set; }
        public Vector2 contentOffset { get; set; }
        public float fixedWidth { get; set; }
        public float fixedHeight { get; set; }
        public bool stretchWidth { get; set; } = true;
        public bool stretchHeight { get; set; }
        /// <summary>
        /// Unity measures this from the font; here it is the font size (13 when it is not positive)
        /// plus 3, so a style left at defaults gives 16.
        /// </summary>
        public float lineHeight => (fontSize > 0 ? fontSize : 13) + 3f;

        // Sizes are estimated from the character count and the font size.
        public Vector2 CalcSize(GUIContent content)
        {
            // Unity measures the glyphs; here "Hello" at the default size with no padding gives 5
            // × 13 × 0.5 = 32.5 wide and 16 high, whatever the font.
            var size = fontSize > 0 ? fontSize : 13;
            var text = content?.text ?? string.Empty;
            return new Vector2(text.Length * size * 0.5f + padding.horizontal, lineHeight + padding.vertical);
        }

        /// <summary>
        /// width is ignored, so word-wrapped text never grows taller here as it does in Unity.
        /// </summary>
        public float CalcHeight(GUIContent content, float width) => CalcSize(content).y;

        public override string ToString() => "GUIStyle '" + name + "'";
    }

    public sealed class GUISkin : ScriptableObject
    {
        public Font font { get; set; }
        public GUIStyle box { get; set; } = new GUIStyle("box");
        public GUIStyle label { get; set; } = new GUIStyle("label");
        public GUIStyle textField { get; set; } = new GUIStyle("textfield");
        public GUIStyle textArea { get; set; } = new GUIStyle("textarea");
        public GUIStyle button { get; set; } = new GUIStyle("button");
        public GUIStyle toggle { get; set; } = new GUIStyle("toggle");
        public GUIStyle window { get; set; } = new GUIStyle("window");
        public GUIStyle horizontalSlider { get; set; } = new GUIStyle("horizontalslider");
        public GUIStyle verticalSlider { get; set; } = new GUIStyle("verticalslider");
        public GUIStyle scrollView { get; set; } = new GUIStyle("scrollview");

        /// <summary>
        /// Unity searches the skin's own styles by name, and FindStyle gives null for an unknown
        /// name; here both always return a new style carrying only the name, never null.
        /// </summary>
        public GUIStyle GetStyle(string styleName) => new GUIStyle(styleName);

        public GUIStyle FindStyle(string styleName) => new GUIStyle(styleName);
    }

    public sealed class GUILayoutOption
    {
        internal GUILayoutOption(string kind, float value)
        {
            Kind = kind;
            Value = value;
        }

        internal string Kind { get; }
        internal float Value { get; }
    }

    /// <summary>Draws nothing; controls return their input unchanged and buttons return false.</summary>
    public static class GUI
    {
        private static GUISkin _skin;

        public delegate void WindowFunction(int id);

        public static GUISkin skin
        {
            get => _skin != null ? _skin : _skin = ScriptableObject.CreateInstance<GUISkin>();
            set => _skin = value;
        }

        public static Color color { get; set; } = Color.white;
        public static Color backgroundColor { get; set; } = Color.white;
        public static Color contentColor { get; set; } = Color.white;
        public static bool enabled { get; set; } = true;
        /// <summary>
        /// Nothing in this stub sets it; Unity sets it when a control's value changes.
        /// </summary>
        public static bool changed { get; set; }
        public static int depth { get; set; }
        public static string tooltip { get; set; } = string.Empty;

        public static void Label(Rect position, string text)
        {
        }

        public static void Label(Rect position, string text, GUIStyle style)
        {
        }

        public static void Label(Rect position, GUIContent content)
        {
        }

        public static void Label(Rect position, GUIContent content, GUIStyle style)
        {
        }

        public static void Box(Rect position, string text)
        {
        }

        public static void Box(Rect position, string text, GUIStyle style)
        {
        }

        public static void DrawTexture(Rect position, Texture image)
        {
        }

        public static bool Button(Rect position, string text) => false;

        public static bool Button(Rect position, string text, GUIStyle style) => false;

        public static bool Button(Rect position, GUIContent content) => false;

        public static bool Toggle(Rect position, bool value, string text) => value;

        public static string TextField(Rect position, string text) => text;

        public static string TextField(Rect position, string text, GUIStyle style) => text;

        public static string TextArea(Rect position, string text) => text;

        public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue) => value;

        public static Rect Window(int id, Rect clientRect, WindowFunction func, string text) => clientRect;

        public static Rect Window(int id, Rect clientRect, WindowFunction func, string text, GUIStyle style) => clientRect;

        public static void DragWindow()
        {
        }

        public static void DragWindow(Rect position)
        {
        }

        public static void BeginGroup(Rect position)
        {
        }

        public static void EndGroup()
        {
        }

        public static void FocusControl(string name)
        {
        }

        public static void SetNextControlName(string name)
        {
        }

        /// <summary>
        /// Always empty, as FocusControl and SetNextControlName keep nothing here; Unity returns
        /// the name of the focused control.
        /// </summary>
        public static string GetNameOfFocusedControl() => string.Empty;
    }

    /// <summary>Draws nothing; controls return their input unchanged and buttons return false.</summary>
    public static class GUILayout
    {
        public static GUILayoutOption Width(float width) => new GUILayoutOption("Width", width);
        public static GUILayoutOption Height(float height) => new GUILayoutOption("Height", height);
        public static GUILayoutOption MinWidth(float minWidth) => new GUILayoutOption("MinWidth", minWidth);
        public static GUILayoutOption MaxWidth(float maxWidth) => new GUILayoutOption("MaxWidth", maxWidth);
        public static GUILayoutOption MinHeight(float minHeight) => new GUILayoutOption("MinHeight", minHeight);
        public static GUILayoutOption MaxHeight(float maxHeight) => new GUILayoutOption("MaxHeight", maxHeight);
        public static GUILayoutOption ExpandWidth(bool expand) => new GUILayoutOption("ExpandWidth", expand ? 1f : 0f);
        public static GUILayoutOption ExpandHeight(bool expand) => new GUILayoutOption("ExpandHeight", expand ? 1f : 0f);

        public static void Label(string text, params GUILayoutOption[] options)
        {
        }

        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options)
        {
        }

        public static void Label(GUIContent content, params GUILayoutOption[] options)
        {
        }

        public static void Label(GUIContent content, GUIStyle style, params GUILayoutOption[] options)
        {
        }

        public static void Label(Texture image, params GUILayoutOption[] options)
        {
        }

        public static void Box(string text, params GUILayoutOption[] options)
        {
        }

        public static bool Button(string text, params GUILayoutOption[] options) => false;

        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) => false;

        public static bool Button(GUIContent content, params GUILayoutOption[] options) => false;

        public static bool Toggle(bool value, string text, params GUILayoutOption[] options) => value;

        public static string TextField(string text, params GUILayoutOption[] options) => text;

        public static string TextArea(string text, params GUILayoutOption[] options) => text;

        public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options) => value;

        public static void Space(float pixels)
        {
        }

        public static void FlexibleSpace()
        {
        }

        public static void BeginHorizontal(params GUILayoutOption[] options)
        {
        }

        public static void BeginHorizontal(GUIStyle style, params GUILayoutOption[] options)
        {
        }

        public static void EndHorizontal()
        {
        }

        public static void BeginVertical(params GUILayoutOption[] options)
        {
        }

        public static void BeginVertical(GUIStyle style, params GUILayoutOption[] options)
        {
        }

        public static void EndVertical()
        {
        }

        public static void BeginArea(Rect screenRect)
        {
        }

        public static void EndArea()
        {
        }

        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) => scrollPosition;

        public static void EndScrollView()
        {
        }

        public static Rect Window(int id, Rect screenRect, GUI.WindowFunction func, string text, params GUILayoutOption[] options) => screenRect;

        public static Rect Window(int id, Rect screenRect, GUI.WindowFunction func, string text, GUIStyle style, params GUILayoutOption[] options) => screenRect;

        public static Rect Window(int id, Rect screenRect, GUI.WindowFunction func, GUIContent content, params GUILayoutOption[] options) => screenRect;
    }

    public static class GUIUtility
    {
        public static int hotControl { get; set; }
        public static int keyboardControl { get; set; }

        /// <summary>
        /// Both conversions return their input, since no GUI clip or matrix is tracked here; Unity
        /// applies them.
        /// </summary>
        public static Vector2 GUIToScreenPoint(Vector2 guiPoint) => guiPoint;

        public static Vector2 ScreenToGUIPoint(Vector2 screenPoint) => screenPoint;

        /// <summary>
        /// Returns normally, so code after the call still runs; Unity throws ExitGUIException to
        /// end the current OnGUI pass at once.
        /// </summary>
        public static void ExitGUI()
        {
        }
    }

    /// <summary>Draws nothing; the colour and matrix keep their values.</summary>
    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;

        public static void DrawLine(Vector3 from, Vector3 to)
        {
        }

        public static void DrawRay(Vector3 from, Vector3 direction)
        {
        }

        public static void DrawRay(Ray r)
        {
        }

        public static void DrawSphere(Vector3 center, float radius)
        {
        }

        public static void DrawWireSphere(Vector3 center, float radius)
        {
        }

        public static void DrawCube(Vector3 center, Vector3 size)
        {
        }

        public static void DrawWireCube(Vector3 center, Vector3 size)
        {
        }

        public static void DrawIcon(Vector3 center, string name)
        {
        }

        public static void DrawIcon(Vector3 center, string name, bool allowScaling)
        {
        }

        public static void DrawGUITexture(Rect screenRect, Texture texture)
        {
        }

        public static void DrawMesh(Mesh mesh, Vector3 position)
        {
        }

        public static void DrawFrustum(Vector3 center, float fov, float maxRange, float minRange, float aspect)
        {
        }
    }
}

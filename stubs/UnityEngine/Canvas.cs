// Stand-in for the Unity engine: Canvas, CanvasGroup, CanvasRenderer and the text enums of the UI.
// They keep their values; nothing is drawn.
using System;

namespace UnityEngine
{
    public enum RenderMode
    {
        ScreenSpaceOverlay = 0,
        ScreenSpaceCamera = 1,
        WorldSpace = 2
    }

    public enum FontStyle
    {
        Normal = 0,
        Bold = 1,
        Italic = 2,
        BoldAndItalic = 3
    }

    public enum TextAnchor
    {
        UpperLeft = 0,
        UpperCenter = 1,
        UpperRight = 2,
        MiddleLeft = 3,
        MiddleCenter = 4,
        MiddleRight = 5,
        LowerLeft = 6,
        LowerCenter = 7,
        LowerRight = 8
    }

    public enum HorizontalWrapMode
    {
        Wrap = 0,
        Overflow = 1
    }

    public enum VerticalWrapMode
    {
        Truncate = 0,
        Overflow = 1
    }

    public enum AdditionalCanvasShaderChannels
    {
        None = 0,
        TexCoord1 = 1,
        TexCoord2 = 2,
        TexCoord3 = 4,
        Normal = 8,
        Tangent = 16
    }

    public sealed class Canvas : Behaviour
    {
        private float _scaleFactor = 1f;

        public RenderMode renderMode { get; set; } = RenderMode.ScreenSpaceOverlay;
        public Camera worldCamera { get; set; }
        public float planeDistance { get; set; } = 100f;
        public bool pixelPerfect { get; set; }
        public bool overrideSorting { get; set; }
        public bool overridePixelPerfect { get; set; }
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }
        public int targetDisplay { get; set; }
        public float referencePixelsPerUnit { get; set; } = 100f;
        public float normalizedSortingGridSize { get; set; } = 0.1f;
        public AdditionalCanvasShaderChannels additionalShaderChannels { get; set; }

        public string sortingLayerName
        {
            get => SortingLayer.IDToName(sortingLayerID);
            set => sortingLayerID = SortingLayer.NameToID(value);
        }

        /// <summary>Set by hand, or computed from a CanvasScaler on the same object.</summary>
        public float scaleFactor
        {
            get
            {
                var scaler = GetComponent<UI.CanvasScaler>();
                return scaler != null && scaler.enabled ? scaler.ComputeScaleFactor() : _scaleFactor;
            }
            set => _scaleFactor = Math.Max(0.0001f, value);
        }

        public Canvas rootCanvas
        {
            get
            {
                var result = this;
                for (var t = transform.parent; t != null; t = t.parent)
                {
                    var canvas = t.GetComponent<Canvas>();
                    if (canvas != null && canvas.enabled)
                    {
                        result = canvas;
                    }
                }

                return result;
            }
        }

        public bool isRootCanvas => rootCanvas == this;

        // The canvas whose sorting order applies: the nearest that overrides sorting, or the root.
        internal Canvas SortingRoot
        {
            get
            {
                for (var t = transform; t != null; t = t.parent)
                {
                    var canvas = t.GetComponent<Canvas>();
                    if (canvas != null && canvas.enabled && canvas.overrideSorting)
                    {
                        return canvas;
                    }
                }

                return rootCanvas;
            }
        }

        public Rect pixelRect => new Rect(0f, 0f, Screen.width, Screen.height);

        /// <summary>
        /// The body is empty, so nothing is laid out or rebuilt, unlike Unity, which updates every
        /// canvas's layout and geometry before returning.
        /// </summary>
        public static void ForceUpdateCanvases()
        {
        }
    }

    public sealed class CanvasGroup : Behaviour
    {
        private float _alpha = 1f;

        public float alpha
        {
            get => _alpha;
            set => _alpha = Mathf.Clamp01(value);
        }

        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
        public bool ignoreParentGroups { get; set; }
    }

    public sealed class CanvasRenderer : Component
    {
        private Color _color = Color.white;

        public bool cull { get; set; }
        public bool hasMoved => false;
        public int materialCount { get; set; }
        public int absoluteDepth => -1;

        public void SetColor(Color color) => _color = color;

        public Color GetColor() => _color;

        public void SetAlpha(float alpha) => _color.a = alpha;

        public float GetAlpha() => _color.a;

        /// <summary>
        /// Only this renderer's own alpha comes back, unlike Unity, which also multiplies in the
        /// alpha of the CanvasGroups above it.
        /// </summary>
        public float GetInheritedAlpha() => _color.a;

        /// <summary>
        /// The material and index are dropped, unlike Unity, which keeps the material in that slot
        /// for drawing.
        /// </summary>
        public void SetMaterial(Material material, int index)
        {
        }

        public void SetTexture(Texture texture)
        {
        }

        public void Clear()
        {
        }
    }

    public class Font : Object
    {
        public Font()
        {
        }

        public Font(string name)
        {
            this.name = name;
        }

        public int fontSize { get; set; } = 14;
        public bool dynamic => true;
        public int lineHeight => fontSize + 2;
        public Material material { get; set; }
        public string[] fontNames { get; set; } = new string[0];

        public static Font CreateDynamicFontFromOSFont(string fontname, int size)
        {
            return new Font(fontname) { fontSize = size };
        }

        /// <summary>
        /// An empty list comes back, unlike Unity, which lists the fonts installed on the system.
        /// </summary>
        public static string[] GetOSInstalledFontNames() => new string[0];

        /// <summary>
        /// Every character counts as present, unlike Unity, which checks the font.
        /// </summary>
        public bool HasCharacter(char c) => true;
    }

    [Serializable]
    public class RectOffset
    {
        public RectOffset()
        {
        }

        public RectOffset(int left, int right, int top, int bottom)
        {
            this.left = left;
            this.right = right;
            this.top = top;
            this.bottom = bottom;
        }

        public int left { get; set; }
        public int right { get; set; }
        public int top { get; set; }
        public int bottom { get; set; }
        public int horizontal => left + right;
        public int vertical => top + bottom;

        public Rect Add(Rect rect) => new Rect(rect.x - left, rect.y - top, rect.width + horizontal, rect.height + vertical);

        public Rect Remove(Rect rect) => new Rect(rect.x + left, rect.y + top, rect.width - horizontal, rect.height - vertical);

        public override string ToString() => $"RectOffset (l:{left} r:{right} t:{top} b:{bottom})";
    }

    public static class SortingLayer
    {
        private static readonly System.Collections.Generic.List<string> Names = new System.Collections.Generic.List<string> { "Default" };

        /// <summary>Layer names get ids (0 is "Default") in the order they are first used.</summary>
        public static int NameToID(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return 0;
            }

            lock (Names)
            {
                var index = Names.IndexOf(name);
                // An unknown name becomes a new layer, unlike Unity, where sorting layers come
                // from the project settings and a lookup never adds one.
                if (index < 0)
                {
                    Names.Add(name);
                    index = Names.Count - 1;
                }

                return index;
            }
        }

        public static string IDToName(int id)
        {
            lock (Names)
            {
                return id >= 0 && id < Names.Count ? Names[id] : string.Empty;
            }
        }

        public static int GetLayerValueFromID(int id) => id;

        public static int GetLayerValueFromName(string name) => NameToID(name);

        public static bool IsValid(int id) => id >= 0 && id < Names.Count;
    }
}

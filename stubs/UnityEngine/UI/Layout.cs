// Stand-in for the Unity engine: UnityEngine.UI layout and canvas helpers (CanvasScaler,
// GraphicRaycaster, GridLayoutGroup). They keep their values; the grid places its children's rects.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode
        {
            ConstantPixelSize = 0,
            ScaleWithScreenSize = 1,
            ConstantPhysicalSize = 2
        }

        public enum ScreenMatchMode
        {
            MatchWidthOrHeight = 0,
            Expand = 1,
            Shrink = 2
        }

        public enum Unit
        {
            Centimeters = 0,
            Millimeters = 1,
            Inches = 2,
            Points = 3,
            Picas = 4
        }

        public ScaleMode uiScaleMode { get; set; } = ScaleMode.ConstantPixelSize;
        public float referencePixelsPerUnit { get; set; } = 100f;
        public float scaleFactor { get; set; } = 1f;
        public Vector2 referenceResolution { get; set; } = new Vector2(800f, 600f);
        public ScreenMatchMode screenMatchMode { get; set; } = ScreenMatchMode.MatchWidthOrHeight;
        public float matchWidthOrHeight { get; set; }
        public Unit physicalUnit { get; set; } = Unit.Points;
        public float fallbackScreenDPI { get; set; } = 96f;
        public float defaultSpriteDPI { get; set; } = 96f;
        public float dynamicPixelsPerUnit { get; set; } = 1f;

        /// <summary>The canvas scale this scaler gives for the current screen size.</summary>
        public float ComputeScaleFactor()
        {
            // Nothing in this stub applies the result to a canvas. Unity's scaler sets its
            // canvas's scale factor on each update.
            switch (uiScaleMode)
            {
                case ScaleMode.ScaleWithScreenSize:
                    if (referenceResolution.x <= 0f || referenceResolution.y <= 0f || Screen.width <= 0 || Screen.height <= 0)
                    {
                        return 1f;
                    }

                    var widthScale = Screen.width / referenceResolution.x;
                    var heightScale = Screen.height / referenceResolution.y;
                    switch (screenMatchMode)
                    {
                        case ScreenMatchMode.Expand:
                            return Math.Min(widthScale, heightScale);
                        case ScreenMatchMode.Shrink:
                            return Math.Max(widthScale, heightScale);
                        default:
                            // Blends the two in log space, so 0.5 weighs halving and doubling alike.
                            var log = Mathf.Lerp((float)Math.Log(widthScale, 2), (float)Math.Log(heightScale, 2), matchWidthOrHeight);
                            return (float)Math.Pow(2, log);
                    }
                case ScaleMode.ConstantPhysicalSize:
                    var dpi = Screen.dpi > 0f ? Screen.dpi : fallbackScreenDPI;
                    return dpi / PointsPerInch(physicalUnit);
                default:
                    return scaleFactor;
            }
        }

        private static float PointsPerInch(Unit unit)
        {
            switch (unit)
            {
                case Unit.Centimeters: return 2.54f;
                case Unit.Millimeters: return 25.4f;
                case Unit.Inches: return 1f;
                case Unit.Picas: return 6f;
                default: return 72f;
            }
        }
    }

    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : BaseRaycaster
    {
        public enum BlockingObjects
        {
            None = 0,
            TwoD = 1,
            ThreeD = 2,
            All = 3
        }

        public bool ignoreReversedGraphics { get; set; } = true;
        public BlockingObjects blockingObjects { get; set; } = BlockingObjects.None;

        public override Camera eventCamera
        {
            get
            {
                var canvas = GetComponent<Canvas>();
                return canvas == null || canvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : canvas.worldCamera;
            }
        }

        public override int sortOrderPriority
        {
            get
            {
                var canvas = GetComponent<Canvas>();
                return canvas != null && canvas.renderMode == RenderMode.ScreenSpaceOverlay ? canvas.sortingOrder : base.sortOrderPriority;
            }
        }

        /// <summary>The hits of EventSystem's UI hit test that lie under this raycaster's canvas.</summary>
        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            // ignoreReversedGraphics and blockingObjects are not consulted here, though Unity's
            // raycaster applies both.
            foreach (var hit in EventSystem.HitTest(eventData.position))
            {
                if (hit.gameObject != null && hit.gameObject.transform.IsChildOf(transform))
                {
                    var result = hit;
                    result.module = this;
                    resultAppendList.Add(result);
                }
            }
        }
    }

    public interface ILayoutElement
    {
        void CalculateLayoutInputHorizontal();
        void CalculateLayoutInputVertical();
        float minWidth { get; }
        float preferredWidth { get; }
        float flexibleWidth { get; }
        float minHeight { get; }
        float preferredHeight { get; }
        float flexibleHeight { get; }
        int layoutPriority { get; }
    }

    public interface ILayoutController
    {
        void SetLayoutHorizontal();
        void SetLayoutVertical();
    }

    public interface ILayoutGroup : ILayoutController
    {
    }

    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour, ILayoutElement, ILayoutGroup
    {
        private readonly List<RectTransform> _rectChildren = new List<RectTransform>();

        public RectOffset padding { get; set; } = new RectOffset();
        public TextAnchor childAlignment { get; set; } = TextAnchor.UpperLeft;

        protected RectTransform rectTransform => transform as RectTransform;

        protected List<RectTransform> rectChildren => _rectChildren;

        public virtual float minWidth { get; protected set; }
        public virtual float preferredWidth { get; protected set; }
        public virtual float flexibleWidth { get; protected set; } = -1f;
        public virtual float minHeight { get; protected set; }
        public virtual float preferredHeight { get; protected set; }
        public virtual float flexibleHeight { get; protected set; } = -1f;
        public virtual int layoutPriority => 0;

        // Collects the active children with rect transforms, as the engine does before a layout pass.
        public virtual void CalculateLayoutInputHorizontal()
        {
            // Unlike Unity, this collects a child even when it asks through ILayoutIgnorer to be
            // left out of layout.
            _rectChildren.Clear();
            for (var i = 0; i < transform.childCount; i++)
            {
                var child = transform.GetChild(i) as RectTransform;
                if (child != null && child.gameObject.activeInHierarchy)
                {
                    _rectChildren.Add(child);
                }
            }
        }

        public abstract void CalculateLayoutInputVertical();

        public abstract void SetLayoutHorizontal();

        public abstract void SetLayoutVertical();
    }

    public class GridLayoutGroup : LayoutGroup
    {
        public enum Corner
        {
            UpperLeft = 0,
            UpperRight = 1,
            LowerLeft = 2,
            LowerRight = 3
        }

        public enum Axis
        {
            Horizontal = 0,
            Vertical = 1
        }

        public enum Constraint
        {
            Flexible = 0,
            FixedColumnCount = 1,
            FixedRowCount = 2
        }

        public Corner startCorner { get; set; } = Corner.UpperLeft;
        public Axis startAxis { get; set; } = Axis.Horizontal;
        public Vector2 cellSize { get; set; } = new Vector2(100f, 100f);
        public Vector2 spacing { get; set; } = Vector2.zero;
        public Constraint constraint { get; set; } = Constraint.Flexible;

        private int _constraintCount = 2;

        public int constraintCount
        {
            get => _constraintCount;
            set => _constraintCount = Math.Max(1, value);
        }

        public override void CalculateLayoutInputHorizontal()
        {
            base.CalculateLayoutInputHorizontal();
            // For a flexible grid, Columns fits cells to the current rect width. Unity instead
            // bases the preferred width on the square root of the child count, rounded up, so 10
            // children give 4 columns whatever the rect.
            var columns = Columns();
            preferredWidth = padding.horizontal + (cellSize.x + spacing.x) * columns - spacing.x;
            minWidth = constraint == Constraint.FixedColumnCount ? preferredWidth : padding.horizontal + cellSize.x;
        }

        public override void CalculateLayoutInputVertical()
        {
            var rows = (int)Math.Ceiling(rectChildren.Count / (float)Math.Max(1, Columns()));
            preferredHeight = minHeight = padding.vertical + (cellSize.y + spacing.y) * rows - spacing.y;
        }

        public override void SetLayoutHorizontal() => SetCells();

        public override void SetLayoutVertical() => SetCells();

        private int Columns()
        {
            var count = Math.Max(1, rectChildren.Count);
            switch (constraint)
            {
                case Constraint.FixedColumnCount:
                    return constraintCount;
                case Constraint.FixedRowCount:
                    return (int)Math.Ceiling(count / (float)constraintCount);
                default:
                    var width = rectTransform != null ? rectTransform.rect.width : 0f;
                    var fit = (int)Math.Floor((width - padding.horizontal + spacing.x + 0.001f) / (cellSize.x + spacing.x));
                    return Math.Max(1, Math.Min(count, fit));
            }
        }

        // Places the children in rows from the upper left (other start corners are mirrored).
        private void SetCells()
        {
            var columns = Columns();
            for (var i = 0; i < rectChildren.Count; i++)
            {
                var column = startAxis == Axis.Horizontal ? i % columns : i / Math.Max(1, (int)Math.Ceiling(rectChildren.Count / (float)columns));
                var row = startAxis == Axis.Horizontal ? i / columns : i % Math.Max(1, (int)Math.Ceiling(rectChildren.Count / (float)columns));
                // Lower start corners still fill from the top here, and childAlignment adds no
                // offset. Unity flips the rows for lower corners and shifts the whole block by the
                // alignment.
                if (startCorner == Corner.UpperRight || startCorner == Corner.LowerRight)
                {
                    column = columns - 1 - column;
                }

                var child = rectChildren[i];
                child.anchorMin = new Vector2(0f, 1f);
                child.anchorMax = new Vector2(0f, 1f);
                child.sizeDelta = cellSize;
                var x = padding.left + column * (cellSize.x + spacing.x) + cellSize.x * child.pivot.x;
                var y = padding.top + row * (cellSize.y + spacing.y) + cellSize.y * (1f - child.pivot.y);
                child.anchoredPosition = new Vector2(x, -y);
            }
        }
    }
}

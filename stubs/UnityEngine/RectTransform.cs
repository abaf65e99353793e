// Stand-in for the Unity engine: UnityEngine.RectTransform, a Transform with a rectangle laid out in its parent's rectangle.
using System;

namespace UnityEngine
{
    public class RectTransform : Transform
    {
        public enum Axis
        {
            Horizontal = 0,
            Vertical = 1
        }

        public enum Edge
        {
            Left = 0,
            Right = 1,
            Top = 2,
            Bottom = 3
        }

        private Vector2 _anchorMin = new Vector2(0.5f, 0.5f);
        private Vector2 _anchorMax = new Vector2(0.5f, 0.5f);
        private Vector2 _pivot = new Vector2(0.5f, 0.5f);
        private Vector2 _sizeDelta = new Vector2(100f, 100f);

        // The parent's rectangle; a root (or a child of a plain Transform) lays out in an empty one, so its size is its sizeDelta.
        private Rect ParentRect => parent is RectTransform rectParent ? rectParent.rect : new Rect(0f, 0f, 0f, 0f);

        private Vector2 AnchorReference
        {
            get
            {
                var p = ParentRect;
                var anchor = new Vector2(_anchorMin.x + (_anchorMax.x - _anchorMin.x) * _pivot.x, _anchorMin.y + (_anchorMax.y - _anchorMin.y) * _pivot.y);
                return new Vector2(p.x + p.width * anchor.x, p.y + p.height * anchor.y);
            }
        }

        /// <summary>The position of the pivot relative to the anchors' reference point.</summary>
        public Vector2 anchoredPosition
        {
            get
            {
                var reference = AnchorReference;
                return new Vector2(LocalPositionValue.x - reference.x, LocalPositionValue.y - reference.y);
            }
            set
            {
                var reference = AnchorReference;
                localPosition = new Vector3(value.x + reference.x, value.y + reference.y, LocalPositionValue.z);
            }
        }

        public Vector3 anchoredPosition3D
        {
            get
            {
                var a = anchoredPosition;
                return new Vector3(a.x, a.y, LocalPositionValue.z);
            }
            set
            {
                anchoredPosition = new Vector2(value.x, value.y);
                localPosition = new Vector3(LocalPositionValue.x, LocalPositionValue.y, value.z);
            }
        }

        public Vector2 anchorMin
        {
            get { return _anchorMin; }
            set { KeepAnchored(() => _anchorMin = value); }
        }

        public Vector2 anchorMax
        {
            get { return _anchorMax; }
            set { KeepAnchored(() => _anchorMax = value); }
        }

        public Vector2 pivot
        {
            get { return _pivot; }
            set { KeepAnchored(() => _pivot = value); }
        }

        public Vector2 sizeDelta
        {
            get { return _sizeDelta; }
            set
            {
                _sizeDelta = value;
                hasChanged = true;
            }
        }

        public Vector2 offsetMin
        {
            get { return anchoredPosition - Vector2.Scale(_sizeDelta, _pivot); }
            set
            {
                var delta = value - offsetMin;
                _sizeDelta -= delta;
                anchoredPosition += Vector2.Scale(delta, Vector2.one - _pivot);
            }
        }

        public Vector2 offsetMax
        {
            get { return anchoredPosition + Vector2.Scale(_sizeDelta, Vector2.one - _pivot); }
            set
            {
                var delta = value - offsetMax;
                _sizeDelta += delta;
                anchoredPosition += Vector2.Scale(delta, _pivot);
            }
        }

        /// <summary>The rectangle in local space, with the pivot at the origin.</summary>
        public Rect rect
        {
            get
            {
                var p = ParentRect;
                var width = p.width * (_anchorMax.x - _anchorMin.x) + _sizeDelta.x;
                var height = p.height * (_anchorMax.y - _anchorMin.y) + _sizeDelta.y;
                return new Rect(-_pivot.x * width, -_pivot.y * height, width, height);
            }
        }

        private void KeepAnchored(Action change)
        {
            var kept = anchoredPosition;
            change();
            anchoredPosition = kept;
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            var p = ParentRect;
            var s = _sizeDelta;
            if (axis == Axis.Horizontal) s.x = size - p.width * (_anchorMax.x - _anchorMin.x);
            else s.y = size - p.height * (_anchorMax.y - _anchorMin.y);
            sizeDelta = s;
        }

        public void SetInsetAndSizeFromParentEdge(Edge edge, float inset, float size)
        {
            var horizontal = edge == Edge.Left || edge == Edge.Right;
            var fromMax = edge == Edge.Top || edge == Edge.Right;
            var anchor = fromMax ? 1f : 0f;
            var aMin = _anchorMin;
            var aMax = _anchorMax;
            var s = _sizeDelta;
            var a = anchoredPosition;
            if (horizontal)
            {
                aMin.x = anchor;
                aMax.x = anchor;
                s.x = size;
                a.x = fromMax ? -inset - size * (1f - _pivot.x) : inset + size * _pivot.x;
            }
            else
            {
                aMin.y = anchor;
                aMax.y = anchor;
                s.y = size;
                a.y = fromMax ? -inset - size * (1f - _pivot.y) : inset + size * _pivot.y;
            }

            _anchorMin = aMin;
            _anchorMax = aMax;
            _sizeDelta = s;
            anchoredPosition = a;
        }

        /// <summary>Fills the array with the rectangle's corners in local space: bottom-left, top-left, top-right, bottom-right.</summary>
        public void GetLocalCorners(Vector3[] fourCornersArray)
        {
            if (fourCornersArray == null || fourCornersArray.Length < 4)
            {
                Debug.LogError("Calling GetLocalCorners with an array that is null or has less than 4 elements.");
                return;
            }

            var r = rect;
            fourCornersArray[0] = new Vector3(r.xMin, r.yMin, 0f);
            fourCornersArray[1] = new Vector3(r.xMin, r.yMax, 0f);
            fourCornersArray[2] = new Vector3(r.xMax, r.yMax, 0f);
            fourCornersArray[3] = new Vector3(r.xMax, r.yMin, 0f);
        }

        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            if (fourCornersArray == null || fourCornersArray.Length < 4)
            {
                Debug.LogError("Calling GetWorldCorners with an array that is null or has less than 4 elements.");
                return;
            }

            GetLocalCorners(fourCornersArray);
            for (var i = 0; i < 4; i++) fourCornersArray[i] = TransformPoint(fourCornersArray[i]);
        }

        internal override void CopyLocalValues(Transform source)
        {
            base.CopyLocalValues(source);
            if (source is RectTransform rectSource)
            {
                _anchorMin = rectSource._anchorMin;
                _anchorMax = rectSource._anchorMax;
                _pivot = rectSource._pivot;
                _sizeDelta = rectSource._sizeDelta;
            }
        }
    }

    public static class RectTransformUtility
    {
        /// <summary>True if the screen point falls inside the rectangle (with no camera, world space is screen space, as for an overlay canvas).</summary>
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint) => RectangleContainsScreenPoint(rect, screenPoint, null);

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            if (rect == null) return false;
            // With a camera the point is taken at depth zero through ScreenToWorldPoint, unlike
            // Unity, which casts the camera's ray through the screen point onto the rectangle's
            // plane.
            Vector3 world = cam == null ? new Vector3(screenPoint.x, screenPoint.y, 0f) : cam.ScreenToWorldPoint(new Vector3(screenPoint.x, screenPoint.y, 0f));
            var local = rect.InverseTransformPoint(world);
            return rect.rect.Contains(new Vector2(local.x, local.y));
        }

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            if (rect == null) return false;
            // The same depth-zero mapping as above, where Unity instead intersects the camera's
            // ray with the rectangle's plane.
            Vector3 world = cam == null ? new Vector3(screenPoint.x, screenPoint.y, 0f) : cam.ScreenToWorldPoint(new Vector3(screenPoint.x, screenPoint.y, 0f));
            var local = rect.InverseTransformPoint(world);
            localPoint = new Vector2(local.x, local.y);
            // Any non-null rectangle gives true here, unlike Unity, which returns false when the
            // camera's ray misses the rectangle's plane.
            return true;
        }
    }
}

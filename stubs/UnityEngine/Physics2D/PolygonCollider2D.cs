// Stand-in for the Unity engine: UnityEngine.PolygonCollider2D (one closed path; concave outlines allowed).
namespace UnityEngine
{
    public class PolygonCollider2D : Collider2D
    {
        private Vector2[] _points =
        {
            new Vector2(-0.5f, -0.5f), new Vector2(0.5f, -0.5f), new Vector2(0.5f, 0.5f), new Vector2(-0.5f, 0.5f)
        };

        /// <summary>The outline in local space; reading returns a copy, as the engine does.</summary>
        public Vector2[] points
        {
            get => (Vector2[])_points.Clone();
            set
            {
                _points = value != null ? (Vector2[])value.Clone() : new Vector2[0];
                Physics2D.MarkDirty(this);
            }
        }

        internal override void BuildShape()
        {
            GetPlacement(out var position, out var sx, out var sy, out var cos, out var sin);
            var ox = offset.x;
            var oy = offset.y;
            Shape.BeginPolygon(_points.Length, position.z);
            for (var i = 0; i < _points.Length; i++)
            {
                Shape.Points[i] = ToWorld(position, sx, sy, cos, sin, ox + _points[i].x, oy + _points[i].y);
            }
            Shape.FinishPolygon();
        }
    }
}

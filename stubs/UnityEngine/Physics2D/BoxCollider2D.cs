// Stand-in for the Unity engine: UnityEngine.BoxCollider2D.
namespace UnityEngine
{
    public class BoxCollider2D : Collider2D
    {
        private Vector2 _size = new Vector2(1f, 1f);

        public Vector2 size
        {
            get => _size;
            set
            {
                _size = value;
                Physics2D.MarkDirty(this);
            }
        }

        /// <summary>
        /// edgeRadius and autoTiling are only stored here. BuildShape ignores them and setting them
        /// does not mark the collider dirty, unlike Unity, where edgeRadius rounds and enlarges the
        /// box.
        /// </summary>
        public float edgeRadius { get; set; }
        public bool autoTiling { get; set; }

        internal override void BuildShape()
        {
            GetPlacement(out var position, out var sx, out var sy, out var cos, out var sin);
            var hx = _size.x * 0.5f;
            var hy = _size.y * 0.5f;
            var ox = offset.x;
            var oy = offset.y;
            Shape.BeginPolygon(4, position.z);
            Shape.Points[0] = ToWorld(position, sx, sy, cos, sin, ox - hx, oy - hy);
            Shape.Points[1] = ToWorld(position, sx, sy, cos, sin, ox + hx, oy - hy);
            Shape.Points[2] = ToWorld(position, sx, sy, cos, sin, ox + hx, oy + hy);
            Shape.Points[3] = ToWorld(position, sx, sy, cos, sin, ox - hx, oy + hy);
            Shape.FinishPolygon();
        }
    }
}

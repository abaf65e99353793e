// Stand-in for the Unity engine: UnityEngine.CircleCollider2D.
using System;

namespace UnityEngine
{
    public class CircleCollider2D : Collider2D
    {
        private float _radius = 0.5f;

        public float radius
        {
            get => _radius;
            set
            {
                _radius = value;
                Physics2D.MarkDirty(this);
            }
        }

        internal override void BuildShape()
        {
            var off = offset;
            if (off.x == 0f && off.y == 0f)
            {
                // Without an offset the rotation does not matter.
                var t = transform;
                var p = t.position;
                var s = t.lossyScale;
                Shape.SetCircle(p.x, p.y, _radius * Math.Max(Math.Abs(s.x), Math.Abs(s.y)), p.z);
                return;
            }
            GetPlacement(out var position, out var sx, out var sy, out var cos, out var sin);
            var center = ToWorld(position, sx, sy, cos, sin, offset.x, offset.y);
            var scale = Math.Max(Math.Abs(sx), Math.Abs(sy));
            Shape.SetCircle(center.x, center.y, _radius * scale, position.z);
        }
    }
}

/*
 * Visibility grid for one sighted unit: a square of (2r+1)² cells centred on the eye, stored row
 * by row from the bottom-left. SetRadius sizes the buffers and precomputes each cell's angle, and
 * must run before ProcessCollisions. ProcessCollisions takes per-ray blocking distances and marks
 * each cell visible or hidden in VisibleCells.
 */
using UnityEngine;

namespace Fow
{
    public abstract class FogOfWarShape
    {
        public Vector3 EyePosition;
        public Vector3 Foward;
        public Vector2 Offset;

        private int _diameter;
        private int _size;
        private float _radius;

        public float Radius {
            get { return _radius;}
            private set {
                // A radius of 3.4 rounds to 3, giving a 7-cell diameter and 49 cells.
                _diameter = Mathf.RoundToInt(value) * 2 + 1;
                _size = _diameter * _diameter;
                _radius = value;
            }
        }
        
        public bool[] VisibleCells { get; private set; }
        
        private int[] _cellCollision;
        private int[] _cellAngles;
        private float[] _cellMagnitudes;

        public void SetRadius(float radius) {
            Radius = radius;
            if (VisibleCells == null || VisibleCells.Length != _size) {
                VisibleCells = new bool[_size];
            }
            if (_cellCollision == null || _cellCollision.Length != _size) {
                _cellCollision = new int[_size];
            }
            if (_cellAngles == null || _cellAngles.Length != _size) {
                _cellAngles = new int[_size];
            }
            if (_cellMagnitudes == null || _cellMagnitudes.Length != _size) {
                _cellMagnitudes = new float[_size];
            }
            int size = Mathf.RoundToInt(Radius);

            Vector2 cellVector = Vector2.zero;
            for (int y = -size; y <= size; y++) {
                for (int x = -size; x <= size; x++) {
                    cellVector.x = x;
                    cellVector.y = y;
                    int index = (y + size) * _diameter + x + size;
                    // Angle counterclockwise from up in 0..360: the cross product's z equals x, so
                    // cells right of the eye are mirrored, e.g. (-1,0) gives 90 and (1,0) gives
                    // 270, matching the rotation used when rays are cast.
                    var angle = Vector2.Angle(cellVector, Vector2.up);
                    if (Vector3.Cross(cellVector, Vector2.up).z > 0)
                    {
                        angle = 360 - angle;
                    }
                    _cellAngles[index] = Mathf.RoundToInt(angle);
                }
            }
        }

        public void ProcessCollisions(float[] collisions, Vector2 directionVector, float stepAngle) {
            int size = Mathf.RoundToInt(Radius);
            Vector2 cellVector = Vector2.zero;

            for (int y = -size; y <= size; y++) {
                for (int x = -size; x <= size; x++) {
                    cellVector.x = x;
                    cellVector.y = y;
                    int index = (y + size) * _diameter + x + size;
                    // Zero marks an uncomputed cache entry, so the centre cell's magnitude and
                    // slot 0 are recomputed on each call.
                    if (_cellMagnitudes[index] < 0.1f) {
                        _cellMagnitudes[index] = cellVector.magnitude;
                    }
                    if (_cellCollision[index] < 0.1f) {
                        // Maps the cell to the ray covering its angle, e.g. 90° with a 6° step
                        // gives slot 15; the clamp keeps it inside a 61-entry buffer.
                        _cellCollision[index] = Mathf.Clamp(Mathf.CeilToInt(_cellAngles[index] / stepAngle), 0, 60);
                    }
                    // The eye's cell and its eight neighbours (diagonal about 1.41) are always
                    // visible; cells beyond the rounded radius are always hidden.
                    if (_cellMagnitudes[index] < 1.5f) {
                        VisibleCells[index] = true;
                    }
                    else if (_cellMagnitudes[index] > size) {
                        VisibleCells[index] = false;
                    }
                    else if (collisions[_cellCollision[index]] < _cellMagnitudes[index]) {
                        VisibleCells[index] = false;
                    }
                    else {
                        VisibleCells[index] = true;
                    }
                }
            }
        }
    }
}

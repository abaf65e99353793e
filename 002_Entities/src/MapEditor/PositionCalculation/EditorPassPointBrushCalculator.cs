/*
 * Returns the input as a single point rounded to two decimals, for example (3.14159, 2.71828)
 * becomes (3.14, 2.72). Brush size is fixed at 1, and the same one-element array is reused on
 * every call.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MapEditor.PositionCalculation
{
    public class EditorPassPointBrushCalculator : IEditorBrushCalculator
    {
        private readonly Vector2[] _cache = new Vector2[1];

        public float BrushSize => 1;

        public void SetBrushSize(float newBrushSize) { }

        public IEnumerable<Vector2> CalculatePositions(Vector2 inputPosition)
        {
            _cache[0].x = (float)Math.Round(inputPosition.x, 2);
            _cache[0].y = (float)Math.Round(inputPosition.y, 2);
            return _cache;
        }
    }
}

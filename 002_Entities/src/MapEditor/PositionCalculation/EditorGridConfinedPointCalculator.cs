/*
 * Snaps one point so that an object of the given Size lines up with the grid. Even dimensions
 * centre on whole numbers and odd ones on half numbers. The same one-element array is returned
 * each call and overwritten by the next. For example, Size (2,3) and input (4.6,4.6) give (5,
 * 4.5).
 */
using System.Collections.Generic;
using UnityEngine;

namespace MapEditor.PositionCalculation
{
    public class EditorGridConfinedPointCalculator : IEditorBrushCalculator
    {
        public float BrushSize => 1;

        public Vector2 Size { get; private set; }

        private readonly Vector2[] _cache = new Vector2[1];

        public EditorGridConfinedPointCalculator(Vector2 size)
        {
            Size = size;
        }

        /// <summary>
        /// Brush size has no effect; it is always 1.
        /// </summary>
        public void SetBrushSize(float newBrushSize) { }

        public void SetSize(Vector2 newSize)
        {
            Size = newSize;
        }

        public IEnumerable<Vector2> CalculatePositions(Vector2 inputPosition)
        {
            // Width and height of bounding box are even
            _cache[0].x = (int)Size.x % 2 == 0 ? Mathf.Round(inputPosition.x) : Mathf.Floor(inputPosition.x) + 0.5f;
            // Same rule for y: Round for an even height, Floor plus 0.5 for an odd one.
            _cache[0].y = (int)Size.y % 2 == 0 ? Mathf.Round(inputPosition.y) : Mathf.Floor(inputPosition.y) + 0.5f;
            
            return _cache;
        }
    }
}

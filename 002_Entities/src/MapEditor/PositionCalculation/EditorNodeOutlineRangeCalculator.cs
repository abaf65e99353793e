/*
 * Rounds both corners to whole numbers and returns only the border cells of the rectangle between
 * them, walking from the start toward the end. For example, (0,0) to (2,2) is a 3×3 box without
 * its centre (1,1), which is eight points. A single point gives one point, and a straight line
 * gives every point along it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MapEditor.PositionCalculation
{
    public class EditorNodeOutlineRangeCalculator : IEditorRangeCalculator
    {
        public IEnumerable<Vector2> CalculatePositions(Vector2 startPosition, Vector2 endPosition)
        {
            startPosition = new Vector2(Mathf.Round(startPosition.x), Mathf.Round(startPosition.y));
            endPosition = new Vector2(Mathf.Round(endPosition.x), Mathf.Round(endPosition.y));
            var positions = new List<Vector2>();
            Vector2 diff = endPosition - startPosition;
            int maxWidth = (int)Math.Abs(diff.x);
            int maxHeight = (int)Math.Abs(diff.y);
            for (int widthIndex = 0; widthIndex <= maxWidth; widthIndex++)
            {
                for (int heightIndex = 0; heightIndex <= maxHeight; heightIndex++)
                {
                    // Skips cells on no edge, which keeps only the outline.
                    if (heightIndex != 0 && heightIndex != maxHeight && widthIndex != 0 && widthIndex != maxWidth)
                    {
                        continue;
                    }
                    // The sign of each offset follows the drag direction, so a start to the right
                    // of the end walks leftward.
                    positions.Add(new Vector2(
                        startPosition.x + (startPosition.x < endPosition.x ? widthIndex : -widthIndex),
                        startPosition.y + (startPosition.y < endPosition.y ? heightIndex : -heightIndex)));
                }
            }
            return positions;
        }
    }
}

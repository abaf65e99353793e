/*
 * Lays out a grid of points from the start toward the end, stepping by _spacing on each axis. Both
 * loops are do-while, so the start point is always included. For example, start (0,0), end (2,-1)
 * and spacing (1,1) give x offsets 0,1,2 and y offsets 0,-1, which is six points.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MapEditor.PositionCalculation
{
	public class EditorEquallySpacedRangeCalculator : IEditorRangeCalculator
	{
		private readonly Vector2 _spacing;

		public EditorEquallySpacedRangeCalculator(Vector2 spacing)
		{
			_spacing = spacing;
		}

		public IEnumerable<Vector2> CalculatePositions(Vector2 startPosition, Vector2 endPosition)
		{
			var positions = new List<Vector2>();
			Vector2 diff = endPosition - startPosition;
			// The cast truncates, so a width of 2.7 allows offsets up to 2.
			int maxWidth = (int) Math.Abs(diff.x);
			int maxHeight = (int) Math.Abs(diff.y);

			float currHeight = 0;
			do
			{
				float currWidth = 0;
				do
				{
					positions.Add(new Vector2(startPosition.x + currWidth, startPosition.y + currHeight));
					currWidth += diff.x > 0 ? _spacing.x : -_spacing.x;
				} while (Math.Abs(currWidth) <= maxWidth);
				currHeight += diff.y > 0 ? _spacing.y : -_spacing.y;
			} while (Math.Abs(currHeight) <= maxHeight);
			return positions;
		}
	}
}

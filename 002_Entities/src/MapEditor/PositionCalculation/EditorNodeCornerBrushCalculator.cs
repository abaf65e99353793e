/*
 * Returns the integer lattice points inside a circle of radius BrushSize, centred on the input
 * rounded to whole numbers. Start and end are the same point, so the columns run from ceil(-r) to
 * floor(r). Each column spans the rows within sqrt(r² - dx²). For example, r = 1.5 at (2.3,0.6)
 * centres on (2,1): column dx 0 allows ±1.5 and dx ±1 allows ±1.118, so the result is a 3×3 block
 * from (1,0) to (3,2).
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;

namespace MapEditor.PositionCalculation
{
	public class EditorNodeCornerBrushCalculator : IEditorBrushCalculator
	{
		public float BrushSize { get; private set; }

        public EditorNodeCornerBrushCalculator(float brushSize)
        {
            BrushSize = brushSize;
        }

        public void SetBrushSize(float newBrushSize)
		{
			BrushSize = newBrushSize;
		}

		public IEnumerable<Vector2> CalculatePositions(Vector2 position)
		{
			var output = new List<Vector2>();
			var start = new Vector2(Mathf.Round(position.x), Mathf.Round(position.y));
			var end = start;
			var cellSize = new Vector2(1, 1);

			// A zero or negative size throws instead of producing an empty or invalid range.
			if (BrushSize <= 0)
			{
				throw new AssertionException("radius", "Argument must be positive.");
			}

			int minX = (int)Math.Ceiling((end.x - start.x - BrushSize) / cellSize.x);
			int maxX = (int)Math.Floor((end.x - start.x + BrushSize) / cellSize.x);
			// Holds BrushSize squared, the full radius squared.
			float halfRadiusSquared = BrushSize * BrushSize;
			for (int column = minX; column <= maxX; ++column)
			{
				float columnPos = start.x + column * cellSize.x;
				float columnDist = end.x - columnPos;
				columnDist *= columnDist;
				// This is the half-height of the circle at this column.
				columnDist = (float)Math.Sqrt(halfRadiusSquared - columnDist);

				int minY = (int)Math.Ceiling((end.y - start.y - columnDist) / cellSize.y);
				int maxY = (int)Math.Floor((end.y - start.y + columnDist) / cellSize.y);
				for (int row = minY; row <= maxY; ++row)
				{
					float rowPos = start.y + row * cellSize.y;
					output.Add(new Vector2(columnPos, rowPos));
				}
			}

			return output;
		}
	}
}

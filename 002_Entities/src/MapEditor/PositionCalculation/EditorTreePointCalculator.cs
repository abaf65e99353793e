/*
 * Picks tree positions on a staggered lattice around the input. Columns are 1.1 apart, rows
 * 0.7260001 apart, odd rows shift by half a column and the lattice is offset by (0.2, 0.4). A
 * square of half-side BrushSize, starting at the lattice index nearest its lower corner, is
 * scanned. Only points strictly closer than BrushSize to the input are kept. The lattice formula
 * and spacing match EditorTreeRangeCalculator.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MapEditor.PositionCalculation
{
	public class EditorTreePointCalculator : IEditorBrushCalculator
	{
		public EditorTreePointCalculator(float brushSize)
		{
			BrushSize = brushSize;
		}

		public float BrushSize { get; private set; }

		public void SetBrushSize(float newBrushSize)
		{
			BrushSize = newBrushSize;
		}

		public IEnumerable<Vector2> CalculatePositions(Vector2 inputPosition)
		{
			return GetForestPositions(GetTreeDistribution(), inputPosition);
		}

		private Vector2 GetTreeDistribution()
		{
			return new Vector2(1.1f, 0.7260001f);
		}

		private Vector2 GetTreeVector(Vector2 distribution, int column, int row)
		{
			float x = column * distribution.x + 0.2f;
			float y = row * distribution.y + 0.4f;
			// The C# remainder is -1 for negative odd rows, so those rows shift left by half a
			// column instead of right.
			return new Vector2(x + (row % 2) * (distribution.x / 2f), y);
		}

		private IEnumerable<Vector2> GetForestPositions(Vector2 distribution, Vector2 around)
		{
			var winningTrees = new List<Vector2>();
			var lowerCornerSquare = around - new Vector2(BrushSize, BrushSize);
			var upperCornerSquare = around + new Vector2(BrushSize, BrushSize);

			// Min and Max keep the corners ordered even when BrushSize is negative.
			var lowerCorner = new Vector2(Mathf.Min(lowerCornerSquare.x, upperCornerSquare.x), Mathf.Min(lowerCornerSquare.y, upperCornerSquare.y));
			var upperCorner = new Vector2(Mathf.Max(lowerCornerSquare.x, upperCornerSquare.x), Mathf.Max(lowerCornerSquare.y, upperCornerSquare.y));

			int forestColumn = Mathf.RoundToInt(lowerCorner.x / distribution.x);
			int forestRow = Mathf.RoundToInt(lowerCorner.y / distribution.y);
			// FloorToInt truncates the square's width before dividing by the spacing. With
			// BrushSize 1, the width 2 gives 2/1.1 = 1.82, so two columns; the height gives
			// 2/0.726 = 2.75, so three rows.
			for (int x = 0; x < Mathf.FloorToInt(upperCorner.x - lowerCorner.x) / distribution.x; x++)
			{
				for (int y = 0; y < Mathf.FloorToInt(upperCorner.y - lowerCorner.y) / distribution.y; y++)
				{
					Vector2 positionOnPlane = GetTreeVector(distribution, forestColumn + x, forestRow + y);
					// The strict comparison excludes trees exactly on the radius.
					if ((around - positionOnPlane).magnitude < BrushSize)
					{
						winningTrees.Add(positionOnPlane);
					}
				}
			}
			return winningTrees;
		}
	}
}

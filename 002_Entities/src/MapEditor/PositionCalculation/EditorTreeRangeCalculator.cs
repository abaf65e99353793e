/*
 * Returns every lattice tree position covering the rectangle between two points, with no distance
 * filter. It uses the same staggered lattice as EditorTreePointCalculator. The scan starts at the
 * floored lattice index of the lower corner and uses inclusive bounds. For example, (0,0) to
 * (2.5,1) gives two columns and two rows: (0.2,0.4), (0.75,1.126), (1.3,0.4) and (1.85,1.126).
 */
using System.Collections.Generic;
using UnityEngine;

namespace MapEditor.PositionCalculation
{
	public class EditorTreeRangeCalculator : IEditorRangeCalculator
	{
		private static readonly Vector2 TreeSpacing = new Vector2(1.1f, 0.7260001f);

		public IEnumerable<Vector2> CalculatePositions(Vector2 startPosition, Vector2 endPosition)
		{
			return CalculatePositionsInternal(startPosition, endPosition);
		}

		/// <summary>
		/// Internal static so other code in the assembly can get the list without an instance.
		/// </summary>
		internal static List<Vector2> CalculatePositionsInternal(Vector2 startPosition, Vector2 endPosition)
		{
			var positions = new List<Vector2>();
			var minPos = new Vector2(Mathf.Min(startPosition.x, endPosition.x), Mathf.Min(startPosition.y, endPosition.y));
			var maxPos = new Vector2(Mathf.Max(startPosition.x, endPosition.x), Mathf.Max(startPosition.y, endPosition.y));

			int forestColumn = Mathf.FloorToInt(minPos.x / TreeSpacing.x);
			int forestRow = Mathf.FloorToInt(minPos.y / TreeSpacing.y);

			// The extent is truncated to a whole number and then divided by the spacing, so 2.5
			// wide becomes 2/1.1 = 1.82, which allows x = 0 and 1.
			for (int x = 0; x <= Mathf.FloorToInt(maxPos.x - minPos.x) / TreeSpacing.x; x++)
			{
				for (int y = 0; y <= Mathf.FloorToInt(maxPos.y - minPos.y) / TreeSpacing.y; y++)
				{
					Vector2 positionOnPlane = GetTreeVector(TreeSpacing, forestColumn + x, forestRow + y);
					positions.Add(positionOnPlane);
				}
			}

			return positions;
		}

		private static Vector2 GetTreeVector(Vector2 distribution, int column, int row)
		{
			float x = column * distribution.x + 0.2f;
			float y = row * distribution.y + 0.4f;
			// Odd rows shift by half a column, and negative odd rows shift left because row % 2 is
			// -1 there.
			return new Vector2(x + (row % 2) * (distribution.x / 2f), y);
		}
	}
}

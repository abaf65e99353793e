/*
 * Turns a drag's start and end positions into a sequence of positions.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MapEditor.PositionCalculation
{
	public interface IEditorRangeCalculator 
	{
		IEnumerable<Vector2> CalculatePositions(Vector2 startPosition, Vector2 endPosition);
	}
}

/*
 * Brush calculator: holds a size and expands one input position into a sequence of positions.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MapEditor.PositionCalculation
{
	public interface IEditorBrushCalculator 
	{
		float BrushSize { get; }

		void SetBrushSize(float newBrushSize);
		IEnumerable<Vector2> CalculatePositions(Vector2 inputPosition);
	}
}

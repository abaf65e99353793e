/*
 * Map editor cursor: activated and deactivated, fed mouse moves and drags, exposes its last
 * position, and takes brush and range calculators.
 */
using UnityEngine;
using MapEditor.Tools;
using MapEditor.Cursor;
using MapEditor.PositionCalculation;

namespace MapEditor.Cursor
{
	public interface IEditorCursor
	{
		Vector2 LastPosition { get; }

		void Activate();
		void Deactivate();
		void OnMouseMove(Vector2 position);
		void OnMouseDrag(Vector2 startPosition, Vector2 endPosition);
		void OnMouseDragOver();
		void SetBrushCalculator(IEditorBrushCalculator newRangeCalculator);
		void SetRangeCalculator(IEditorRangeCalculator newRangeCalculator);
	}
}

/*
 * Picks up, moves and deletes map markers, while the owner supplies the actual selection, deletion
 * and drag handling through delegate fields. Built with a marker, it is a one-time move tool: a
 * left click places that marker, and then the tool clears itself through
 * MapEditor.Default.SetTool(null). Built without one, a left click picks a marker through
 * SelectAction; the marker then follows the mouse until the next left click drops it, and the tool
 * goes back to picking. Every position first passes through the brush calculator, and only its
 * first result is used.
 */
using System;
using System.Linq;
using MapEditor.Cursor;
using MapEditor.PositionCalculation;
using UnityEngine;
using MapEditor.Common;

namespace MapEditor.Tools
{
	public class MarkerTool : AEditorTool
	{
		public MapEditorMarker Marker { get; private set; }
		public Func<Vector2, MapEditorMarker> SelectAction;
		public Func<Vector2, bool> DeleteAction;
		public Func<Vector2, bool> MoveAction;
		public Func<short, Vector2, Vector2, bool> DragAction;
		public Func<short, Vector2, Vector2, bool> DragEndedAction;

		private readonly IEditorCursor _cursor;
		private readonly IEditorBrushCalculator _pointCalculator = new EditorPassPointBrushCalculator();
		/// <summary>
		/// Last committed position of the carried marker, used to put it back when a move is
		/// cancelled or the tool is deactivated.
		/// </summary>
		private Vector2 _previousPosition;
		private readonly bool _oneTimeAction;

		public MarkerTool(MapEditorMarker marker, Sprite cursorSprite = null)
		{
			Marker = marker;
			if (marker != null)
			{
				_previousPosition = marker.transform.position;
			}

			// The mode is fixed at construction and does not change when Marker is later cleared
			// or replaced.
			_oneTimeAction = marker != null;

			if (cursorSprite != null)
			{
				_cursor = new SpriteEditorCursor(cursorSprite, Vector2.one);
				_cursor.SetBrushCalculator(_pointCalculator);
			}
		}

		public override string Name => "Marker tool";

		public override void Activate()
		{
			if (Marker == null)
			{
				_cursor?.Activate();
			}
		}

		public override void Deactivate()
		{
			if (Marker != null)
			{
				Marker.transform.position = _previousPosition;
			}

			_cursor?.Deactivate();
		}

		public override void OnMouseMove(Vector2 position)
		{
			if (Marker != null)
			{
				// The carried marker follows the mouse live; nothing is committed until a button
				// is released.
				Marker.transform.position = _pointCalculator.CalculatePositions(position).First();
				MoveAction?.Invoke(position);
			}

			if (Marker == null)
			{
				_cursor?.OnMouseMove(position);
			}
		}

		public override void OnDrag(short button, Vector2 startPosition, Vector2 endPosition)
		{
			// A true return from DragAction means the owner took over the drag, so the cursor is
			// hidden until the drag ends.
			if (DragAction != null && DragAction(button, startPosition, endPosition))
			{
				_cursor?.Deactivate();
			}
		}

		public override void OnDragEnded(short button, Vector2 startPosition, Vector2 endPosition)
		{
			DragEndedAction?.Invoke(button, startPosition, endPosition);

			// The cursor comes back only when no marker is being carried, at the point where the
			// drag ended.
			if (Marker == null)
			{
				_cursor?.Activate();
				_cursor?.OnMouseMove(endPosition);
			}
		}

		public override void OnMouseButtonUp(short button, Vector2 position)
		{
			if (button == 0)
			{
				if (Marker != null)
				{
					Marker.transform.position = _pointCalculator.CalculatePositions(position).First();
					if (_oneTimeAction)
					{
						// The committed position is updated before the tool is cleared, so the
						// restore in Deactivate keeps the marker at its new place.
						_previousPosition = Marker.transform.position;
						MapEditor.Default.SetTool(null);
					}
					else
					{
						// In picking mode, dropping the marker releases it and shows the cursor
						// again for the next pick.
						Marker = null;
						_cursor?.Activate();
					}
				}
				else if (SelectAction != null)
				{
					// SelectAction may return null when nothing is under the point, in which case
					// the tool stays in picking mode.
					Marker = SelectAction(_pointCalculator.CalculatePositions(position).First());

					if (Marker != null)
					{
						_previousPosition = Marker.transform.position;
						_cursor?.Deactivate();
					}
				}
			}
			else if (button == 1)
			{
				if (Marker == null)
				{
					// Right click with nothing carried asks the owner to delete whatever marker is
					// under the point.
					if (DeleteAction != null &&
					    DeleteAction(_pointCalculator.CalculatePositions(position).First()))
					{
						Marker = null;
						_cursor?.Activate();
					}
				}
				else if (_oneTimeAction)
				{
					MapEditor.Default.SetTool(null);
				}
				else
				{
					// Right click while carrying cancels the move: the marker returns to its
					// committed position and is released.
					Marker.transform.position = _previousPosition;
					Marker = null;
					_cursor?.Activate();
				}
			}
		}
	}
}

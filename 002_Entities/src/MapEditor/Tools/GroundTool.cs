/*
 * Paints ground tiles at each position the corner brush calculator yields, on both a click release
 * and every drag step. Mouse button 0 paints the tool's tile type, and any other button paints the
 * default type. Each painted point also has its decoration rerolled and its nodes updated on
 * Map.Default's ground map. The cursor exists only when a sprite is given, so every cursor call is
 * null-conditional.
 */
using System;
using MapEditor.Cursor;
using MapEditor.PositionCalculation;
using Maps;
using UnityEngine;

namespace MapEditor.Tools
{
	public class GroundTool : AEditorTool, IBrushEditorTool
	{
		/// <summary>
		/// Invoked only while LeftCommand is held; it passes the tool along so the handler can act
		/// on it, for example through SetBrushSize.
		/// </summary>
		public Action<Vector2, IBrushEditorTool> ScrollAction;

		private readonly string _name;
		private readonly IEditorCursor _cursor;
		private readonly EditorNodeCornerBrushCalculator _pointCalculator = new EditorNodeCornerBrushCalculator(1f);
		private readonly int _tileType;
		private readonly int _defaultTileType;

		public GroundTool(string name, int tileType, int defaultTileType, Sprite cursorSprite, Vector2 scale)
		{
			_name = name;
			this._tileType = tileType;
			this._defaultTileType = defaultTileType;
			// Without a sprite there is no cursor, and the cursor calls are then skipped.
			if (cursorSprite != null)
			{
				_cursor = new SpriteEditorCursor(cursorSprite, scale);
				_cursor.SetBrushCalculator(_pointCalculator);
			}
		}

		public override string Name => _name;

		public float BrushSize => _pointCalculator.BrushSize;

		public override void Activate()
		{
			_cursor?.Activate();
		}

		public override void Deactivate()
		{
			_cursor?.Deactivate();
		}

		public void SetBrushSize(float newBrushSize)
		{
			_pointCalculator.SetBrushSize(newBrushSize);
			// Replays the last cursor position so the cursor redraws at the new brush size without
			// waiting for the mouse to move.
			_cursor?.OnMouseMove(_cursor.LastPosition);
		}

		public override void OnScroll(Vector2 scrollDelta)
		{
			if (ScrollAction != null && Input.GetKey(KeyCode.LeftCommand))
				ScrollAction(scrollDelta, this);
		}

		public override void OnMouseMove(Vector2 position)
		{
			_cursor?.OnMouseMove(position);
		}

		public override void OnMouseButtonUp(short button, Vector2 position)
		{
			foreach (Vector2 point in _pointCalculator.CalculatePositions(position))
			{
				// Button 0 paints the chosen type; any other button, for example 1, paints the
				// default type back.
				ChangeDotOnPosition(point, button == 0 ? _tileType : _defaultTileType);
			}
		}

		public override void OnDrag(short button, Vector2 startPosition, Vector2 endPosition)
		{
			_cursor?.OnMouseMove(endPosition);

			foreach (Vector2 point in _pointCalculator.CalculatePositions(endPosition))
			{
				ChangeDotOnPosition(point, button == 0 ? _tileType : _defaultTileType);
			}
		}

		private void ChangeDotOnPosition(Vector2 place, int number)
		{
			Map.Default.GroundMutableMap.Set(place, number);
			// Gives a roughly 1 in 100 chance of decoration 1; otherwise the decoration is reset
			// to 0, so repainting clears most decorations.
			Map.Default.GroundMutableMap.Decorate(place, UnityEngine.Random.Range(0f,1f)<0.01f ? 1 : 0);
			Map.Default.GroundMutableMap.UpdateNodesAtPosition(place, null);
		}
	}
}

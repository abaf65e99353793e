using UnityEngine;

namespace MapEditor
{
	/// <summary>
	/// Interface common fo all classes registering on the MapEditorEventSystem.
	/// </summary>
	public interface IMapEditorEventHandler
	{
		/// <summary>
		/// Button is the mouse button index; OnDrag fires during the drag and OnDragEnded once at
		/// release.
		/// </summary>
		void OnMouseMove(Vector2 position);
		void OnMouseButtonUp(short button, Vector2 position);
		void OnDrag(short button, Vector2 startPosition, Vector2 endPosition);
		void OnDragEnded(short button, Vector2 startPosition, Vector2 endPosition);
		/// <summary>
		/// Scroll delta as given by the mouse wheel.
		/// </summary>
		void OnScroll(Vector2 scrollDelta);
		void OnKeyDown(KeyCode keyCode);
	}
}

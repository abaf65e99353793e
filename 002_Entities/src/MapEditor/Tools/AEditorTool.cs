/*
 * Base for editor tools that are plain objects. Every input handler is an empty virtual, so a
 * subclass overrides only the events it needs, and Name is the one abstract member.
 */
using UnityEngine;

namespace MapEditor.Tools
{
	public abstract class AEditorTool : IEditorTool, IMapEditorEventHandler
	{
		public abstract string Name { get; }

		public virtual void Activate()
		{
		}

		public virtual void Deactivate()
		{
		}

		public virtual void OnMouseMove(Vector2 position)
		{
		}

		public virtual void OnMouseButtonUp(short button, Vector2 position)
		{
		}

		/// <summary>
		/// Drags are allowed unless a subclass overrides this and returns false.
		/// </summary>
		public virtual bool CanStartDrag(short button, Vector2 startPosition, Vector2 endPosition)
		{
			return true;
		}

		public virtual void OnDrag(short button, Vector2 startPosition, Vector2 endPosition)
		{
		}

		public virtual void OnDragEnded(short button, Vector2 startPosition, Vector2 endPosition)
		{
		}

		public virtual void OnScroll(Vector2 scrollDelta)
		{
		}

		public virtual void OnKeyDown(KeyCode keyCode)
		{
		}
	}
}

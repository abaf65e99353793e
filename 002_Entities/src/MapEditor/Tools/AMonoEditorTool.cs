/*
 * Base for editor tools that live as MonoBehaviours in the scene, with the same empty virtual
 * input handlers as the plain-object base.
 */
using UnityEngine;

namespace MapEditor.Tools
{
	public abstract class AMonoEditorTool : MonoBehaviour, IEditorTool, IMapEditorEventHandler
	{
		/// <summary>
		/// Uses the GameObject's name, so renaming the object in the scene renames the tool.
		/// </summary>
		public string Name => name;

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

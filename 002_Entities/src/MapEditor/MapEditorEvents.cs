/*
 * Polls Unity mouse and keyboard input once per frame in LateUpdate and forwards it as editor
 * events to MapEditor.Default. A press outside the UI records the button, its world-space start
 * point and the unscaled time. While the cursor moves, it reports a drag once more than
 * MinDragTime has passed since that press, and a plain move otherwise. On release it ends the drag
 * if the time and distance thresholds are met, or else reports a button-up unless the cursor is
 * over UI, and then clears the drag state.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;

namespace MapEditor
{
	public class MapEditorEvents : MonoBehaviour
	{
		/// <summary>
		/// Seconds of unscaled time a button must be held before movement counts as a drag, so a
		/// quick click with a slight twitch stays a click.
		/// </summary>
		private const float MinDragTime = 0.05f;

		/// <summary>
		/// -1 means no tracked press; otherwise it holds the pressed mouse button, 0, 1 or 2.
		/// </summary>
		private short _dragButton = -1;
		private Vector2 _dragStart;
		private Vector2 _lastReportedMousePosition = Vector2.zero;
		private float _dragTime;

		/// <summary>
		/// Only these keys are forwarded to the editor.
		/// </summary>
		private readonly List<KeyCode> _editorKeys = new List<KeyCode> {KeyCode.Q, KeyCode.E, KeyCode.R, KeyCode.F, KeyCode.Escape};

		public void LateUpdate()
		{
			if (Input.GetMouseButtonDown(0))
			{
				OnMouseButtonDown(0);
			}

			if (Input.GetMouseButtonDown(1))
			{
				OnMouseButtonDown(1);
			}

			if (Input.GetMouseButtonDown(2))
			{
				OnMouseButtonDown(2);
			}

			if (Input.GetMouseButtonUp(0))
			{
				OnMouseButtonUp(0);
			}

			if (Input.GetMouseButtonUp(1))
			{
				OnMouseButtonUp(1);
			}

			if (Input.GetMouseButtonUp(2))
			{
				OnMouseButtonUp(2);
			}

			if (Input.mouseScrollDelta != Vector2.zero)
			{
				OnMouseScroll(Input.mouseScrollDelta);
			}

			// anyKeyDown skips the list scan on frames with no new press; if several listed keys
			// go down in one frame, only the first in list order is forwarded.
			if (Input.anyKeyDown && _editorKeys.Any(Input.GetKeyDown))
			{
				OnKeyDown(_editorKeys.First(Input.GetKeyDown));
			}

			// Mouse Moved
			if (Mathf.Abs(Vector2.Distance(_lastReportedMousePosition, Input.mousePosition)) > 0.1f)
			{
				// The stored position is in screen pixels and changes only after more than 0.1
				// pixels of movement, so a resting cursor sends no events.
				_lastReportedMousePosition = Input.mousePosition;

				// Example: after a press at t=1.00, a move at t=1.03 is reported as a plain move
				// and a move at t=1.06 as a drag.
				if (_dragButton != -1 && Time.unscaledTime - _dragTime > MinDragTime)
				{
					OnMouseDrag();
				}
				else
				{
					OnMouseMove();
				}
			}
		}

		private void OnKeyDown(KeyCode keyCode)
		{
			MapEditor.Default.OnKeyDown(keyCode);
		}

		private void OnMouseScroll(Vector2 scrollDelta)
		{
			MapEditor.Default.OnScroll(scrollDelta);
		}

		private void OnMouseButtonDown(short button)
		{
			// A press over UI leaves _dragButton at -1, so later movement is reported as plain
			// moves and the release cannot end a drag.
			if (IsCursorOverUserInterface())
			{
				return;
			}

			_dragButton = button;
			_dragStart = GetMousePosition();
			_dragTime = Time.unscaledTime;
		}

		private void OnMouseDrag()
		{
			MapEditor.Default.OnDrag(_dragButton, _dragStart, GetMousePosition());
		}

		private void OnMouseMove()
		{
			MapEditor.Default.OnMouseMove(GetMousePosition());
		}

		private void OnMouseButtonUp(short button)
		{
			Vector2 mousePosition = GetMousePosition();

			// A drag ends only if a press was recorded, it was held longer than MinDragTime, and
			// the cursor moved more than 0.1 world units from the start; any other release is a
			// click, which is dropped when the cursor is over UI.
			if (_dragButton != -1 &&
			    Time.unscaledTime - _dragTime > MinDragTime &&
			    Vector2.Distance(_dragStart, mousePosition) > 0.1f)
			{
				MapEditor.Default.OnDragEnded(_dragButton, _dragStart, mousePosition);
			}
			else if (!IsCursorOverUserInterface())
			{
				MapEditor.Default.OnMouseButtonUp(button, mousePosition);
			}

			// The reset runs on every release, so the next press starts from a clean state.
			_dragStart = Vector2.zero;
			_dragButton = -1;
		}

		private static bool IsCursorOverUserInterface()
		{
			// Raycasts against every event-system raycaster at the current screen position; any
			// hit at all counts as being over UI.
			PointerEventData pointerEventData = new PointerEventData(EventSystem.current) {position = Input.mousePosition};
			List<RaycastResult> results = new List<RaycastResult>();
			EventSystem.current.RaycastAll(pointerEventData, results);

			return results.Count > 0;
		}

		private static Vector2 GetMousePosition()
		{
			// ScreenToWorldPoint returns a Vector3, and the conversion to Vector2 keeps x and y
			// and drops z.
			return EditorCamera.Default.Camera.ScreenToWorldPoint(Input.mousePosition);
		}
	}
}

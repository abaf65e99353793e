/*
 * Editor tool that receives map editor events and has a name, activation, and approval for
 * starting a drag.
 */
using UnityEngine;

namespace MapEditor.Tools
{
	public interface IEditorTool : IMapEditorEventHandler
	{
        string Name { get; }

        void Activate();
        void Deactivate();
        bool CanStartDrag(short button, Vector2 startPosition, Vector2 endPosition);
    }
}

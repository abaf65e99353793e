/*
 * Editor tool with a brush size that can be read and set.
 */
using UnityEngine;

namespace MapEditor.Tools
{
    public interface IBrushEditorTool : IEditorTool
    {
        float BrushSize { get; }
        void SetBrushSize(float newBrushSize);
    }
}

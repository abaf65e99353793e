/*
 * Editor GUI entry: a name, a type and parameters, plus a callback receiving the selected element
 * and a value.
 */
using System;

namespace MapEditor.Components.SelectedEditor.Handlers
{
    public interface IGuiItem
    {
        string Name { get; }
        
        Action<ASelectedElement, object> ValueChangeAction { get; }
        
        object[] ValueParameters { get; }

        Type Type { get; }
    }
}

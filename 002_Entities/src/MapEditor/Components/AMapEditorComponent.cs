/*
 * Base for map editor panels, with empty virtual activation and deactivation hooks that subclasses
 * may override.
 */
using JetBrains.Annotations;
using UnityEngine;

namespace MapEditor.Components
{
    public abstract class AMapEditorComponent: MonoBehaviour
    {
        protected AMapEditorComponent()
        {
        }
        
        public virtual void OnActivated()
        {
        }

        public virtual void OnDeactivated() 
        {
            
        }
    }
}

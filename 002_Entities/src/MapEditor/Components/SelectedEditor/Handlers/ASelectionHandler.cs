/*
 * Base for editor handlers that check whether they fit a selected map component, build
 * descriptions of the GUI items to show for it, give a title and undo the selection on Deactivate.
 * By default any drag may start and does nothing. ShowSelection and HideSelection select or
 * deselect a Selectable on the object and skip null objects or objects without one.
 * SelectionHandlerGuiItem describes one GUI element: its type, label, callback and parameters,
 * with Type taken from T.
 */
using System;
using System.Collections.Generic;
using Entities.Components;
using UnityEngine;

namespace MapEditor.Components.SelectedEditor.Handlers {
    public abstract class ASelectionHandler {
        public abstract bool CanHandleComponent(Component component);

        public abstract List<IGuiItem> InitWithComponent(Component component);

        public abstract string GetTitle();

        public abstract void Deactivate();

        public virtual bool CanStartDrag(short button, Vector2 startPosition, Vector2 endPosition) {
            return true;
        }

        public virtual void OnDrag(short button, Vector2 startPosition, Vector2 endPosition) {
        }

        protected static void ShowSelection(GameObject selectedGameObject) {
            if (selectedGameObject == null) {
                return;
            }

            var selectable = selectedGameObject.GetComponent<Selectable>();

            if (selectable != null) {
                selectable.Select();
            }
        }

        protected static void HideSelection(GameObject selectedGameObject) {
            if (selectedGameObject == null) {
                return;
            }

            var selectable = selectedGameObject.GetComponent<Selectable>();

            if (selectable != null) {
                selectable.Deselect();
            }
        }
    }

    public struct SelectionHandlerGuiItem<T> : IGuiItem
        where T : ASelectedElement {
        private SelectionHandlerGuiItem(Type type, string name,
            Action<T, object> valueChangeAction, params object[] valueParameters) : this() {
            Type = type;
            Name = name;
            // Wraps the typed callback so a caller holding the base element type can invoke it,
            // casting the element back to T.
            ValueChangeAction = (element, value) => { valueChangeAction((T) element, value); };
            ValueParameters = valueParameters;
        }

        public string Name { get; private set; }
        public Action<ASelectedElement, object> ValueChangeAction { get; private set; }
        public object[] ValueParameters { get; private set; }
        public Type Type { get; private set; }

        public static SelectionHandlerGuiItem<T> Create(string name, Action<T, object> valueChangeAction,
            params object[] valueParameters) {
            return new SelectionHandlerGuiItem<T>(typeof(T), name, valueChangeAction, valueParameters);
        }
    }
}

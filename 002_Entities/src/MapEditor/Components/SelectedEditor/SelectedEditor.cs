/*
 * Shows an editable property list for the selected map object by handing it to the first selection
 * handler that accepts its component. SelectComponent or InitList clears the UI container, picks a
 * handler, asks it for GUI item descriptions and instantiates one prefab per item. Drag input then
 * goes to that same handler until another selection or deactivation replaces it. SelectComponent
 * and OnDeactivated deactivate the current handler before dropping it.
 */
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using MapEditor.Components.SelectedEditor.Handlers;
using MapEditor.PositionCalculation;
using UnityEngine;
using UnityEngine.UI;

namespace MapEditor.Components.SelectedEditor
{
    public class SelectedEditor : AMapEditorComponent
    {
        [SerializeField] private Text _titleText;
        [SerializeField] private Transform _uiContainer;
        [SerializeField] private List<GameObject> _elementsPrefabs = new List<GameObject>();

        private ASelectionHandler _handler;
        /// <summary>
        /// Replaced only when SelectComponent receives a non-empty array whose first entry is not
        /// this editor; otherwise the earlier list is kept.
        /// </summary>
        public readonly List<AMapEditorComponent> HiddenEditors = new List<AMapEditorComponent>();

        /// <summary>
        /// Tried in this order, and the first whose CanHandleComponent accepts wins, so an earlier
        /// handler takes precedence when several accept the same component.
        /// </summary>
        private readonly List<ASelectionHandler> _selectionHandlers = new List<ASelectionHandler>()
        {
            new BuildingSelectionHandler(),
            new UnitSelectionHandler(),
            new CreepCampSelectionHandler(),
            new MarkerSelectionHandler(),
            new TreeSelectionHandler(),
            new PlaceableSelectionHandler()
        };

        public override void OnDeactivated()
        {
            base.OnDeactivated();
            if(_handler != null)
                _handler.Deactivate();

            _handler = null;
            InitList(null);
        }

        public void InitList(Component component)
        {
            // Children are destroyed from the end. DetachChildren follows because Destroy only
            // takes effect at the end of the frame, and detaching leaves the container empty for
            // the new items in this frame.
            var childCount = _uiContainer.childCount;
            for (int index = childCount - 1; index >= 0; index--)
            {
                Destroy(_uiContainer.GetChild(index).gameObject);
            }
            _uiContainer.DetachChildren();

            // A null component only clears the list and leaves no handler.
            if (component == null)
                return;

            _handler = _selectionHandlers.FirstOrDefault(h => h.CanHandleComponent(component));

            if (_handler == null)
                return;

            var guiItems = _handler.InitWithComponent(component);

            _titleText.text = _handler.GetTitle();

            RefreshGuiItems(guiItems);
        }

        public bool CanSelectComponent(Component component)
        {
            return _selectionHandlers.Any(h => h.CanHandleComponent(component));
        }

        public void SelectComponent(Component component, AMapEditorComponent[] hiddenEditors)
        {
            if (_handler != null)
            {
                _handler.Deactivate();
            }

            _handler = null;

            if (hiddenEditors != null && hiddenEditors.Length > 0 && hiddenEditors[0] != this)
            {
                HiddenEditors.Clear();
                HiddenEditors.AddRange(hiddenEditors);
            }

            InitList(component);
        }

        /// <summary>
        /// With no handler any drag may start; otherwise the handler decides.
        /// </summary>
        public bool CanStartDrag(short button, Vector2 startPosition, Vector2 endPosition)
        {
            return _handler == null || _handler.CanStartDrag(button, startPosition, endPosition);
        }
        
        public void OnDrag(short button, Vector2 startPosition, Vector2 endPosition)
        {
            if (_handler == null)
                return;

            _handler.OnDrag(button, startPosition, endPosition);
        }
        
        private void RefreshGuiItems(IEnumerable<IGuiItem> guiItems)
        {
            foreach (var guiItem in guiItems)
            {
                // Uses the first prefab carrying a component of the item's Type; an item with no
                // matching prefab gets no UI.
                var prefab = _elementsPrefabs.FirstOrDefault(p => p.GetComponent(guiItem.Type) != null);

                if (prefab == null)
                    continue;

                var instantiatedObject = Instantiate(prefab);
                var guiElement = instantiatedObject.GetComponent<ASelectedElement>();
                guiElement.transform.SetParent(_uiContainer);
                // SetParent keeps world scale by default, so local scale is reset to match the
                // container.
                guiElement.transform.localScale = Vector3.one;
                guiElement.InitWithName(guiItem.Name, guiItem.ValueChangeAction, guiItem.ValueParameters);
            }
        }
    }

    /// <summary>
    /// Empty ASelectedElement subclass, available as a component type that RefreshGuiItems can
    /// match a prefab by.
    /// </summary>
    public class TextElement: ASelectedElement { }
}

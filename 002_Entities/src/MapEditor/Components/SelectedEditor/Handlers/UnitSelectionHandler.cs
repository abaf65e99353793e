/*
 * Extends the placeable handler for units, keeping its gray tint, Rotate button and drag rules,
 * and adds a drop-item list stored in the unit's ItemContainer. Adding an item finds or creates
 * the container and appends the item prefab; each stored item gets a removable row. Both paths
 * re-select the unit so the panel is rebuilt.
 */
using System.Collections.Generic;
using System.Linq;
using Assemblies.Common.Enums;
using Entities.Units;
using MapEditor.Components.ObjectsEditor;
using Objects;
using UnityEngine;

namespace MapEditor.Components.SelectedEditor.Handlers
{
    public class UnitSelectionHandler : PlaceableSelectionHandler
    {
        private Unit _unit;
        private ItemContainer _itemContainer;

        public override bool CanHandleComponent(Component component)
        {
            return component is Unit;
        }

        public override List<IGuiItem> InitWithComponent(Component component)
        {
            _unit = (Unit) component;
            // The base call stores the placeable and tints it, so the Rotate button comes first in
            // the list.
            var guiItems = base.InitWithComponent(component);

            // items
            guiItems.Add(SelectionHandlerGuiItem<TextElement>.Create("Drops items", null));
            guiItems.Add(SelectionHandlerGuiItem<DropDownElement>.Create("Add",
                (guiElement, o) =>
                {
                    var index = (int) o;
                    if (index != 0) // 0 is "Choose"
                    {
                        // The container is looked up on the unit, and added only when it is still
                        // missing, so the first pick creates it.
                        if (_itemContainer == null)
                        {
                            _itemContainer = _unit.GetComponent<ItemContainer>();
                        }

                        if (_itemContainer == null)
                        {
                            _itemContainer = _unit.gameObject.AddComponent<ItemContainer>();
                        }

                        // The container stores the item's prefab, not its config.
                        _itemContainer.Content.Add(ItemEditor.Default.AllItems[index - 1].ItemPrefab);
                        guiElement.SetValue(0);
                        MapEditor.Default.SelectedComponent(_unit);
                    }
                }, new[] {"Choose"}.Concat(ItemEditor.Default.AllItems.Select(i => i.GetLabel())), 0));
            
            // Also sets the field the add callback relies on, so a unit that already has a
            // container reuses it.
            _itemContainer = component.GetComponent<ItemContainer>();
            if (_itemContainer != null)
            {
                foreach (var item in _itemContainer.Content)
                {
                    // Each row's label and icon come from the Ability of the prefab's Pickable
                    // component.
                    var itemConfig = item.GetComponent<Placeables.Components.Pickable>().Ability;
                    guiItems.Add(SelectionHandlerGuiItem<IconNameButtonElement>.Create(itemConfig.GetLabel(),
                        (guiElement, name) =>
                        {
                            // The clicked value is compared as a string with each item's label, so
                            // every entry sharing that label is removed at once.
                            _itemContainer.Content.RemoveAll(i => i.GetComponent<Placeables.Components.Pickable>().Ability.GetLabel() == (string) name);
                            MapEditor.Default.SelectedComponent(_unit);
                        }, itemConfig.IconConfig.GetSprite(default(Race)), "X"));
                }
            }

            return guiItems;
        }
    }
}

/*
 * Edits a selected Building. Init records the building, sizes the grid point calculator to its
 * footprint and highlights it. It then builds a gold capacity input for extractive buildings and,
 * for shops, a header, an add dropdown and one remove button per item. Adding or removing an item
 * selects the building again through MapEditor.Default.SelectedComponent, which rebuilds this
 * list. A left-button drag near the building moves it to a grid-snapped position.
 */
using System.Collections.Generic;
using System.Linq;
using Entities.Buildings;
using Entities.Buildings.Neutral;
using MapEditor.Components.ObjectsEditor;
using MapEditor.PositionCalculation;
using Placeables;
using UnityEngine;

namespace MapEditor.Components.SelectedEditor.Handlers {
    public class BuildingSelectionHandler : ASelectionHandler {
        private Building _building;

        private readonly EditorGridConfinedPointCalculator _pointCalculator =
            new EditorGridConfinedPointCalculator(Vector2.one);

        public override string GetTitle() {
            return _building.Name;
        }

        public override bool CanHandleComponent(Component component) {
            return component is Building;
        }

        public override List<IGuiItem> InitWithComponent(Component component) {
            _building = (Building) component;
            // The calculator starts at a one-unit size and takes the real footprint here, before
            // drag math uses it.
            _pointCalculator.SetSize(_building.GetComponent<GridConfined>().Size.GetSize());
            ShowSelection(_building.gameObject);

            var guiItems = new List<IGuiItem>();

            var buildingGoldMines = _building.GetComponent<Supplies.Extractive>();

            if (buildingGoldMines != null) {
                guiItems.Add(
                    SelectionHandlerGuiItem<InputElement>.Create("gold",
                        (guiElement, o) => {
                            int value = 0;
                            // Text that does not parse as an integer is ignored and the capacity
                            // stays the same.
                            if (int.TryParse((string) o, out value)) {
                                buildingGoldMines.SetCapacity(value);
                            }
                        }, buildingGoldMines.Capacity + string.Empty)
                );
            }


            if (_building is Shop shop) {
                guiItems.Add(SelectionHandlerGuiItem<TextElement>.Create("Shop items", null));
                guiItems.Add(SelectionHandlerGuiItem<DropDownElement>.Create("Add",
                    (guiElement, o) => {
                        // Adding works only while Count is 11 or less, so a shop holds at most 12
                        // items.
                        if (shop.Items.Count > 11) {
                            return;
                        }

                        var value = (int) o;
                        // 0 - Empty
                        if (value != 0) {
                            // Option 0 is "Choose", so dropdown value 3 selects
                            // AllItemProducts[2].
                            shop.Items.Add(ItemEditor.Default.AllItemProducts[value - 1]);
                            // Resets the dropdown to "Choose" so the same product can be added
                            // again.
                            guiElement.SetValue(0);

                            MapEditor.Default.SelectedComponent(_building);
                        }
                    },
                    new List<string>() {"Choose"}
                        .Concat(ItemEditor.Default.AllItemProducts.Select(i => i.Product.Label)), 0));
                foreach (var item in shop.Items) {
                    guiItems.Add(
                        SelectionHandlerGuiItem<IconNameButtonElement>.Create(item.Product.Label,
                            (guiElement, value) => {
                                // Casts the reported value to ShopItem, removes it and selects the
                                // building again so its button disappears.
                                shop.Items.Remove(value as global::Configuration.Entities.ShopItem);
                                MapEditor.Default.SelectedComponent(_building);
                            },
                            item.Product.IconConfig.GetSprite(), "X", item));
                }
            }

            return guiItems;
        }


        public override void Deactivate() {
            HideSelection(_building.gameObject);
        }

        public override bool CanStartDrag(short button, Vector2 startPosition, Vector2 endPosition) {
            // Dragging needs the left button and an end point just inside half the footprint
            // width: with Size.x of 4 the limit is about 1.99.
            return button == 0 &&
                   Vector2.Distance(_building.transform.position, endPosition) < _pointCalculator.Size.x / 2.01;
        }

        public override void OnDrag(short button, Vector2 startPosition, Vector2 endPosition) {
            if (button != 0) {
                return;
            }

            // The first calculated position is the grid-snapped spot nearest the cursor.
            _building.transform.position = _pointCalculator.CalculatePositions(endPosition).First();
            _building.UpdateSortingOrder();
        }
    }
}

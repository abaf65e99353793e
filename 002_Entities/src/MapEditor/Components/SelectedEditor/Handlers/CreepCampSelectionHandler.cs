/*
 * Builds the inspector panel for a selected creep camp and lets the user drag the camp's marker.
 * InitWithComponent caches the camp and its MapEditorMarker, tints the marker white and returns
 * GUI items whose callbacks edit the camp's formation, direction, distance, respawn interval,
 * spawn list and two drop lists. Per-entry rows are only built during InitWithComponent, so every
 * callback that adds or removes an entry calls MapEditor.Default.SelectedComponent with the camp
 * afterwards, and callbacks that change the spawn layout call CampEditor.RedrawSpawns. Deactivate
 * restores the marker color saved at init, so InitWithComponent must run before it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assemblies.Common;
using Assemblies.Common.Enums;
using Configuration.Product;
using EventManagement.Data;
using Inventory.Configs;
using MapEditor.Common;
using MapEditor.Components.CampEditor;
using MapEditor.Components.ObjectsEditor;
using MapEditor.Components.PlayerEditor;
using MapEditor.Components.WaypointEditor;
using MapEditor.PositionCalculation;
using Objects;
using UnityEngine;

namespace MapEditor.Components.SelectedEditor.Handlers
{
    public class CreepCampSelectionHandler : ASelectionHandler
    {
        /// <summary>
        /// Maps a pointer position to candidate positions; OnDrag only uses the first one.
        /// </summary>
        private readonly IEditorBrushCalculator _pointCalculator = new EditorPassPointBrushCalculator();
        private MapEditorMarker _marker;
        private CampSpawner _camp;
        /// <summary>
        /// Marker color captured in InitWithComponent and put back in Deactivate.
        /// </summary>
        private Color _originalColor;

        public override string GetTitle()
        {
            return "Creep camp";
        }

        public override bool CanHandleComponent(Component component)
        {
            return component is CampSpawner;
        }

        public override List<IGuiItem> InitWithComponent(Component component)
        {
            // The cast relies on CanHandleComponent having accepted the component, and the marker
            // is expected on the same GameObject.
            _camp = (CampSpawner) component;
            _marker = component.GetComponent<MapEditorMarker>();

            // Saved before the white highlight overwrites it; otherwise Deactivate could not
            // restore it.
            _originalColor = _marker.Color;
            _marker.SetColor(Color.white);
            ShowSelection(_marker.gameObject);

            var guiItems = new List<IGuiItem>();
            // Captured by the dropdown callback, so a dropdown index maps straight into enum
            // declaration order: index 0 selects the first CampSpawnerFormation value.
            var formationValues = (CampSpawnerFormation[]) Enum.GetValues(typeof(CampSpawnerFormation));
            // The initial selection is the current formation's position in formationValues, found
            // with Array.IndexOf.
            guiItems.Add(SelectionHandlerGuiItem<DropDownElement>.Create("Formation",
                (guiElement, o) =>
                {
                    var index = (int) o;
                    // Indices outside the enum range are ignored, leaving the formation unchanged.
                    if (index >= 0 && index < formationValues.Length)
                    {
                        _camp.SetFormation(formationValues[index]);
                        CampEditor.CampEditor.RedrawSpawns(_camp);
                    }
                }, formationValues.Select(e => e.ToString()), Array.IndexOf(formationValues, _camp.Formation)));

            guiItems.Add(SelectionHandlerGuiItem<ButtonElement>.Create("Rotate",
                (guiElement, o) =>
                {
                    // The flag picks Previous over Next, so the one button cycles the camp
                    // direction both ways; LeftShift is also handed to the button element.
                    if ((bool) o)
                        _camp.SetDirection(_camp.Direction.Previous(true));
                    else
                        _camp.SetDirection(_camp.Direction.Next(true));
                    CampEditor.CampEditor.RedrawSpawns(_camp);
                }, KeyCode.LeftShift));

            guiItems.Add(SelectionHandlerGuiItem<InputElement>.Create("Distance",
                (guiElement, o) =>
                {
                    if (float.TryParse((string) o, out var value))
                    {
                        // Input is clamped to 0.5–10, and the field is rewritten with the stored
                        // value: typing 25 stores 10 and the field shows 10.
                        _camp.SetDistance(Mathf.Clamp(value, .5f, 10f));
                        guiElement.SetInput(_camp.Distance + string.Empty);
                    }

                    // Runs even when parsing fails, so unparsable text still redraws with the
                    // unchanged distance.
                    CampEditor.CampEditor.RedrawSpawns(_camp);
                }, _camp.Distance + string.Empty));

            guiItems.Add(SelectionHandlerGuiItem<InputElement>.Create("Respawn interval",
                (guiElement, o) =>
                {
                    // Any integer is accepted with no range check; text that is not an integer is
                    // ignored.
                    if (int.TryParse((string) o, out var value))
                    {
                        _camp.SetRespawnInterval(value);
                    }
                }, _camp.RespawnInterval + string.Empty));

            // creeps
            guiItems.Add(SelectionHandlerGuiItem<TextElement>.Create("Creeps", null));
            guiItems.Add(SelectionHandlerGuiItem<DropDownElement>.Create("Add",
                (guiElement, o) =>
                {
                    var index = (int) o;
                    // The list shows "Choose" first, so unit i sits at index i+1: index 3 adds
                    // AllUnits[2].
                    if (index != 0) // 0 is "Choose"
                    {
                        // New spawns are always given the Player on the second child of the
                        // players container.
                        var player = MapEditor.Default.PlayersContainer.GetChild(1).GetComponent<Player>();
                        _camp.Spawns.Add(CreateUnitFlowData(CampEditor.CampEditor.Default.AllUnits[index - 1], player, _marker.transform));
                        // Resetting to the placeholder lets the same unit be picked again right
                        // away.
                        guiElement.SetValue(0);
                        MapEditor.Default.SelectedComponent(_camp);
                        CampEditor.CampEditor.RedrawSpawns(_camp);
                    }
                }, new[] {"Choose"}.Concat(CampEditor.CampEditor.Default.AllUnits.Select(i => i.Label)), 0));
            // One removable row per spawn; the UnitFlowData is passed as the row's value so the
            // click callback gets that exact spawn back.
            foreach (var unitFlowData in _camp.Spawns)
            {
                var productConfig = unitFlowData.UnitProduct;
                guiItems.Add(SelectionHandlerGuiItem<IconNameButtonElement>.Create(productConfig.Label,
                    (guiElement, value) =>
                    {
                        if (value is UnitFlowData flow)
                        {
                            _camp.Spawns.Remove(flow);
                            // The spawn's GameObject is destroyed as well as unlisted, since
                            // CreateUnitFlowData made it a child of the marker.
                            UnityEngine.Object.Destroy(flow.gameObject);
                            CampEditor.CampEditor.RedrawSpawns(_camp);
                        }

                        // Re-selects even when the value is not a UnitFlowData, so the panel is
                        // rebuilt either way.
                        MapEditor.Default.SelectedComponent(_camp);
                    }, productConfig.IconConfig.GetSprite(default(Race)), "X", unitFlowData));
            }

            // items
            guiItems.Add(SelectionHandlerGuiItem<TextElement>.Create("Always drops items", null));
            guiItems.Add(SelectionHandlerGuiItem<DropDownElement>.Create("Add",
                (guiElement, o) =>
                {
                    var index = (int) o;
                    if (index != 0) // 0 is "Choose"
                    {
                        // Same one-based offset as the unit list; the chosen item is added each
                        // time it is picked.
                        _camp.DropList.Add(ItemEditor.Default.AllItems[index - 1]);
                        guiElement.SetValue(0);
                        MapEditor.Default.SelectedComponent(_camp);
                    }
                }, new[] {"Choose"}.Concat(ItemEditor.Default.AllItems.Select(i => i.GetLabel())), 0));
            foreach (var itemConfig in _camp.DropList)
            {
                guiItems.Add(SelectionHandlerGuiItem<IconNameButtonElement>.Create(itemConfig.GetLabel(),
                    (guiElement, value) =>
                    {
                        if (value is ItemConfig config)
                        {
                            // Only entries that arrive as ItemConfig are removed; the panel is
                            // rebuilt afterwards regardless.
                            _camp.DropList.Remove(config);
                        }

                        MapEditor.Default.SelectedComponent(_camp);
                    }, itemConfig.IconConfig.GetSprite(default(Race)), "X", itemConfig));
            }

            // random items
            guiItems.Add(SelectionHandlerGuiItem<TextElement>.Create("Randomly drops items", null));
            guiItems.Add(SelectionHandlerGuiItem<InputElement>.Create("Drop count",
                (guiElement, o) =>
                {
                    if (int.TryParse((string) o, out var value))
                    {
                        // The random drop count is stored as typed, with no range check.
                        _camp.SetRandomDropCount(value);
                    }
                }, _camp.RandomDropCount + string.Empty));
            guiItems.Add(SelectionHandlerGuiItem<DropDownElement>.Create("Add",
                (guiElement, o) =>
                {
                    var index = (int) o;
                    if (index != 0) // 0 is "Choose"
                    {
                        // Same offset rule as the fixed drop list, but it fills the random list.
                        _camp.DropListRandom.Add(ItemEditor.Default.AllItems[index - 1]);
                        guiElement.SetValue(0);
                        MapEditor.Default.SelectedComponent(_camp);
                    }
                }, new[] {"Choose"}.Concat(ItemEditor.Default.AllItems.Select(i => i.GetLabel())), 0));
            foreach (var itemConfig in _camp.DropListRandom)
            {
                guiItems.Add(SelectionHandlerGuiItem<IconNameButtonElement>.Create(itemConfig.GetLabel(),
                    (guiElement, value) =>
                    {
                        if (value is ItemConfig config)
                        {
                            _camp.DropListRandom.Remove(config);
                        }

                        MapEditor.Default.SelectedComponent(_camp);
                    }, itemConfig.IconConfig.GetSprite(default(Race)), "X", itemConfig));
            }

            return guiItems;
        }

        /// <summary>
        /// Creates a new GameObject named after the product ID, parents it under the given
        /// transform and sets its product and owning player.
        /// </summary>
        private static UnitFlowData CreateUnitFlowData(UnitProduct unitProduct, Player player, Transform parentTransform)
        {
            var unitFlowData = new GameObject(unitProduct.ID).AddComponent<UnitFlowData>();
            unitFlowData.transform.SetParent(parentTransform);
            unitFlowData.SetUnitProduct(unitProduct);
            unitFlowData.SetPlayer(player);
            return unitFlowData;
        }

        public override void Deactivate()
        {
            _marker.SetColor(_originalColor);
        }

        public override bool CanStartDrag(short button, Vector2 startPosition, Vector2 endPosition)
        {
            // A drag starts only for button 0 and only when the end point is closer than 1.2 units
            // to the marker.
            return button == 0 && Vector2.Distance(_marker.transform.position, endPosition) < 1.2d;
        }

        public override void OnDrag(short button, Vector2 startPosition, Vector2 endPosition)
        {
            if (button != 0)
            {
                return;
            }

            // The marker snaps to the first position the brush calculator returns for the pointer.
            _marker.transform.position = _pointCalculator.CalculatePositions(endPosition).First();
        }
    }
}

/*
 * Drives one row of the map editor's player list, binding a Player's color, race, team and active
 * flag to dropdowns and a toggle, and writing each change straight back to that player. SetPlayer
 * must be called first: it stores the player and color list that every handler reads, fills the
 * dropdowns, matches the requested collapse state and pushes the current color onto the player's
 * markers. The buttons hand MapEditor.Default a MarkerTool to move the player's base, worker or
 * squad markers, or to drag team links between main bases. Deletion goes through a confirmation
 * panel and reports null through ActivePlayerChangedAction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assemblies.Common.Enums;
using JetBrains.Annotations;
using MapEditor.Common;
using MapEditor.Menu;
using MapEditor.Tools;
using UI.InGame;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

namespace MapEditor.Components.PlayerEditor {
    public class PlayerItem : MonoBehaviour {
        /// <summary>
        /// The race and team dropdowns list these arrays in order, so a dropdown index is also the
        /// index into the array.
        /// </summary>
        private static readonly Race[] Races = {Race.Order, Race.Chaos};
        private static readonly string[] Teams = {"Team 1", "Team 2"};

        [SerializeField] private Text _playerNameText;
        [SerializeField] private Dropdown _colorDropdown;
        [SerializeField] private Text _collapseButtonText;
        [SerializeField] private Dropdown _raceDropdown;
        [SerializeField] private Dropdown _teamDropdown;
        [SerializeField] private Toggle _humanToggle;
        [SerializeField] private List<GameObject> _collapseItems = new List<GameObject>();
        [NonSerialized] public Action<Player> ActivePlayerChangedAction;
        private Player _player;
        private List<global::Configuration.PlayerColor> _colors;
        private LineRenderer _lineRenderer;
        private ConfirmationPanel _confirmationPanel;

        public void SetPlayer(Player player, List<global::Configuration.PlayerColor> playerColors, bool testDataCollapsed) {
            _player = player;
            _colors = playerColors;

            _playerNameText.text = player.name;

            _colorDropdown.ClearOptions();
            _colorDropdown.AddOptions(_colors.Select(
                c => new Dropdown.OptionData(CreateSprite(c.ArmyColor, 20, 8))).ToList());
            // The color dropdown shares index order with _colors, so the entry whose Name equals
            // the player's color is the one selected.
            _colorDropdown.value = _colors.FindIndex(c => c.Name == player.Color);

            _raceDropdown.ClearOptions();
            _raceDropdown.AddOptions(Races.Select(r => r.ToString()).ToList());
            _raceDropdown.value = Array.IndexOf(Races, player.Race);

            _teamDropdown.ClearOptions();
            _teamDropdown.AddOptions(Teams.ToList());
            // The team is kept in PlayerName as its index in text form, so "1" selects "Team 2";
            // text that does not parse falls back to "Team 1".
            _teamDropdown.value = int.TryParse(player.PlayerName, out var id) ? id : 0;

            _humanToggle.isOn = player.Active;

            // OnCollapseClick flips the state, so it is called only when the current state differs
            // from the requested one.
            if (IsCollapsed() != testDataCollapsed) {
                OnCollapseClick();
            }

            // Called directly so the name label and markers take the chosen color even if the
            // dropdown value did not change.
            OnColorChange();
        }

        [UsedImplicitly]
        public void OnColorChange() {
            // The selected dropdown index is also the index into _colors, since both were built
            // from that list in the same order.
            var playerColor = _colors[_colorDropdown.value];
            _player.Color = playerColor.Name;
            // Update player name in list
            _playerNameText.color = playerColor.MiniMapColor;
            // Update color of player markers
            foreach (var playerMarker in _player.transform.GetComponentsInChildren<MapEditorMarker>()) {
                playerMarker.SetColor(playerColor.MiniMapColor);
            }
        }

        [UsedImplicitly]
        public void OnCollapseClick() {
            // IsCollapsed reads this label, so the second IsCollapsed call below already sees the
            // new state: from "+" the label becomes "-", IsCollapsed turns false and the items are
            // shown.
            _collapseButtonText.text = IsCollapsed() ? "-" : "+";
            _collapseItems.ForEach(c => c.SetActive(!IsCollapsed()));
        }

        [UsedImplicitly]
        public void OnRaceChange() {
            _player.Race = Races[_raceDropdown.value];
        }

        [UsedImplicitly]
        public void OnTeamChange() {
            // Stores the team index as text, for example index 1 becomes "1", which SetPlayer
            // parses back.
            _player.PlayerName = _teamDropdown.value + string.Empty;
        }

        [UsedImplicitly]
        public void OnActiveChange() {
            _player.Active = _humanToggle.isOn;
            ActivePlayerChangedAction?.Invoke(_player);
        }

        [UsedImplicitly]
        public void OnBaseClick() {
            var mainBase = _player.transform.GetComponentsInChildren<MapEditorMarker>()
                .FirstOrDefault(m => m.CurrentType == MapEditorMarker.Type.PlayerMainBuilding);
            if (mainBase != null) {
                // Only the main building's tool redraws team links while moving, because links end
                // at main buildings.
                MapEditor.Default.SetTool(new MarkerTool(mainBase) { MoveAction = OnMarkerMoveAction }, OnToolCancelled);
            }
        }

        [UsedImplicitly]
        public void OnWorkersClick() {
            var workerStart = _player.transform.GetComponentsInChildren<MapEditorMarker>()
                .FirstOrDefault(m => m.CurrentType == MapEditorMarker.Type.PlayerWorkerGroup);
            if (workerStart != null) {
                MapEditor.Default.SetTool(new MarkerTool(workerStart), OnToolCancelled);
            }
        }

        [UsedImplicitly]
        public void OnSquadClick() {
            var squadStart = _player.transform.GetComponentsInChildren<MapEditorMarker>()
                .FirstOrDefault(m => m.CurrentType == MapEditorMarker.Type.PlayerSquadRally);
            if (squadStart != null) {
                MapEditor.Default.SetTool(new MarkerTool(squadStart), OnToolCancelled);
            }
        }

        [UsedImplicitly]
        public void OnTeamClick() {
            // With no marker to move, the tool only serves the drag callbacks that draw and create
            // team links.
            var tool = new MarkerTool(null) {
                DragAction = OnDragAction,
                DragEndedAction = OnDragEndedAction
            };
            MapEditor.Default.SetTool(tool);
        }

        [UsedImplicitly]
        public void OnDeleteClick() {
            _confirmationPanel = MapEditorMenu.Default.ShowConfirmationPanelOutsideMenu(
                $"Are you sure you want delete the player\n[{_player.name}]", HideConfirmationPanel,
                () => {
                    HideConfirmationPanel();
                    MapEditor.Default.DeletePlayer(_player);
                    // Null tells the listener that the deleted player no longer exists.
                    ActivePlayerChangedAction(null);
                });
        }

        private void HideConfirmationPanel() {
            if (_confirmationPanel == null) {
                return;
            }

            // Clearing the reference after hiding makes any later call a no-op.
            _confirmationPanel.gameObject.SetActive(false);
            _confirmationPanel = null;
        }

        private bool OnMarkerMoveAction(Vector2 position) {
            PlayerEditor.RedrawTeamConnections(_player.transform, MapEditor.Default.LinePrefab);
            return true;
        }

        private bool OnDragEndedAction(short button, Vector2 startPosition, Vector2 endPosition) {
            // Remove dragged line
            if (_lineRenderer != null) {
                // The temporary line goes away on every drag end, whether or not a link is made.
                Destroy(_lineRenderer.gameObject);
                _lineRenderer = null;
            }

            // Get markers on start and end position
            var startMarker = GetBaseMarkerOnPosition(startPosition);
            var endMarker = GetBaseMarkerOnPosition(endPosition);
            // A link needs two different main buildings, and the search covers every player's
            // markers, not just this player's.
            if (startMarker == null || endMarker == null || startMarker == endMarker) {
                return false;
            }

            // Links are added both ways and never duplicated, so a repeated drag between the same
            // bases changes nothing.
            if (!startMarker.Connections.Contains(endMarker)) {
                startMarker.Connections.Add(endMarker);
            }

            if (!endMarker.Connections.Contains(startMarker)) {
                endMarker.Connections.Add(startMarker);
            }

            PlayerEditor.RedrawTeamConnections(_player.transform, MapEditor.Default.LinePrefab);


            return true;
        }

        private bool OnDragAction(short button, Vector2 startPosition, Vector2 endPosition) {
            // Get markers on start and end position
            var startMarker = GetBaseMarkerOnPosition(startPosition);
            var endMarker = GetBaseMarkerOnPosition(endPosition);
            // Once the cursor reaches a main building the line snaps to its center; until then it
            // follows the cursor.
            if (startMarker != null) {
                // Update dragged line
                DrawLine(startMarker.transform.position, endMarker != null ? (Vector2) endMarker.transform.position : endPosition);
            }

            // The return value tells whether the drag began on a main building.
            return startMarker != null;
        }

        private void OnToolCancelled(IEditorTool cancelledTool) {
            // Runs when a marker tool ends, saving the moved positions into the skirmish data and
            // clearing the row's button highlight.
            PlayerEditor.UpdateSkirmishPlayerData(_player);
            foreach (var button in transform.GetComponentsInChildren<Button>()) {
                button.OnDeselect(null);
            }
        }

        public bool IsCollapsed() {
            // The collapse state lives only in this label: "+" means collapsed and "-" means
            // expanded.
            return _collapseButtonText.text == "+";
        }

        private MapEditorMarker GetBaseMarkerOnPosition(Vector2 position) {
            // The box is one unit wide and centered on the point, so a marker counts if it lies
            // within 0.5 on each axis, including z: at (3,4), a marker at (3.4,4.2,0) matches but
            // one at (3.6,4,0) does not.
            var bounds = new Bounds(position, Vector3.one);
            return MapEditor.Default.PlayersContainer.GetComponentsInChildren<MapEditorMarker>().FirstOrDefault(
                m => m.CurrentType == MapEditorMarker.Type.PlayerMainBuilding
                     && bounds.Contains(m.transform.position));
        }

        private Sprite CreateSprite(Color color, int width, int height) {
            // Every pixel gets the same color, for example 20 by 8 gives 160 pixels, making a
            // plain swatch with its pivot in the middle.
            var colors = Enumerable.Repeat(color, width * height).ToArray();
            var texture = new Texture2D(width, height, TextureFormat.ARGB32, false);
            texture.SetPixels(colors);
            texture.Apply();
            return Sprite.Create(texture, new Rect(0, 0, width, height), Vector2.one * 0.5f);
        }

        private void DrawLine(Vector3 startPosition, Vector3 endPosition) {
            // One line object is created on the first drag frame and reused until
            // OnDragEndedAction destroys it.
            if (_lineRenderer == null) {
                _lineRenderer = Instantiate(MapEditor.Default.LinePrefab).GetComponent<LineRenderer>();
                _lineRenderer.gameObject.name = "Temporary line";
            }

            _lineRenderer.SetPositions(new[] {startPosition, endPosition});
        }
    }
}

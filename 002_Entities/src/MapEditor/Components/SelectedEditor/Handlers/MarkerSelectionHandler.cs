/*
 * Builds the selection panel for plain map markers such as player main buildings, worker groups,
 * squad rally points and AI waypoints. Selecting tints the marker white and offers no controls;
 * dragging moves the marker, then refreshes player data and the connection lines that depend on
 * it. Deactivate restores the color saved at selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MapEditor.Common;
using MapEditor.Components.PlayerEditor;
using MapEditor.Components.WaypointEditor;
using MapEditor.PositionCalculation;
using UnityEngine;

namespace MapEditor.Components.SelectedEditor.Handlers
{
    public class MarkerSelectionHandler : ASelectionHandler
    {
        private readonly IEditorBrushCalculator _pointCalculator = new EditorPassPointBrushCalculator();
        private MapEditorMarker _marker;
        private Color _originalColor;

        public override string GetTitle()
        {
            // The title depends on the marker type; any type not listed throws
            // ArgumentOutOfRangeException.
            switch (_marker.CurrentType)
            {
                case MapEditorMarker.Type.PlayerMainBuilding:
                    return $"{GetMarkerPlayerName(_marker)} Main building";
                case MapEditorMarker.Type.PlayerWorkerGroup:
                    return $"{GetMarkerPlayerName(_marker)} Worker group";
                case MapEditorMarker.Type.PlayerSquadRally:
                    return $"{GetMarkerPlayerName(_marker)} squad rally point";
                case MapEditorMarker.Type.BotWaypoint:
                    return "A.I. waypoint";
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public override bool CanHandleComponent(Component component)
        {
            return component is MapEditorMarker;
        }

        public override List<IGuiItem> InitWithComponent(Component component)
        {
            _marker = (MapEditorMarker) component;
            // Saved so Deactivate can undo the white highlight.
            _originalColor = _marker.Color;
            _marker.SetColor(Color.white);
            ShowSelection(_marker.gameObject);

            // This marker has no editable fields, so the list stays empty.
            var guiItems = new List<IGuiItem>();

            return guiItems;
        }

        public override void Deactivate()
        {
            _marker.SetColor(_originalColor);
        }

        public override bool CanStartDrag(short button, Vector2 startPosition, Vector2 endPosition)
        {
            // Same 1.2-unit grab radius around the marker as the creep camp handler.
            return button == 0 && Vector2.Distance(_marker.transform.position, endPosition) < 1.2d;
        }

        public override void OnDrag(short button, Vector2 startPosition, Vector2 endPosition)
        {
            if (button != 0)
            {
                return;
            }

            _marker.transform.position = _pointCalculator.CalculatePositions(endPosition).First();
            // The owning player is found among the marker's parents; waypoints and loose markers
            // may have none.
            var currentPlayer = _marker.GetComponentInParent<Player>();
            if (currentPlayer != null)
            {
                // Any player-owned marker refreshes that player's skirmish data after it moves.
                PlayerEditor.PlayerEditor.UpdateSkirmishPlayerData(currentPlayer);
            }

            // Team connection lines are redrawn only when a main building moves.
            if (_marker.CurrentType == MapEditorMarker.Type.PlayerMainBuilding && currentPlayer != null)
            {
                PlayerEditor.PlayerEditor.RedrawTeamConnections(currentPlayer.transform, MapEditor.Default.LinePrefab);
            }

            if (_marker.CurrentType == MapEditorMarker.Type.BotWaypoint)
            {
                // All waypoint connections under the waypoint container are redrawn after a
                // waypoint moves.
                WaypointEditor.WaypointEditor.RedrawWaypointConnections(MapEditor.Default.WaypointContainer, MapEditor.Default.LinePrefab);
            }
        }

        private static string GetMarkerPlayerName(MapEditorMarker marker)
        {
            var player = marker.GetComponentInParent<Player>();
            // Strips the "Player - " prefix from the parent player's name, so "Player - Red"
            // becomes "Red"; markers with no player get "?".
            return player != null ? player.name.Replace("Player - ", string.Empty) : "?";
        }
    }
}

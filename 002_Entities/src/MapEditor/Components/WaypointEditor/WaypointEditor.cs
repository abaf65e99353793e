/*
 * Lets the user place bot waypoints, link them in pairs by dragging, and delete them, through a
 * MarkerTool whose callbacks are the private On...Action methods. Links are stored in both
 * directions in each Waypoint's Connections list. RedrawWaypointConnections rebuilds the lines
 * from those lists as children of each waypoint after every move, link or delete. During a drag
 * one temporary preview line is kept in _lineRenderer and removed when the drag ends or the editor
 * is deactivated. The panel's collapsed state is held only in the collapse button's text.
 */
using System.Linq;
using JetBrains.Annotations;
using MapEditor.Common;
using MapEditor.Tools;
using Pathfinding;
using UnityEngine;
using UnityEngine.UI;

namespace MapEditor.Components.WaypointEditor
{
    public class WaypointEditor : AMapEditorComponent
    {
        [SerializeField] private Text _collapseButtonText;
        [SerializeField] private Transform _contentContainer;

        /// <summary>
        /// Preview line shown during a drag; DrawLine creates it on first use.
        /// </summary>
        private LineRenderer _lineRenderer;

        private void Start()
        {
            // Visibility follows the button text at startup, so the scene's initial text sets the
            // initial state.
            _contentContainer.gameObject.SetActive(!IsCollapsed());
        }

        public override void OnDeactivated()
        {
            if (_lineRenderer != null)
            {
                Destroy(_lineRenderer.gameObject);
                _lineRenderer = null;
            }
        }
        
        public static Waypoint CreateWaypoint(Vector2 position, Transform waypointContainer)
        {
            var marker = MapEditor.Default.CreateMarker(MapEditorMarker.Type.BotWaypoint, Color.magenta, position);
            marker.transform.SetParent(waypointContainer);

            return marker.gameObject.AddComponent<Waypoint>();
        }

        public static void RedrawWaypointConnections(Transform containerTransform, GameObject linePrefab)
        {
            // Lines are fully rebuilt: each waypoint's old connector children are destroyed and
            // new ones are made from Connections. Because links are stored both ways, each pair
            // gets two lines, one under each waypoint.
            var waypoints = containerTransform.GetComponentsInChildren<Waypoint>().ToList();

            for (int i = 0; i < waypoints.Count; i++)
            {
                var waypoint = waypoints[i];

                // Drops references to destroyed waypoints, which compare equal to null in Unity.
                waypoint.Connections.RemoveAll(w => w == null);

                var childCount = waypoint.transform.childCount;
                // Every child of a waypoint is treated as a connector line and destroyed.
                for (int index = childCount - 1; index >= 0; index--)
                {
                    Destroy(waypoint.transform.GetChild(index).gameObject);
                }
                waypoint.transform.DetachChildren();

                foreach (var connection in waypoint.Connections)
                {
                    var connector = Instantiate(linePrefab).GetComponent<LineRenderer>();
                    // Named "i-j" from indices in this pass, e.g. "0-2"; j is -1 when the
                    // connection is not under the container.
                    connector.gameObject.name = $"{i}-{waypoints.FindIndex(w => w == connection)}";
                    connector.SetPositions(new []{waypoint.transform.position, connection.transform.position});
                    connector.transform.SetParent(waypoint.transform);
                }
            }
        }

        
        [UsedImplicitly]
        public void OnCollapseClick()
        {
            // Toggles the panel: when it is collapsed ("+"), the text becomes "-" and the content
            // is then shown, and the reverse.
            _collapseButtonText.text = IsCollapsed() ? "-" : "+";

            _contentContainer.gameObject.SetActive(!IsCollapsed());
        }
        
        [UsedImplicitly]
        public void OnBotWaypointClick()
        {
            var tool = new MarkerTool(null, MapEditor.Default.MarkerPrefab.GetSpriteForType(MapEditorMarker.Type.BotWaypoint))
            {
                SelectAction = OnSelectAction,
                DeleteAction = OnDeleteAction,
                DragAction = OnDragAction,
                DragEndedAction = OnDragEndedAction,
                MoveAction = OnMarkerMoveAction
            };

            MapEditor.Default.SetTool(tool, null);
        }

        /// <summary>
        /// Clicking an empty spot creates a waypoint and returns null; clicking on an existing one
        /// returns its marker instead.
        /// </summary>
        private MapEditorMarker OnSelectAction(Vector2 position)
        {
            var overlapping = GetWaypointOnPosition(position);

            if (overlapping == null)
            {
                CreateWaypoint(position, MapEditor.Default.WaypointContainer);
            }

            return overlapping != null ? overlapping.GetComponent<MapEditorMarker>() : null;
        }

        private bool OnMarkerMoveAction(Vector2 position)
        {
            // Connector lines hold fixed endpoints, so they are rebuilt after a move.
            RedrawWaypointConnections(MapEditor.Default.WaypointContainer, MapEditor.Default.LinePrefab);
            return true;
        }

        private bool OnDragEndedAction(short button, Vector2 startPosition, Vector2 endPosition)
        {
            if (_lineRenderer != null)
            {
                Destroy(_lineRenderer.gameObject);
                _lineRenderer = null;
            }

            var startPoint = GetWaypointOnPosition(startPosition);
            var endPoint = GetWaypointOnPosition(endPosition);

            // No link is made unless the drag starts and ends on two different waypoints; false
            // means nothing changed.
            if (startPoint == null || endPoint == null || startPoint == endPoint)
                return false;

            // The Contains checks store each link once in each direction, even when the same pair
            // is dragged again.
            if (!startPoint.Connections.Contains(endPoint))
                startPoint.Connections.Add(endPoint);

            if (!endPoint.Connections.Contains(startPoint))
                endPoint.Connections.Add(startPoint);

            RedrawWaypointConnections(MapEditor.Default.WaypointContainer, MapEditor.Default.LinePrefab);
            
            return true;
        }

        private bool OnDragAction(short button, Vector2 startPosition, Vector2 endPosition)
        {
            var startPoint = GetWaypointOnPosition(startPosition);
            var endPoint = GetWaypointOnPosition(endPosition);

            if (startPoint != null)
            {
                // The preview end snaps to a waypoint under the cursor, otherwise it follows the
                // raw cursor position.
                DrawLine(
                    startPoint.transform.position,
                    endPoint != null ? (Vector2) endPoint.transform.position : endPosition);
            }

            // A drag counts as handled only when it starts on a waypoint.
            return startPoint != null;
        }
        
        private bool OnDeleteAction(Vector2 position)
        {
            var overlapping = GetWaypointOnPosition(position);

            if (overlapping == null)
                return false;

            // Every other waypoint drops its references to the deleted one before that waypoint is
            // destroyed.
            foreach (var waypoint in MapEditor.Default.WaypointContainer.GetComponentsInChildren<Waypoint>())
            {
                if (waypoint == overlapping)
                    continue;

                waypoint.Connections.RemoveAll(w => w == overlapping);
            }

            Destroy(overlapping.gameObject);

            RedrawWaypointConnections(MapEditor.Default.WaypointContainer, MapEditor.Default.LinePrefab);
            return true;
        }

        private bool IsCollapsed()
        {
            return _collapseButtonText.text == "+";
        }
        
        private Waypoint GetWaypointOnPosition(Vector2 position)
        {
            // A unit box centred on the click, so a waypoint matches when within 0.5 on every
            // axis, z included: a click at (3, 4) finds one at (3.4, 4.2, 0). The first match in
            // hierarchy order wins.
            var bounds = new Bounds(position, Vector3.one * 1f);
            return MapEditor.Default.WaypointContainer.GetComponentsInChildren<Waypoint>().FirstOrDefault(w => bounds.Contains(w.transform.position));
        }

        private void DrawLine(Vector3 startPosition, Vector3 endPosition)
        {
            // One temporary line is reused across drag updates; only its endpoints change.
            if (_lineRenderer == null)
            {
                _lineRenderer = Instantiate(MapEditor.Default.LinePrefab).GetComponent<LineRenderer>();
                _lineRenderer.gameObject.name = "Temporary line";
            }
            _lineRenderer.SetPositions(new []{startPosition, endPosition});
        }
    }
}

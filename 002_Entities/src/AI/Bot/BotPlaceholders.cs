/*
 * Serializable per-bot store of map placeholders in four groups: buildings paired with the product
 * meant for them, unit spots, general spots, and routes whose waypoints are grouped by layer.
 * AddPlaceholder and RemovePlaceholder dispatch on the placeholder's runtime type and keep the
 * owning upkeep item in step. GetPlaceholdersOverlaping searches all four groups for an area.
 * OnDrawGizmosSelected, called from Bot in the editor, draws each group in its own colour.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Configuration.Product;
using Maps;
using Maps.Components;
using UnityEngine;

namespace AI.Bot {
	[Serializable]
	public class BotPlaceholders {
		[SerializeField]
		private List<BuildingUpKeepItem> _buildingUpKeepItems = new List<BuildingUpKeepItem>();

		[SerializeField]
		private List<UnitUpKeepItem> _unitPlaceholders = new List<UnitUpKeepItem>();

		[SerializeField]
		private List<GeneralUpKeepItem> _generalPlaceholders = new List<GeneralUpKeepItem>();

		[SerializeField]
		private List<RouteUpKeepItem> _routeWaypointPlaceholders = new List<RouteUpKeepItem>();

		/// <summary>
		/// Unlike the other three properties, this returns the live list, so callers can change it.
		/// </summary>
		public List<BuildingUpKeepItem> BuildingUpKeepItems
		{
			get { return _buildingUpKeepItems; }
		}

		public IEnumerable<UnitUpKeepItem> UnitPlaceholders
		{
			get { return _unitPlaceholders.AsReadOnly(); }
		}

		public IEnumerable<GeneralUpKeepItem> GeneralPlaceholders
		{
			get { return _generalPlaceholders.AsReadOnly(); }
		}

		public IEnumerable<RouteUpKeepItem> RoutePlaceholders
		{
			get { return _routeWaypointPlaceholders.AsReadOnly(); }
		}

		/// <summary>
		/// Picks one route of the given layer uniformly and returns its live waypoint list, or null
		/// when the layer has none. Random.Range with ints excludes the maximum, so with 3 matches
		/// the index is 0, 1 or 2.
		/// </summary>
		public IEnumerable<RouteWaypointPlaceholder> GetRandomAttackRouteIndexForLayer(Layer routeLayer) {
			var receivedRouteUpKeepItems = _routeWaypointPlaceholders.Where( x => x.Layer == routeLayer ).ToArray();

			if( !receivedRouteUpKeepItems.Any() ) {
				return null;
			}

			int upkeepItemIndex = UnityEngine.Random.Range( 0, receivedRouteUpKeepItems.Length );

			return receivedRouteUpKeepItems[upkeepItemIndex].Waypoints;
		}

		public void AddGeneralPlaceholder(GeneralUpKeepItem item) {
			_generalPlaceholders.Add( item );
		}

		/// <summary>
		/// Only the first matching upkeep item is touched. A waypoint is removed from the first
		/// route containing it, and that route is dropped once its last waypoint is gone.
		/// </summary>
		public void RemovePlaceholder(AMapPlaceholder aPlaceholder) {
			if( aPlaceholder is RouteWaypointPlaceholder ) {
				var routeWaypointPlaceholder = aPlaceholder as RouteWaypointPlaceholder;
				var parentUpKeep = _routeWaypointPlaceholders.FirstOrDefault( x => x.Waypoints.Contains( routeWaypointPlaceholder ) );
				if( parentUpKeep != null ) {
					parentUpKeep.Waypoints.Remove( routeWaypointPlaceholder );
				}
				if( parentUpKeep != null && parentUpKeep.Waypoints.Count == 0 ) {
					_routeWaypointPlaceholders.Remove( parentUpKeep );
				}
				return;
			}

			if( aPlaceholder is UnitPlaceholder ) {
				var unitPlaceholder = aPlaceholder as UnitPlaceholder;
				var parentUpKeep = _unitPlaceholders.FirstOrDefault( x => x.Placeholder == unitPlaceholder );
				if( parentUpKeep != null ) {
					_unitPlaceholders.Remove( parentUpKeep );
				}
				return;
			}

			if( aPlaceholder is GeneralPlaceholder ) {
				var generalPlaceholder = aPlaceholder as GeneralPlaceholder;
				var parentUpKeep = _generalPlaceholders.FirstOrDefault( x => x.Placeholder == generalPlaceholder );
				if( parentUpKeep != null ) {
					_generalPlaceholders.Remove( parentUpKeep );
				}
				return;
			}

			if( aPlaceholder is BuildingPlaceholder ) {
				var buildingPlaceholder = aPlaceholder as BuildingPlaceholder;
				var parentUpKeep = _buildingUpKeepItems.FirstOrDefault( x => x.Placeholder == buildingPlaceholder );
				if( parentUpKeep != null ) {
					_buildingUpKeepItems.Remove( parentUpKeep );
				}
				return;
			}
		}

		/// <summary>
		/// Routes need a RouteUpKeepItem as metadata. It is registered once and the waypoint is
		/// appended to it, so repeated calls with the same item build one ordered route. Without
		/// that metadata the route branch is skipped and the later type checks are tried. Unit and
		/// general entries are appended without a duplicate check, and a building's product is null
		/// unless metadata is a BuildingProduct.
		/// </summary>
		public void AddPlaceholder(AMapPlaceholder aPlaceholder, object metadata) {
			if( aPlaceholder is RouteWaypointPlaceholder && metadata is RouteUpKeepItem ) {
				var routeWaypointPlaceholder = aPlaceholder as RouteWaypointPlaceholder;
				if( !_routeWaypointPlaceholders.Contains( (RouteUpKeepItem)metadata ) ) {
					_routeWaypointPlaceholders.Add( (RouteUpKeepItem)metadata );
				}
				((RouteUpKeepItem)metadata).Waypoints.Add( routeWaypointPlaceholder );
				return;
			}

			if( aPlaceholder is UnitPlaceholder ) {
				var unitPlaceholder = aPlaceholder as UnitPlaceholder;
				_unitPlaceholders.Add( new UnitUpKeepItem { Placeholder = unitPlaceholder } );
				return;
			}

			if( aPlaceholder is GeneralPlaceholder ) {
				var generalPlaceholder = aPlaceholder as GeneralPlaceholder;
				_generalPlaceholders.Add( new GeneralUpKeepItem { Placeholder = generalPlaceholder } );
				return;
			}

			if( aPlaceholder is BuildingPlaceholder ) {
				var buildingPlaceholder = aPlaceholder as BuildingPlaceholder;
				_buildingUpKeepItems.Add( new BuildingUpKeepItem { Placeholder = buildingPlaceholder, Product = metadata as BuildingProduct } );
				return;
			}
		}

		/// <summary>
		/// Route waypoints are gathered eagerly per route. ToList then evaluates the lazy unit,
		/// general and building queries once, so the returned read-only list is a snapshot in that
		/// group order.
		/// </summary>
		public IEnumerable<AMapPlaceholder> GetPlaceholdersOverlaping(Vector2 position, int width, int height) {
			IEnumerable<AMapPlaceholder> units = _unitPlaceholders.Where( x => x.Placeholder.IsOvelapingWith( position, width, height ) ).Select( x => x.Placeholder );
			IEnumerable<AMapPlaceholder> general = _generalPlaceholders.Where( x => x.Placeholder.IsOvelapingWith( position, width, height ) ).Select( x => x.Placeholder );
			IEnumerable<AMapPlaceholder> building = _buildingUpKeepItems.Where( x => x.Placeholder.IsOvelapingWith( position, width, height ) ).Select( x => x.Placeholder );
			var route = new List<AMapPlaceholder>();
			foreach( var routeWaypointPlaceholders in _routeWaypointPlaceholders ) {
				route.AddRange( routeWaypointPlaceholders.Waypoints.Where( x => x.IsOvelapingWith( position, width, height ) ).Select( x => x as AMapPlaceholder ) );
			}

			return units.Concat( general ).Concat( building ).Concat( route ).ToList().AsReadOnly();
		}

		//Editor Mode Stuff
		public AMapPlaceholder GizmoBlinkForPlaceholder;

		private GUIStyle _buildingLabelStyle;
		private GUIStyle _buildingLabelHighlightedStyle;

		/// <summary>
		/// Both label styles are created lazily on the first draw from built-in editor style names.
		/// </summary>
		public void OnDrawGizmosSelected() {
			if( _buildingLabelStyle == null ) {
				_buildingLabelStyle = new GUIStyle( "LODCameraLine" );
				_buildingLabelStyle.normal.textColor = Color.white;
			}

			if( _buildingLabelHighlightedStyle == null ) {
				_buildingLabelHighlightedStyle = new GUIStyle( "sv_label_6" );
				_buildingLabelHighlightedStyle.normal.textColor = Color.black;
			}

			Gizmos.color = Color.magenta;
			for( int i = 0; i < _unitPlaceholders.Count; i++ ) {
				var placeholder = _unitPlaceholders[i];
				// Unit and general spots cover one cell, so the box is shifted by half a cell to
				// centre on it. The sphere radius is 1 / 1.5, about 0.67.
				var pos = placeholder.Placeholder.Position + new Vector2( 0.5f, 0.5f );
				var size = new Vector2( 1, 1 );
				Gizmos.DrawWireCube( pos, size );
				Gizmos.DrawWireSphere( pos, size.x / 1.5f );
			}

			Gizmos.color = Color.green;
			foreach( var placeholder in _generalPlaceholders ) {
				var pos = placeholder.Placeholder.Position + new Vector2( 0.5f, 0.5f );
				var size = new Vector2( 1, 1 );
				Gizmos.DrawWireCube( pos, size );
				Gizmos.DrawWireSphere( pos, size.x / 1.5f );
			}

			// Sorted by width so smaller outlines are drawn before larger ones. Cyan marks the
			// blink target, and otherwise blue means free and red means occupied.
			foreach( var placeholder in _buildingUpKeepItems.OrderBy( x => x.Placeholder.Size.x ).ToArray() ) {
				if( placeholder.Placeholder == GizmoBlinkForPlaceholder ) {
					Gizmos.color = Color.cyan;
				}
				else {
					if( !placeholder.Placeholder.Occupied ) {
						Gizmos.color = Color.blue;
					}
					else {
						Gizmos.color = Color.red;
					}
				}

				// The centre is position plus half the size: position (4, 6) with size (2, 3)
				// gives (5, 7.5).
				var pos = placeholder.Placeholder.Position + placeholder.Placeholder.Size / 2f;
				var size = placeholder.Placeholder.Size;
				Gizmos.DrawWireCube( pos, size );
			}

			foreach( var routeUpKeepItem in _routeWaypointPlaceholders ) {
				DrawRoute( routeUpKeepItem.Waypoints, routeUpKeepItem.Layer );
			}
		}

		private static readonly Color GroundRouteColor = new Color( 0.11764706f, 0.78431374f, 0 );
		private static readonly Color AirRouteColor = new Color( 0.078431375f, 0.627451f, 1 );

		private static void DrawRoute(List<RouteWaypointPlaceholder> waypoints, Layer routeLayer) {
			for( var i = 0; i < waypoints.Count; i++ ) {
				var routeWaypointPlaceholder = waypoints[i];
				var spawn = routeWaypointPlaceholder.Position;
				// Air routes use the air colour, and every other layer falls back to the ground
				// colour.
				switch( routeLayer ) {
					case Layer.Air:
						Gizmos.color = AirRouteColor;
						break;
					case Layer.Ground:
					default:
						Gizmos.color = GroundRouteColor;
						break;
				}

				if( i >= waypoints.Count - 1 ) {
					continue;
				}
			}
		}
	}
}

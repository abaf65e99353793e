/*
 * Defines serializable map markers for units, general purposes, buildings and route waypoints,
 * each holding a position and an owning player. A MonoBehaviour stores the markers in four lists
 * and draws them as scene gizmos. Building markers add a size, dependency tags and cached bounds,
 * and their Occupied flag turns their gizmo red. WaypointGuide walks a list of points that ends in
 * a destination, starting at the point nearest a given position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Configuration.Product;
using Dependencies;
using UnityEngine;

namespace Maps.Components
{
    [Serializable]
    public abstract class AMapPlaceholder
    {
        /// <summary>
        /// When set on a building marker, its gizmo is drawn red; unit and general gizmos do not
        /// read it.
        /// </summary>
        public bool Occupied;
        
        [SerializeField] private Vector2 _position;
        [SerializeField] private Player _player;

        protected AMapPlaceholder(Vector2 position, Player player)
        {
            _position = position;
            _player = player;
        }

        public Vector2 Position => _position;

        /// <summary>
        /// Corner opposite Position: a marker at (2, 3) with the default 1 by 1 size gives (3, 4).
        /// </summary>
        public Vector2 Placement => _position + Size;

        public Player Player => _player;
        
        /// <summary>
        /// One map cell unless overridden; BuildingPlaceholder supplies its own size.
        /// </summary>
        public virtual Vector2 Size => Vector2.one;

        /// <summary>
        /// Treats this marker and the width by height area from the given corner as rectangles and
        /// reports whether their interiors intersect.
        /// </summary>
        public bool IsOvelapingWith(Vector2 position, int width, int height)
        {
            Vector2 r1TopLeft = new Vector2(Position.x, Position.y + Size.y);
            Vector2 r1BottomRight = new Vector2(Position.x + Size.x, Position.y);

            Vector2 r2TopLeft = new Vector2(position.x, position.y + height);
            Vector2 r2BottomRight = new Vector2(position.x + width, position.y);
            
            // Shared edges do not count: a 1 by 1 marker at (0, 0) and a 1 by 1 area at (1, 0)
            // meet at x = 1, and the second test returns false.
            if (r1TopLeft.x >= r2BottomRight.x || r2TopLeft.x >= r1BottomRight.x)
            {
                return false;
            }

            // The same rule applies on y, with tops compared against bottoms because y grows
            // upward.
            if (r1TopLeft.y <= r2BottomRight.y || r2TopLeft.y <= r1BottomRight.y)
            {
                return false;
            }

            return true;
        }

        public void SetPosition(Vector2 pos) => _position = pos;
    }

    [Serializable]
    public class UnitPlaceholder : AMapPlaceholder
    {
        [SerializeField] private UnitProduct _unitProduct;
        
        public UnitPlaceholder(UnitProduct unitProduct, Vector2 position, Player player) : base(position, player)
        {
            _unitProduct = unitProduct;
        }

        public UnitProduct UnitProduct
        {
            get => _unitProduct;
            set => _unitProduct = value;
        }
    }
    
    [Serializable]
    public class GeneralPlaceholder : AMapPlaceholder
    {
        public enum PurposeType
        {
            CameraStartLocation,
            SquadPosition
        }

        /// <summary>
        /// Lists each PurposeType value in declaration order.
        /// </summary>
        public static readonly PurposeType[] AllPurposes =
        {
            PurposeType.CameraStartLocation,
            PurposeType.SquadPosition
        };
        
        [SerializeField] private PurposeType _purpose;

        public GeneralPlaceholder(PurposeType purpose, Vector2 position, Player player) : base(position, player)
        {
            _purpose = purpose;
        }

        public PurposeType Purpose => _purpose;
    }

    [Serializable]
    public class BuildingPlaceholder : AMapPlaceholder
    {
        [SerializeField] private Vector2 _size;

        /// <summary>
        /// New markers start with the single tag DependencyTag.Any.
        /// </summary>
        [SerializeField] public List<DependencyTag> Tags = new List<DependencyTag> { DependencyTag.Any };

        private Bounds _bounds;
        
        public BuildingPlaceholder(Vector2 size, Vector2 position, Player player) : base(position, player)
        {
            _size = size;

            // Position is the bottom-left corner, so bounds are centred half a size from it.
            _bounds = new Bounds(position + size / 2, size);
        }

        public override Vector2 Size => _size;

        public Bounds Bounds
        {
            get
            {
                // Bounds not kept by serialization have zero extents, and moved placeholders have a
                // stale centre; they are rebuilt from Position as bottom-left plus half of Size.
                if (_bounds.extents == Vector3.zero || (Vector2)_bounds.center != Position + Size / 2)
                {
                    var newExtents = new Vector3(Size.x / 2, Size.y / 2, 0);
                    _bounds.extents = newExtents;
                    _bounds.center = Position + (Vector2)newExtents;
                }
                return _bounds;
            }
        }
    }
    
    [Serializable]
    public class RouteWaypointPlaceholder : AMapPlaceholder
    {
        [SerializeField] private string _identifier;

        public RouteWaypointPlaceholder(string identifier, Vector2 position, Player player) : base(position, player)
        {
            _identifier = identifier;
        }

        public string Identifier => _identifier;
    }
    
    public class WaypointGuide
    {
        private readonly List<Vector2> _route;

        /// <summary>
        /// Index of the point Next returns next; Current reads the point just before it.
        /// </summary>
        private int _index;

        public WaypointGuide(List<Vector2> route, Vector2 position, Vector2 destination)
        {
            _route = route;
            // The destination is appended to the caller's list itself, so the route ends there.
            _route.Add(destination);
            // Starting at the nearest point skips waypoints before it; the nearest point can be
            // the destination itself.
            _index = GetClosestWaypointIndex(position);
        }

        /// <summary>
        /// Linear scan for the nearest point; because the comparison is strict, a tie keeps the
        /// earlier index.
        /// </summary>
        public int GetClosestWaypointIndex(Vector2 referencePosition)
        {
            if (_route.Count == 0)
            {
                throw new Exception("There is empty route defined");
            }
            
            float minDistance = float.MaxValue;

            int index = 0;

            for (int i = 0; i < _route.Count; i++)
            {
                var routePoint = _route[i];
                var distance = Vector2.Distance(referencePosition, routePoint);

                if (distance < minDistance)
                {
                    minDistance = distance;
                    index = i;
                }
            }

            return index;
        }

        public Vector2 Next()
        {
            // Returns the point at the old index and then advances: for [A, B, D] starting at 1,
            // Next gives B, then D, after which Reached is true.
            _index++;
            return _route[_index - 1];
        }

        public Vector2 Current()
        {
            return _route[_index - 1];
        }

        public Vector2 Last()
        {
            return _route.Last();
        }

        /// <summary>
        /// True once Next has returned the last point, which is the destination.
        /// </summary>
        public bool Reached()
        {
            return _index == _route.Count;
        }
    }
    
    public class MapPlaceholders : MonoBehaviour
    {
        [SerializeField] private List<UnitPlaceholder> _unitPlaceholders = new List<UnitPlaceholder>();
        [SerializeField] private List<GeneralPlaceholder> _generalPlaceholders = new List<GeneralPlaceholder>();
        [SerializeField] private List<BuildingPlaceholder> _buildingPlaceholders = new List<BuildingPlaceholder>();
        [SerializeField] private List<RouteWaypointPlaceholder> _routeWaypointPlaceholders = new List<RouteWaypointPlaceholder>();
        
        /// <summary>
        /// Read-only wrappers stop callers from adding or removing entries; the markers themselves
        /// can still be changed.
        /// </summary>
        public IEnumerable<UnitPlaceholder> UnitPlaceholders => _unitPlaceholders.AsReadOnly();
        
        public IEnumerable<GeneralPlaceholder> GeneralPlaceholders => _generalPlaceholders.AsReadOnly();
        
        public IEnumerable<BuildingPlaceholder> BuildingPlaceholders => _buildingPlaceholders.AsReadOnly();

        public IEnumerable<RouteWaypointPlaceholder> RouteWaypointPlaceholders => _routeWaypointPlaceholders.AsReadOnly();

        /// <summary>
        /// Building marker to draw highlighted on the next gizmo pass only.
        /// </summary>
        private AMapPlaceholder _gizmoBlink;
        
        /// <summary>
        /// Picks the list by runtime type; a marker that is not in its list, or of another
        /// subclass, leaves all lists unchanged.
        /// </summary>
        public void RemovePlaceholder(AMapPlaceholder aPlaceholder)
        {
            if (aPlaceholder is RouteWaypointPlaceholder routeWaypointPlaceholder)
            {
                _routeWaypointPlaceholders.Remove(routeWaypointPlaceholder);
            }
            else if (aPlaceholder is UnitPlaceholder unitPlaceholder)
            {
                _unitPlaceholders.Remove(unitPlaceholder);
            }
            else if (aPlaceholder is GeneralPlaceholder generalPlaceholder)
            {
                _generalPlaceholders.Remove(generalPlaceholder);
            }
            else if (aPlaceholder is BuildingPlaceholder buildingPlaceholder)
            {
                _buildingPlaceholders.Remove(buildingPlaceholder);
            }
        }
        
        public void OnDrawGizmos()
        {
            Gizmos.color = Color.yellow;
            foreach (var unitPlaceholder in _unitPlaceholders)
            {
                // Unit and general markers are drawn as a 1 by 1 cube and a sphere centred in
                // their cell, whatever their Size.
                var position = unitPlaceholder.Position + new Vector2(0.5f, 0.5f);
                var size = new Vector2(1f, 1f);
                
                Gizmos.DrawWireCube(position, size);
                Gizmos.DrawWireSphere(position, size.x / 1.5f);
            }

            Gizmos.color = Color.cyan;
            foreach (var unitPlaceholder in _generalPlaceholders)
            {
                var position = unitPlaceholder.Position + new Vector2(0.5f, 0.5f);
                var size = new Vector2(1f, 1f);
                
                Gizmos.DrawWireCube(position, size);
                Gizmos.DrawWireSphere(position, size.x / 1.5f);
            }

            Gizmos.color = Color.yellow;
            foreach (var buildingPlaceholder in _buildingPlaceholders)
            {
                // The highlight is cleared as soon as it is drawn, so it lasts one pass; other
                // building markers are yellow when free and red when occupied.
                if (buildingPlaceholder == _gizmoBlink)
                {
                    Gizmos.color = Color.cyan;
                    _gizmoBlink = null;
                }
                else if (!buildingPlaceholder.Occupied)
                {
                    Gizmos.color = Color.yellow;
                }
                else
                {
                    Gizmos.color = Color.red;
                }
                    
                var center = buildingPlaceholder.Position + (buildingPlaceholder.Size / 2);
                var size = buildingPlaceholder.Size;
                Gizmos.DrawWireCube(center, size);
            }

            foreach (var routeIdentifier in _routeWaypointPlaceholders.Select(x => x.Identifier).Distinct())
            {
                // The part of the identifier before the first '-' must name a Layer member, for
                // instance "Air-2" gives Layer.Air, or Enum.Parse throws. Markers that share an
                // identifier form one route.
                var routeLayer = (Layer)Enum.Parse(typeof(Layer), routeIdentifier.Split('-').First());
                DrawRoute(_routeWaypointPlaceholders.Where(x => x.Identifier == routeIdentifier).ToArray(), routeLayer);
            }
        }

        private static readonly Color GroundRouteColor = new Color(0.11764706f, 0.78431374f, 0.0f);
        private static readonly Color AirRouteColor = new Color(0.078431375f, 0.627451f, 1);
        
        /// <summary>
        /// Air routes use AirRouteColor and every other layer uses GroundRouteColor.
        /// </summary>
        private static void DrawRoute(RouteWaypointPlaceholder[] waypoints, Layer routeLayer)
        {
            for (var i = 0; i < waypoints.Length; i++)
            {
                switch (routeLayer)
                {
                    case Layer.Air:
                        Gizmos.color = AirRouteColor;
                        break;
                    default:
                        Gizmos.color = GroundRouteColor;
                        break;
                }
            }
        }

        /// <summary>
        /// Highlights the marker once; the next OnDrawGizmos pass clears the highlight.
        /// </summary>
        public void GizmoBlinkForPlaceholder(BuildingPlaceholder placeholder)
        {
            _gizmoBlink = placeholder;
        }
    }
}

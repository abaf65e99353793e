using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.AI.Move;
using Entities.Components;
using Pathfinding;
using Placeables;
using UnityEngine;

namespace AI.Commands
{
    /// <summary>
    /// A list of waypoints an entity walks along.
    /// </summary>
    public class Route : IEnumerable<Vector3>
    {
        public delegate void RouteChange();

        public RouteChange RouteChanged;

        /// <summary>
        /// Scratch list used while optimizing the path.
        /// </summary>
        private List<Vector3> _tmpPath = new List<Vector3>();

        /// <summary>
        /// The waypoints of the route.
        /// </summary>
        private List<Vector3> _path = new List<Vector3>();

        public Route(MoveConfig moveConfig)
        {
            MoveConfig = moveConfig;
        }

        public MoveConfig MoveConfig { get; private set; }

        public List<Vector3> Path
        {
            get { return _path; }
        }

        public Vector2 this[int waypoint]
        {
            get { return _path[waypoint]; }
        }

        /// <summary>
        /// Finds the index of the waypoint nearest to the given position.
        /// </summary>
        public int GetWaypointClosestTo(Vector3 position)
        {
            // Throws on an empty path; with equal points, IndexOf returns the first match.
            var closest = _path.OrderBy(point => (position - point).sqrMagnitude).First();
            return _path.IndexOf(closest);
        }

        public void OptimizeNext(Movable movable, IRouteIterator iterator)
        {
            // Needs at least two waypoints after the current one; otherwise there is nothing to
            // optimize.
            if (iterator.Waypoint + 2 >= _path.Count)
            {
                return;
            }

            Optimize(movable, iterator, iterator.Waypoint, 1);
        }

        public void Optimize(Movable movable, IRouteIterator iterator, int start = 0, int count = 0)
        {
            _tmpPath.Clear();

            // Drops the waypoints already passed; start and count are not used.
            for (var index = iterator.Waypoint; index < _path.Count; index++)
            {
                // Start from where the entity actually stands if it drifted away from the current waypoint
                if (index == iterator.Waypoint && Vector2.Distance(_path[index], movable.transform.position) > 0.5f)
                {
                    _tmpPath.Add(movable.GetComponent<Base>().ProjectedPosition);
                }

                _tmpPath.Add(_path[index]);
            }

            // The path is replaced only when waypoints were dropped, and the iterator then
            // restarts at the new head.
            if (_tmpPath.Count < _path.Count)
            {
                _path.Clear();
                _path.AddRange(_tmpPath);
                iterator.Waypoint = 0;
            }

            // Smooths the path in place; the entity needs a CircleCastModifier.
            movable.GetComponent<CircleCastModifier>().Apply(_path, 0, 0);
        }

        public void Append(Vector3 point)
        {
            _path.Add(point);
        }

        /// <summary>
        /// A route is valid when it has waypoints and does not end at the origin.
        /// </summary>
        public bool Valid()
        {
            if (_path.Count == 0)
            {
                return false;
            }

            // A route ending at the origin counts as invalid.
            if (_path.Last() == Vector3.zero)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Replaces everything from the given waypoint on with the list.
        /// </summary>
        public void Append(List<Vector3> list, int waypoint)
        {
            // waypoint must be between 0 and Count, or RemoveRange throws.
            _path.RemoveRange(waypoint, _path.Count - waypoint);
            _path.AddRange(list);
        }

        public void Replace(List<Vector3> list)
        {
            _path.Clear();
            _path.AddRange(list);
        }

        /// <summary>
        /// Puts the list in front of the remaining waypoints starting at the given one.
        /// </summary>
        public void Prepend(List<Vector3> list, int waypoint)
        {
            while (_path.Count > waypoint)
            {
                // Adds to the caller's list, which then becomes the path.
                list.Add(_path[waypoint]);
                waypoint++;
            }

            _path.Clear();
            _path.AddRange(list);
        }

        public bool IsLast(IRouteIterator iterator)
        {
            return iterator.Waypoint == _path.Count - 1;
        }

        public bool HasNext(IRouteIterator iterator)
        {
            return iterator.Waypoint < _path.Count - 1;
        }

        public Vector2 Current(IRouteIterator iterator)
        {
            // Clamps an iterator that ran past the end; an empty path still throws on the index
            // below.
            if (iterator.Waypoint > _path.Count - 1)
            {
                iterator.Waypoint = _path.Count - 1;
            }

            if (_path.Count == 0)
            {
                Debug.Log("..this path is empty");
            }

            return _path[iterator.Waypoint];
        }

        public Vector2 Last()
        {
            return _path[_path.Count - 1];
        }

        public IEnumerator<Vector3> GetEnumerator()
        {
            return _path.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}

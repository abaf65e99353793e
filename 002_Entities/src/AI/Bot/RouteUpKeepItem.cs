/*
 * Serializable route: a map layer, a priority and a waypoint placeholder list. The list starts
 * empty rather than null, so it can be iterated before any waypoint is added.
 */
using System;
using System.Collections.Generic;
using Maps;
using Maps.Components;
using JetBrains.Annotations;
using UnityEngine;

namespace AI.Bot
{
    [Serializable]
    public class RouteUpKeepItem
    {
        [SerializeField]
        public Layer Layer;
        [SerializeField]
        [UsedImplicitly]
        public int Priority;
        [SerializeField]
        public List<RouteWaypointPlaceholder> Waypoints = new List<RouteWaypointPlaceholder>();

        public RouteUpKeepItem()
        {
        }
    }
}

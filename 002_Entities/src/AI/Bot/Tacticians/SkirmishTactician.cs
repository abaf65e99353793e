/*
 * Tactician for skirmish play that starts from a scripted opening. Configured buildings and
 * trained units become one-shot build and train requests at their times, and once the pending
 * queue is empty it enables the bot's skirmish agent. It routes armies through the global waypoint
 * graph rather than the bot's route placeholders, following the path between the waypoints nearest
 * to the start and to the destination.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AI.Bot.Configs;
using Assemblies.Common.Enums;
using Configuration.Product;
using Maps;
using Maps.Components;
using Pathfinding;
using Services;
using UnityEngine;
using UnityEngine.Serialization;

namespace AI.Bot.Tacticians
{
    public class SkirmishTactician : Tactician
    {
        public AttackOrder AttackOrder;

        public List<SingleAttackOrder> SingleAttackOrders = new List<SingleAttackOrder>();

        public List<BuildQueueItem> BuildQueue = new List<BuildQueueItem>();
        public List<TrainQueueItem> TrainQueue = new List<TrainQueueItem>(); 

        protected override void Init()
        {
            // index is shared by both loops so ids stay distinct: two buildings then one unit give
            // buildBuilding1, buildBuilding2, trainSoldier3.
            int index = 0;
            foreach (var item in BuildQueue)
            {
                index++;
                // Entries are added directly, without Init, so item.Time counts from tactician
                // time zero.
                PendingOrders.Add(new SingleBuildOrderItem("buildBuilding"+index, new Packets.Requests.BuildRequest(Bot, item.Product), item.Time));
            }
            foreach (var item in TrainQueue)
            {
                index++; 
                 var squadRequest = new Packets.Requests.TrainSoldierRequest(Bot, item.Product);
                 squadRequest.NeedDependants = false;
                PendingOrders.Add(new SingleBuildOrderItem("trainSoldier" + index, squadRequest,
                    item.Time));
            }
        }

        private readonly List<Waypoint> _possibleWaypoints = new List<Waypoint>();

        public override void FixedUpdate()
        {
            // One-shot entries leave the queue once processed, so this switches on the skirmish
            // agent after the scripted opening has all been sent; it only writes enabled when it
            // is off.
            if (PendingOrders.Count == 0)
            {
                if (!Bot.GetSkirmishAgent().enabled)
                    Bot.GetSkirmishAgent().enabled = true;
            }
            base.FixedUpdate();
        }

        public override WaypointGuide GetWaypointGuide(Vector2 destination, Vector2 start, Layer layer = Layer.Ground)
        {
            // Trips shorter than 20 units get no guide, as in the base class.
            if ((destination - start).magnitude < 20)
                return null;

            WaypointGraph graph = WaypointGraph.Default;

            if (graph == null)
                return null;

            // Either lookup is null only when the graph has no nodes, and then no guide is made.
            Waypoint startWaypoint = GetClosestTo(graph, start);
            Waypoint destinationWaypoint = GetClosestTo(graph, destination);

            if (startWaypoint != null && destinationWaypoint != null)
            {
                WaypointPath path = graph.GetPath(startWaypoint, destinationWaypoint);
                return new WaypointGuide(path.Points, start, destination);
            }
            return null;
        }

        private Waypoint GetClosestTo(WaypointGraph graph, Vector3 to)
        {
            // Sorts every node by 2D distance, discarding z, and takes the nearest; it returns
            // null for an empty graph.
            return graph.Nodes.OrderBy(waypoint => Vector2.Distance(waypoint.transform.position, to)).FirstOrDefault();
        }
    }
    [Serializable]
    public class BuildQueueItem
    {
        public BuildingProduct Product;
        public float Time;
    }
    [Serializable]
    public class TrainQueueItem
    {
        public UnitProduct Product;
        public float Time;
    }
}

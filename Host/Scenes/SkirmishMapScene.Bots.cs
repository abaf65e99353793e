using System.Collections.Generic;
using AI.Bot;
using AI.Bot.Tacticians;
using Host.Configs;
using Maps.Components;
using Pathfinding;
using UnityEngine;

namespace Host.Scenes
{
    /// <summary>
    /// What the scene's players hold for their bots: each Bot's squad position (a SquadPosition general placeholder at its
    /// placement's squad point), from which the ArmyAgent forms its squads, as the map editor's players get it
    /// (CustomMap), and the size at which a squad is ready to attack; each SkirmishTactician's opening (a farm, a barracks,
    /// then a swordsman), after which the SkirmishAgent takes over; and the WaypointGraph's nodes the tactician routes
    /// its attacks over: the two squad points, each linked both ways to the map's centre and to the creep camp.
    /// </summary>
    public static partial class SkirmishMapScene
    {
        public static readonly Vector2 Centre = new Vector2(Size / 2f, Size / 2f);

        static partial void MakeBots()
        {
            for (var i = 0; i < Bases.Length; i++)
            {
                var player = GameObject.Find("Player" + i).GetComponent<Player>();
                player.GetComponent<Bot>().Placeholders.AddGeneralPlaceholder(new GeneralUpKeepItem
                {
                    Priority = 0,
                    Placeholder = new GeneralPlaceholder(GeneralPlaceholder.PurposeType.SquadPosition, Squads[i], player)
                });
                // A squad is sealed, ready to attack, once it holds more than 4 power (5 swordsmen); the SkirmishAgent
                // raises this by one every two minutes.
                player.GetComponent<AI.Bot.Agents.ArmyAgent>().SquadUpKeep = 4;
                var tactician = player.GetComponent<SkirmishTactician>();
                tactician.BuildQueue = new List<BuildQueueItem>
                {
                    new BuildQueueItem { Product = Races.Farm, Time = 2 },
                    new BuildQueueItem { Product = Races.Barracks, Time = 10 }
                };
                tactician.TrainQueue = new List<TrainQueueItem> { new TrainQueueItem { Product = Races.Soldier, Time = 20 } };
            }

            var graph = GameObject.Find("WaypointGraph").GetComponent<WaypointGraph>();
            var centre = Waypoint(graph, Centre);
            var camp = Waypoint(graph, Camp);
            foreach (var squad in Squads)
            {
                var waypoint = Waypoint(graph, squad);
                waypoint.Connections.Add(centre);
                waypoint.Connections.Add(camp);
                waypoint.Mirror();
            }
        }

        private static Waypoint Waypoint(WaypointGraph graph, Vector2 position)
        {
            var waypoint = new GameObject("Waypoint").AddComponent<Waypoint>();
            waypoint.transform.position = position;
            waypoint.transform.SetParent(graph.transform);
            graph.Nodes.Add(waypoint);
            return waypoint;
        }
    }
}

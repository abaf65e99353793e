using AI.Bot;
using Maps.Components;
using UnityEngine;

namespace Host.Scenes
{
    /// <summary>
    /// What the scene's players hold for their bots: each Bot's squad position (a SquadPosition general placeholder at its
    /// placement's squad point), from which the ArmyAgent forms its squads, as the map editor's players get it
    /// (CustomMap).
    /// </summary>
    public static partial class SkirmishMapScene
    {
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
            }
        }
    }
}

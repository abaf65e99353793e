/*
 * Player contract: a game object, a name, an active flag and a race, relationship checks against
 * ILoyal objects or other players, and army and minimap colors.
 */
using Assemblies.Common.Enums;
using Entities.Components;
using UnityEngine;

public interface IPlayer
{
    GameObject GetGameObject();
    Relation EvaluateRelationship(ILoyal loyal);

    string PlayerName { get; set; }
    bool Active { get; set; }
    Race Race { get; set; }

    bool IsOwnedOrAlly(ILoyal loyal);
    bool IsOwnedOrAlly(IPlayer player);
    bool IsAlly(IPlayer player);
    bool IsOwned(ILoyal loyal);
    bool IsHostile(ILoyal loyal);
    bool IsHostile(IPlayer player);

    bool HasColor();
    Color GetArmyColor();
    Color GetMinimapColor();
}

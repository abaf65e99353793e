/*
 * Ownership contract for loyal objects: exposes a game object, a color and a player, and compares
 * loyalty with another ILoyal or an IPlayer.
 */
using Assemblies.Common.Enums;
using UnityEngine;

namespace Entities.Components
{
    public interface ILoyal
    {
        GameObject GetGameObject();
        Colored Colored{get;}

        IPlayer GetPlayer();

        Relation Evaluate (ILoyal loyal);
        bool IsOwned (ILoyal loyal);
        bool IsOwnedOrAlly (ILoyal loyal);
        bool IsHostile (ILoyal loyal);
        bool IsHostile (IPlayer player);
    }
}

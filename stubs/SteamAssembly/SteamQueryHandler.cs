// Stand-in for the game's Steam assembly: workshop queries, answered at once with "Steam is not available".
using System;
using System.Collections.Generic;
using Assemblies.Common;
using UnityEngine;

namespace Assemblies.Steam
{
    public class SteamQueryHandler : IWorkshopQueryHandler
    {
        public const string NotAvailableMessage = "Steam is not available";

        /// <summary>
        /// Reports failure with no items.
        /// </summary>
        public void QueryItems(MonoBehaviour caller, uint page, Action<bool, string, List<MapItem>> resultAction)
        {
            if (resultAction != null)
            {
                resultAction(false, NotAvailableMessage, new List<MapItem>());
            }
        }

        /// <summary>
        /// Nothing can be subscribed to, so the success action is never called.
        /// </summary>
        public void SubscribeToItem(MonoBehaviour caller, string identifier, Action<CustomMapData> successAction)
        {
            Debug.LogWarning(NotAvailableMessage + ": cannot subscribe to workshop item " + identifier);
        }
    }
}

/*
 * Contract for paging through workshop maps and subscribing to one by identifier, with results
 * delivered through callbacks.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assemblies.Common
{
    public interface IWorkshopQueryHandler
    {
        void QueryItems(MonoBehaviour caller, uint page, Action<bool, string, List<MapItem>> resultAction);
        void SubscribeToItem(MonoBehaviour caller, string identifier, Action<CustomMapData> successAction);
    }
}

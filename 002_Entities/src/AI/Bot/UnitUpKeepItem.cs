/*
 * Serializable pairing of a unit placeholder with an integer priority, holding data only.
 */
using System;
using Maps.Components;
using JetBrains.Annotations;
using UnityEngine;

namespace AI.Bot
{
    [Serializable]
    public class UnitUpKeepItem
    {
        [SerializeField]
        public UnitPlaceholder Placeholder;
        [SerializeField]
        [UsedImplicitly]
        public int Priority;

        public UnitUpKeepItem()
        {
        }
    }
}

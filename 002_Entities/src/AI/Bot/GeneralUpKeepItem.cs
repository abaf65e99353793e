/*
 * Serializable pairing of a general map placeholder with an integer priority, holding data only.
 */
using System;
using Maps.Components;
using JetBrains.Annotations;
using UnityEngine;

namespace AI.Bot
{
    [Serializable]
    public class GeneralUpKeepItem
    {
        [SerializeField]
        public GeneralPlaceholder Placeholder;
        [SerializeField]
        [UsedImplicitly]
        public int Priority;

        public GeneralUpKeepItem()
        {
        }
    }
}

using Entities;
using System;
using UnityEngine;

namespace UI.BottomPanel.MiddlePanel.EntityDetail
{
    /// <summary>
    /// Armor icon type to use in EntityDetail.
    /// </summary>
    [Serializable]
    public struct ArmorIcon
    {
        /// <summary>
        /// Maps an armor type to its icon shown in entity details.
        /// </summary>
        [SerializeField]
        public ArmorType Type;

        [SerializeField]
        public Sprite Icon;
    }
}

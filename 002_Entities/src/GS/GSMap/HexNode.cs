using System;
using System.Collections.Generic;
using UnityEngine;

namespace GS.GSMap
{
    /// <summary>
    /// One cell of the hex graph: its world position, its tile, the neighbouring nodes and the
    /// placeable standing on it. F and G are scratch values of the path search.
    /// </summary>
    [Serializable]
    public class HexNode
    {
        public Vector2 Position;
        public Hex Tile;

        /// <summary>
        /// Filled by HexMap when it builds the graph; not serialized, since nodes refer to each
        /// other.
        /// </summary>
        [NonSerialized] public List<HexNode> Connections = new List<HexNode>();

        [NonSerialized] public GSPlaceable Placeable;

        [NonSerialized] public float F;
        [NonSerialized] public float G;

        /// <summary>
        /// Forest costs two moves, every other tile one.
        /// </summary>
        public int MovementObstruction()
        {
            return Tile != null && Tile.Composition == GSTileComposition.Forest ? 2 : 1;
        }

        /// <summary>
        /// A node is blocked by any placeable standing on it other than the given one (null means
        /// every placeable blocks).
        /// </summary>
        public bool IsBlocked(GSPlaceable mover)
        {
            return Placeable != null && Placeable != mover;
        }
    }
}

using System.Collections.Generic;
using System.Linq;
using GS;
using GS.GSMap;
using Pathfinding.Hex;
using UnityEngine;

namespace Maps.GS
{
    /// <summary>
    /// The hex map of the turn-based prototype. It builds one node per child Hex tile, links the
    /// tiles that touch, puts the placeables of the scene on their nodes and keeps the nodes and
    /// placeables in step as they move.
    /// </summary>
    public class HexMap : MonoBehaviour
    {
        /// <summary>
        /// Neighbours are the tiles closer than this many times the smallest distance between two
        /// tiles.
        /// </summary>
        private const float NeighbourTolerance = 1.2f;

        private readonly List<HexNode> _nodes = new List<HexNode>();
        private float _spacing;

        private static HexMap _default;
        public static HexMap Default
        {
            get
            {
                if (_default == null)
                {
                    _default = FindObjectOfType<HexMap>();
                }
                return _default;
            }
        }

        public List<HexNode> Nodes => _nodes;

        public void Awake()
        {
            _default = this;
            Build();
        }

        public void Start()
        {
            foreach (var placeable in FindObjectsOfType<GSPlaceable>())
            {
                if (placeable.Node == null)
                {
                    var node = GetNode(placeable.transform.position);
                    if (node != null)
                    {
                        Move(placeable, node);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the nodes from the child tiles and hands them to the hex graph for path searches.
        /// </summary>
        private void Build()
        {
            _nodes.Clear();
            foreach (var hex in GetComponentsInChildren<Hex>())
            {
                _nodes.Add(new HexNode {Position = hex.transform.position, Tile = hex});
            }

            _spacing = 0f;
            for (var i = 0; i < _nodes.Count; i++)
            {
                for (var j = i + 1; j < _nodes.Count; j++)
                {
                    var distance = Vector2.Distance(_nodes[i].Position, _nodes[j].Position);
                    if (distance > 0f && (_spacing <= 0f || distance < _spacing))
                    {
                        _spacing = distance;
                    }
                }
            }

            var reach = _spacing * NeighbourTolerance;
            foreach (var node in _nodes)
            {
                node.Connections.Clear();
                node.Connections.AddRange(_nodes.Where(other => other != node && Vector2.Distance(node.Position, other.Position) <= reach));
            }

            if (HexGraph.Default != null)
            {
                HexGraph.Default.Nodes.Clear();
                HexGraph.Default.Nodes.AddRange(_nodes);
            }
        }

        /// <summary>
        /// The node whose tile contains the position, or null outside the map.
        /// </summary>
        public HexNode GetNode(Vector3 position)
        {
            HexNode closest = null;
            var closestDistance = float.MaxValue;
            foreach (var node in _nodes)
            {
                var distance = Vector2.Distance(node.Position, position);
                if (distance < closestDistance)
                {
                    closest = node;
                    closestDistance = distance;
                }
            }

            // A single tile map has no spacing; its tile is taken to be one unit wide.
            var radius = _spacing > 0f ? _spacing * 0.5f : 0.5f;
            return closestDistance <= radius * 1.16f ? closest : null;
        }

        /// <summary>
        /// Moves the placeable from its node to the given one.
        /// </summary>
        public void Move(GSPlaceable placeable, HexNode node)
        {
            if (placeable.Node != null && placeable.Node.Placeable == placeable)
            {
                placeable.Node.Placeable = null;
            }

            placeable.Node = node;
            if (node != null)
            {
                node.Placeable = placeable;
            }
        }

        public List<Hex> NodesToHexes(IEnumerable<HexNode> nodes)
        {
            return nodes.Where(node => node != null && node.Tile != null).Select(node => node.Tile).ToList();
        }
    }
}

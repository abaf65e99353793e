/*
 * Splits the map into 8-by-8 world-unit cells and counts the forest colliders in each cell, once,
 * at the end of the first frame after Start. BestPositionFrom then searches outward from a point
 * for the nearest dense cell and returns a spot just off that cell toward the caller. Until the
 * scan has run, _nodes is null, lookups give null and BestPositionFrom gives Vector2.zero.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Maps;
using UnityEngine;
using Utils;

namespace AI.Bot.Utils
{
    [RequireComponent(typeof(Map))]
    public class ForestationMap : MonoBehaviour
    {
        private Map _map => GetComponent<Map>();
        private const int _size = 8;
        private ForestationNode[,] _nodes;
        /// <summary>
        /// Rounded up so that a partial strip at the edge still gets a cell. For example, 50 map
        /// columns give ceil(6.25) = 7.
        /// </summary>
        private int _columns => (int)Mathf.Ceil(_map.Columns / 8f);
        private int _rows => (int)Mathf.Ceil(_map.Rows / 8f);

        public void Start()
        {
            StartCoroutine(_updateMap());
        }

        protected IEnumerator _updateMap()
        {
            yield return new WaitForEndOfFrame();
            _nodes = new ForestationNode[_columns, _rows];

            for (var x = 0; x < _columns; x++)
            {
                for (var y = 0; y < _rows; y++)
                {
                    // Density is the number of forest colliders touching the cell's 8-by-8 box. It
                    // is measured only in this single pass, so trees removed later still count.
                    var trees = Physics2D.OverlapBoxAll(
                        new Vector2(x * 8 + 4, y * 8 + 4),
                        new Vector2(8, 8), 0f
                      , Mask.Forest.GetMask());
                    _nodes[x, y] = new ForestationNode
                    {
                        Density = trees.Length,
                        X = x,
                        Y = y,
                        Center = new Vector2(x * 8 + 4, y * 8 + 4)
                    };
                }
            }
        }

        public Vector2 BestPositionFrom(Vector2 from)
        {
            // Search squares grow from radius 1 to 5 cells. In each square, cells are tried
            // nearest first, and the first with more than 10 colliders wins. The result lies 6.4
            // units from that cell's centre toward from; for example, centre (12,12) and from
            // (30,12) give (18.4,12).
            for (var i = 1; i < 6; i++)
            {
                var nodeBound = BoundNodes(GetNode(from), i);
                var orderedNodes = nodeBound.OrderBy(node => Vector2.Distance(node.Center, from));
                foreach (var forestationNode in orderedNodes)
                {
                    if (forestationNode.Density > 10)
                    {
                        return forestationNode.Center + (from - forestationNode.Center).normalized * 8 * 0.8f;
                    }
                }
            }

            return Vector2.zero;
        }

        private ForestationNode GetNode(Vector2 position)
        {
            return GetNode(Mathf.FloorToInt(position.x / 8), Mathf.FloorToInt(position.y / 8));
        }

        private ForestationNode GetNode(int x, int y)
        {
            return _nodes != null && x >= 0 && x < _columns && y >= 0 && y < _rows ? _nodes[x, y] : null;
        }

        private List<ForestationNode> BoundNodes(ForestationNode node, int distance)
        {
            var bounds = new List<ForestationNode>();
            if (node == null) return bounds;
            // Indices run from X - distance up to X + distance - 1, so distance 1 around column 5
            // covers columns 4 and 5. Cells off the grid are skipped.
            for (var i = node.X - distance; i < node.X + distance; i++)
            {
                for (var j = node.Y - distance; j < node.Y + distance; j++)
                {
                    var boundNode = GetNode(i, j);
                    if (boundNode != null) bounds.Add(boundNode);
                }
            }

            return bounds;
        }

        void OnDrawGizmos()
        {
            if (_nodes == null) return;
            for (var x = 0; x < _columns; x++)
            {
                for (var y = 0; y < _rows; y++)
                {
                    Gizmos.color = Color.red;
                    // Colour thresholds are red up to 3, blue 4 to 10, yellow 11 to 20 and green
                    // above 20. Yellow and green are the cells BestPositionFrom accepts.
                    if (_nodes[x, y].Density > 3) Gizmos.color = Color.blue;
                    if (_nodes[x, y].Density > 10) Gizmos.color = Color.yellow;
                    if (_nodes[x, y].Density > 20) Gizmos.color = Color.green;
                    Gizmos.DrawWireCube(new Vector3(x * 8 + 4, y * 8 + 4, 0),
                        new Vector3(7.9f, 7.9f, 0));
                }
            }
        }
    }

    public class ForestationNode
    {
        public int X, Y, Density;
        public Vector2 Center;
    }
}

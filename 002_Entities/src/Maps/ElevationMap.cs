/*
 * Stores an integer height for every grid corner of the sibling Map, so a Columns × Rows map has
 * (Columns + 1) × (Rows + 1) entries in the serialized Nodes list, laid out row by row. Positions
 * are truncated to corner coordinates and turned into list indexes by _pointToIndex. Elevate,
 * Flatten and Set write heights through that index, while GetElevation reads a cell as the highest
 * of its four corners. InitNodes must run after the Map's size changes so that indexes stay in
 * range.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Maps
{
  [RequireComponent(typeof(Map))]
  public class ElevationMap : MonoBehaviour
  {
    /// <summary>
    /// Index = y * (Columns + 1) + x, so with Columns = 100 corner (3, 2) sits at 2 * 101 + 3 =
    /// 205. The list is hidden in the inspector but serialized, so heights persist with the scene.
    /// </summary>
    [SerializeField] [HideInInspector] public List<int> Nodes = new List<int>();
    /// <summary>
    /// Scratch list reused by GetPoints; each call clears it, so a caller still holding an earlier
    /// result sees it overwritten.
    /// </summary>
    private readonly List<int> _points = new List<int>(4);

    /// <summary>
    /// Unity also calls this when the component is reset in the editor; clearing first makes
    /// InitNodes refill every corner with height 0.
    /// </summary>
    public void Reset()
    {
      Nodes.Clear();
      InitNodes();
    }

    /// <summary>
    /// Trims the list or pads it with zeros to match the current size, but never remaps existing
    /// values, so after a resize old heights stay at their old indexes, which now belong to
    /// different corners.
    /// </summary>
    public void InitNodes()
    {
      var map = GetComponent<Map>();
      var nodesCount = (map.Columns + 1) * (map.Rows + 1);

      if (Nodes.Count == nodesCount) return;
      if (Nodes.Count > nodesCount)
      {
        Nodes.RemoveRange(nodesCount, Nodes.Count - nodesCount);
      }

      if (Nodes.Count < nodesCount)
      {
        Nodes.AddRange(Enumerable.Repeat(0, nodesCount - Nodes.Count));
      }
    }

    public void Suppress(Vector2 position, bool suppress)
    {
      // Forwards to the first MutableMap on this object whose ElevationMap member is true; LINQ
      // First throws if there is none.
      GetComponents<MutableMap>().First(map => map.ElevationMap).Suppress(position, suppress);
    }

    public bool IsSuppress(Vector2 position)
    {
      return GetComponents<MutableMap>().First(map => map.ElevationMap).IsSuppress(position);
    }

    public void Elevate(Vector2 position, int floor = 1)
    {
      Elevate(position, new List<Vector2>(), floor);
    }

    public void Set(Vector2 position, int floor = 0)
    {
      var index = _vectorToIndex(position);
      if (index != -1)
      {
        Nodes[index] = floor;
      }
    }

    /// <summary>
    /// Only raises a corner, leaving one that is already higher than floor alone. affectedPositions
    /// records each written corner so repeated calls within one operation skip it. floor is clamped
    /// to 0..10, and a floor of 0 does nothing.
    /// </summary>
    public void Elevate(Vector2 position, List<Vector2> affectedPositions, int floor = 1)
    {
      floor = Mathf.Clamp(floor, 0, 10);
      var index = _vectorToIndex(position);

      if (affectedPositions.Contains(position))
      {
        return;
      }

      if (floor <= 0)
      {
        return;
      }

      if (index != -1)
      {
        if (Nodes[index] > floor) return;
        Nodes[index] = floor;
        affectedPositions.Add(position);
      }
    }

    /// <summary>
    /// Mirror of Elevate: it only lowers a corner, never raises one already below floor, and
    /// records the position once written.
    /// </summary>
    public void Flatten(Vector2 position, List<Vector2> affectedPositions, int floor = 0)
    {
      floor = Mathf.Clamp(floor, 0, 10);
      var index = _vectorToIndex(position);

      if (affectedPositions.Contains(position))
      {
        return;
      }

      if (floor < 0)
      {
        return;
      }

      if (index != -1)
      {
        if (Nodes[index] < floor) return;
        Nodes[index] = floor;
        affectedPositions.Add(position);
      }
    }

    /// <summary>
    /// A cell's height is the highest of its corners that lie inside the grid; a null node yields
    /// an empty point list and so a height of 0.
    /// </summary>
    public int GetElevation(Node node)
    {
      var indexes = GetPoints(node).ToList();
      return indexes.Any() ? indexes.Max(i => Nodes[i]) : 0;
    }

    public int GetElevation(Vector2 position)
    {
      return GetElevation(GetComponent<Map>().GetNode(position));
    }

    public int GetElevation(int index)
    {
      return Nodes[index];
    }

    public IEnumerable<int> GetPoints(Node node)
    {
      _points.Clear();

      if (node == null)
      {
        return _points;
      }

      // Corners are gathered in the order (X+1, Y+1), (X, Y+1), (X+1, Y), (X, Y); any that fall
      // outside the grid give -1 and are skipped.
      if (_pointToIndex(node.X + 1, node.Y + 1) >= 0)
      {
        _points.Add(_pointToIndex(node.X + 1, node.Y + 1));
      }

      if (_pointToIndex(node.X, node.Y + 1) >= 0)
      {
        _points.Add(_pointToIndex(node.X, node.Y + 1));
      }

      if (_pointToIndex(node.X + 1, node.Y) >= 0)
      {
        _points.Add(_pointToIndex(node.X + 1, node.Y));
      }

      if (_pointToIndex(node.X, node.Y) >= 0)
      {
        _points.Add(_pointToIndex(node.X, node.Y));
      }

      return _points;
    }

    /// <summary>
    /// True when any corner of the cell differs from the first one gathered; false for a null node,
    /// because the point list is then empty.
    /// </summary>
    public bool HeightDifference(Node node)
    {
      var res = GetPoints(node);
      return res.Any(i => Nodes[res.First()] != Nodes[i]);
    }

    private int _vectorToIndex(Vector2 position)
    {
      // The cast truncates toward zero, so (3.9, 2.1) maps to corner (3, 2) and -0.5 maps to 0.
      return _pointToIndex((int) position.x, (int) position.y);
    }

    public int _pointToIndex(int x, int y)
    {
      var map = GetComponent<Map>();
      // Corners run from 0 to Columns and from 0 to Rows inclusive, one more than the cell range.
      // The later Count check also returns -1 while Nodes has not yet been sized by InitNodes.
      if (x > map.Columns || x < 0) return -1;
      if (y > map.Rows || y < 0) return -1;
      var index = y * (map.Columns + 1) + x;
      if (index < 0 || index >= Nodes.Count)
      {
        index = -1;
      }

      return index;
    }

    public int Get(Vector2 position)
    {
      var index = _vectorToIndex(position);
      return index == -1 ? 0 : Nodes[index];
    }

    private void OnDrawGizmos()
    {
      if (Nodes == null || Nodes.Count == 0) return;
      for (var i = 0; i <= GetComponent<Map>().Columns; i++)
      {
        for (var j = 0; j <= GetComponent<Map>().Rows; j++)
        {
          // Heights 0 to 3 get their own colour; any other height keeps the colour that was set
          // for the previous sphere.
          switch (Nodes[_pointToIndex(i, j)])
          {
            case 0:
              Gizmos.color = Color.white;
              break;
            case 1:
              Gizmos.color = Color.blue;
              break;
            case 2:
              Gizmos.color = Color.red;
              break;
            case 3:
              Gizmos.color = Color.green;
              break;
          }

          Gizmos.DrawSphere(new Vector3(i, j), 0.1f);
        }
      }
    }
  }
}

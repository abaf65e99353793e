/*
 * Searches outward from a start node, in order of straight-line distance from it, for a node that
 * is within 1.2 units of a collider on the layer mask, has no T on the given layer and level, and
 * is not ground-blocked. Flood drives a priority queue of FloodNode records, and the dictionary
 * gives each grid node a single record. FloodAround examines one record at a time and spreads the
 * search onward only from ground-blocked nodes.
 */
using System.Collections.Generic;
using Assets.Scripts.Maps;
using UnityEngine;
using Utils;

namespace Maps
{
  /// <summary>
  /// Search record for one grid node; comparison uses Distance alone, so nodes at equal distance
  /// rank equal.
  /// </summary>
  public class FloodNode : System.IComparable<FloodNode>
  {
    public int Index;
    public float Distance;
    /// <summary>
    /// Set when the record is processed; only unprocessed neighbours are queued.
    /// </summary>
    public bool Processed;
    public Node Node;

    public FloodNode(int index, float distance, Node node)
    {
      Index = index;
      Distance = distance;
      Node = node;
    }

    public Node GetNode()
    {
      return Node;
    }

    public int CompareTo(FloodNode otherNode)
    {
      if (Distance < otherNode.Distance) return -1;
      if (Distance > otherNode.Distance) return 1;
      return 0;
    }
  }

  public class FloodSearch
  {
    public Vector3 FloodOrigin;
    public readonly PriorityQueue<FloodNode> ProcessQueue = new PriorityQueue<FloodNode>();
    public readonly Dictionary<int, FloodNode> FloodedNodes = new Dictionary<int, FloodNode>(50);

    private FloodNode GetFloodNode(Node node)
    {
      // The key is X * Rows + Y, which is unique per node because Y < Rows. Distance is fixed when
      // the record is created and measured from FloodOrigin, so FloodOrigin must be set first.
      var id = node.X * Map.Default.Rows + node.Y;
      if (!FloodedNodes.ContainsKey(id))
        FloodedNodes.Add(id, new FloodNode(id, Vector3.Distance(FloodOrigin, node.Position), node));

      return FloodedNodes[id];
    }

    public Node FindFloodSource(Vector3 projectFrom, Vector3 projectTowards, int layerMask)
    {
      var direction = projectTowards - projectFrom;
      // The ray reaches 5 units past the target. On a hit, the source node is taken 1.4 units back
      // from the hit object's position along the ray, on the side facing projectFrom. Null is
      // returned when nothing is hit or that point is off the grid.
      var hit = Physics2D.Raycast(projectFrom, direction, Vector3.Distance(projectFrom, projectTowards) + 5,
        layerMask);

      if (hit.collider != null) return Map.Default.GetNode(hit.transform.position - direction.normalized * 1.4f);

      return null;
    }

    public Node Flood<T>(Node floodSource, Layer layer, LayerLevel level, int layerMask)
    {
      FloodOrigin = floodSource.Position;
      // FloodOrigin is set before the first record is made because GetFloodNode reads it; clearing
      // both collections keeps records from an earlier search out.
      ProcessQueue.Clear();
      FloodedNodes.Clear();
      ProcessQueue.Enqueue(GetFloodNode(floodSource));

      while (ProcessQueue.Count > 0)
      {
        var queuedFloodNode = ProcessQueue.Dequeue();

        var hit = FloodAround<T>(queuedFloodNode, layer, level, layerMask);
        if (hit != null) return hit.GetNode();
      }

      return null;
    }

    public FloodNode FloodAround<T>(FloodNode floodNode, Layer layer, LayerLevel level, int layerMask)
    {
      floodNode.Processed = true;

      // A node lacking T that touches a masked collider is returned if its ground layer is free.
      // If its ground layer is blocked, it instead queues its eight neighbours. Any other node
      // ends that branch of the search.
      if (!floodNode.GetNode().Has<T>(layer, level))
        if (Physics2D.OverlapCircle(floodNode.GetNode().Position, 1.2f, layerMask))
        {
          if (!floodNode.GetNode().IsBlocked(Layer.Ground)) return floodNode;

          // Flood is blocked
          // Add surrounding nodes for later processing
          var surroundingNodes = Map.Default.BoundNodes(floodNode.GetNode(), 1, 1, 1);
          foreach (var node in surroundingNodes)
            if (!GetFloodNode(node).Processed)
              ProcessQueue.Enqueue(GetFloodNode(node));
        }

      return null;
    }
  }
}

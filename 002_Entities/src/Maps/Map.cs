/*
 * Holds the Columns × Rows grid of Node objects that tracks what occupies each cell, and serves as
 * the scene-wide map reached through Default. When a save is loaded, Awake applies the saved data;
 * Reconstruct then rebuilds every Node, registers the grid-confined objects and tiles already
 * under the map, and sizes the MutableMap and ElevationMap components. Start afterwards replaces
 * all pathfinding graphs with a fresh ground grid graph. Place and Delete move objects in and out
 * of the scene while keeping node occupancy in step. Both work out a footprint's nodes from the
 * object's current position and size, so an object must still sit where it was placed when it is
 * removed.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Entities.Buildings;
using Entities.Units;
using EventManagement.Data;
using Level.Objectives;
using MutableContexts;
using Objects;
using Placeables;
using Placeables.Components;
using Services;
using Utils;
using UI.GameMenu.Components;
using Pathfinding;
using UnityEngine;

namespace Maps
{
  public class Map : MonoBehaviour
  {
    public int Columns = 100;
    public int Rows = 100;
    [SerializeField] public MutableMap GroundMutableMap;
    [SerializeField] private GameObject _tileParentGameObject;
    [SerializeField] private GameObject _treeParentGameObject;
    [SerializeField] public ResourceTree TreePrefab;
    /// <summary>
    /// Indexed [x, y]; null until Reconstruct runs.
    /// </summary>
    private Node[,] _nodes;
    private Bounds _bounds;
    /// <summary>
    /// Shared result list for BoundNodes, cleared on each call.
    /// </summary>
    private List<Node> _borderNodes = new List<Node>();
    private static Map _default;
    private ElevationMap _elevationMap;

    public Transform TreeParentTransform => _treeParentGameObject.transform;

    public Node[,] Nodes => _nodes;

    public Bounds Bounds
    {
      get
      {
        // Built lazily, with a centre within 1 unit of the origin read as not yet computed. For a
        // 100 × 100 map the box is centred at (50, 50) and spans 99 × 99.
        if (_bounds.center.sqrMagnitude < 1) _bounds = new Bounds(new Vector2(Columns / 2f, Rows / 2f), new Vector2(Columns - 1, Rows - 1));
        return _bounds;
      }
    }

    public static Map Default
    {
      get
      {
        // Finds the scene's Map on first use and rebuilds its nodes if Awake has not run yet, so
        // callers that arrive before Awake still get a usable grid. Unity's null check also treats
        // a destroyed map as null.
        if (_default == null) _default = FindObjectOfType<Map>();
        if (_default != null && _default._nodes == null) _default.Reconstruct();
        return _default;
      }
    }

    public ElevationMap ElevationMap
    {
      get
      {
        if (_elevationMap == null) _elevationMap = GetComponent<ElevationMap>();
        return _elevationMap;
      }
    }

    public void Awake()
    {
      // Set before the save is applied, so anything that reaches Map.Default during loading gets
      // this instance.
      _default = this;

      // Saved map, objective and unit flow data are applied before Reconstruct, so the node
      // occupancy built next reflects the scene as it stands after loading.
      if (MenuContext.Default != null && MenuContext.Default.HasGameSave)
      {
        var aiPlayers = MenuContext.Default.MapSave.OnAwakeSetupMap(this, PlayerManager.Default.GetAllPlayers());

        var objectives = ObjectiveManager.Default.transform.GetComponentsInChildren<Objective>();
        foreach (var objective in MenuContext.Default.ObjectivesSaves) objective.OnAwakeSetupObjective(objectives, aiPlayers);

        var units = ZallaraGameAssetProvider.Default.FindAllInActiveScene<UnitFlowData>();
        foreach (var data in MenuContext.Default.FlowDataSaves) data.OnAwakeSetupUnitFlowData(units, aiPlayers);

        var unitCollections = ZallaraGameAssetProvider.Default.FindAllInActiveScene<UnitCollectionFlowData>();
        foreach (var data in MenuContext.Default.FlowDataSaves) data.OnAwakeSetupUnitFlowDataCollection(unitCollections, aiPlayers);
      }

      Reconstruct();
    }

    void OnDestroy()
    {
      // Clearing the static makes the next Default lookup search the scene again.
      _default = null;
    }

    public void Start()
    {
      _ensurePathfinding();
    }

    private void _ensurePathfinding()
    {
      // The graphs are copied into a separate list first, so removing them does not alter the
      // collection being looped over.
      var graphs = AstarPath.active.data.graphs.ToList().AsReadOnly();
      foreach (var graph in graphs)
      {
        AstarPath.active.data.RemoveGraph(graph);
      }

      var groundGraph = _createPathfindingGraph(WalkableOn.Land);
      // The ground graph marks cells unwalkable with 2D ray tests against the GroundBlock mask,
      // connects each node to eight neighbours, and draws no debug meshes or connections.
      groundGraph.collision.use2D = true;
      groundGraph.collision.type = ColliderType.Ray;
      groundGraph.name = "GroundGraph";
      groundGraph.collision.mask = Mask.GroundBlock.GetMask();
      groundGraph.showMeshOutline = false;
      groundGraph.showMeshSurface = false;
      groundGraph.showNodeConnections = false;
      groundGraph.neighbours = NumNeighbours.Eight;

      // The scan runs after the next fixed-update step rather than inside Start.
      StartCoroutine(ScanPathfindingGraph());
    }

    private static IEnumerator ScanPathfindingGraph()
    {
      yield return new WaitForFixedUpdate();
      AstarPath.active.Scan();
    }

    private ZallaraGridGraph _createPathfindingGraph(WalkableOn walkableOn)
    {
      var graph = (ZallaraGridGraph) AstarPath.active.data.AddGraph(typeof(ZallaraGridGraph));
      graph.SetWalkableOn(walkableOn);
      graph.SetDimensions(Columns, Rows, 1);
      graph.nodeSize = 0.5f;
      graph.center = new Vector3(Columns / 2f, Rows / 2f);
      // Rotating 90 degrees about X lays the grid in the XY plane of this 2D map, centred on it.
      graph.rotation = new Vector3(90, 0, 0);

      return graph;
    }

    public void Reconstruct()
    {
      // The tile parent ends up first among the map's children and the tree parent second.
      _treeParentGameObject.transform.SetAsFirstSibling();
      _tileParentGameObject.transform.SetAsFirstSibling();
      _nodes = new Node[Columns, Rows];
      for (var i = 0; i < Columns; i++)
      for (var j = 0; j < Rows; j++)
        _nodes[i, j] = new Node(new Vector3(i, j));

      // Each grid-confined child marks every node of its footprint, while each tile marks only the
      // single node under it.
      foreach (var confined in GetComponentsInChildren<GridConfined>())
      foreach (var node in GetObjectNodes(confined, GetConfinedNode(confined)))
        node.Set(confined);

      foreach (var ctxMutable in _tileParentGameObject.GetComponentsInChildren<AContextMutable>())
      {
        var node = GetConfinedNode(ctxMutable.transform.position, Vector2.one);
        if (node != null) node.Set(ctxMutable);
      }

      // Runs after the nodes exist, so each layered map and the elevation map match the current
      // Columns and Rows.
      foreach (var map in GetComponents<MutableMap>()) map.InitNodes();

      if (GetComponent<ElevationMap>() != null) GetComponent<ElevationMap>().InitNodes();
    }

    public GameObject GetTilesParent()
    {
      return _tileParentGameObject;
    }

    public void RemoveAllTiles()
    {
      var tilesParentTransform = _tileParentGameObject.transform;
      int childCount = tilesParentTransform.childCount;
      // Destroy only takes effect at the end of the frame, so DetachChildren empties the parent at
      // once and childCount reads 0 straight away.
      for (int i = childCount - 1; i >= 0; i--)
      {
        Object.Destroy(tilesParentTransform.GetChild(i).gameObject);
      }
      tilesParentTransform.DetachChildren();
    }

    public void RemoveAllTrees()
    {
      var treesParentTransform = TreeParentTransform;
      int childCount = treesParentTransform.childCount;
      for (int i = childCount - 1; i >= 0; i--)
      {
        Object.Destroy(treesParentTransform.GetChild(i).gameObject);
      }
      treesParentTransform.DetachChildren();
    }

    public void RemoveAllBuildings()
    {
      // Includes inactive objects; unparenting first takes them out of the hierarchy immediately,
      // since Destroy is deferred.
      var buildings = transform.GetComponentsInChildren<Building>(true);
      foreach (var building in buildings)
      {
        building.transform.SetParent(null);
        Object.Destroy(building.gameObject);
      }
    }

    public void RemoveAllUnits()
    {
      var units = transform.GetComponentsInChildren<Unit>(true);
      foreach (var unit in units)
      {
        unit.transform.SetParent(null);
        Object.Destroy(unit.gameObject);
      }
    }

    public void RemoveAllPickables()
    {
      var pickables = transform.GetComponentsInChildren<Pickable>(true);
      foreach (var pickable in pickables)
      {
        pickable.transform.SetParent(null);
        Object.Destroy(pickable.gameObject);
      }
    }

    public Node GetNode(Vector3 position)
    {
      // Coordinates are truncated, so (2.7, 3.2) gives node (2, 3).
      return GetNode((int) position.x, (int) position.y);
    }

    public Node GetNode(int x, int y)
    {
      if (_nodes == null)
      {
        Debug.LogError("Map nodes are null!");
      }
      
      // Anything outside 0..Columns-1 and 0..Rows-1 returns null, as does a map that has not been
      // built yet.
      return _nodes != null && x >= 0 && x < Columns && y >= 0 && y < Rows ? _nodes[x, y] : null;
    }

    public BuildableOn GetBuildableOn(Node node)
    {
      // Returns None when there is no ground map or no node.
      return GroundMutableMap == null || node == null ? BuildableOn.None : GroundMutableMap.GetBuildableOn(node);
    }

    public Vector2 ProjectPosition(Vector3 size, Vector3 position)
    {
      // Snaps the position so the footprint's lower-left corner lands on whole numbers. Size (2,
      // 2) at (3.7, 4.2) gives corner (2.7, 3.2); subtracting (0.7, 0.2) yields (3, 4). Size (1,
      // 1) at (3.7, 4.2) gives (3.5, 3.5).
      var origin = position - size / 2;
      return position - new Vector3(origin.x % 1, origin.y % 1);
    }

    public Vector2 ProjectConfinedPosition(Vector3 position, Vector3 size)
    {
      position = ProjectPosition(size, position);
      // Clamps the centre so the whole footprint stays inside 0..Columns and 0..Rows.
      return new Vector2(Mathf.Clamp(position.x, size.x / 2, Columns - size.x / 2),
        Mathf.Clamp(position.y, size.y / 2, Rows - size.y / 2));
    }

    public Node GetConfinedNode(GridConfined gridConfined)
    {
      if (gridConfined == null) return null;
      return GetConfinedNode(gridConfined.transform.position, gridConfined.Size.GetSize());
    }

    public Node GetConfinedNode(Vector2 position, Vector2 size)
    {
      // Returns the node at the footprint's lower-left corner, clamped so the footprint fits the
      // grid. Position (5.5, 5.5) with size (2, 2) gives (4.5, 4.5), which is node (4, 4); an x of
      // 0.3 with width 2 is clamped to 0.
      var origin = new Vector2(Mathf.Clamp(position.x - size.x / 2, 0, Columns - size.x),
        Mathf.Clamp(position.y - size.y / 2, 0, Rows - size.y));
      return GetNode(origin);
    }

    public List<Node> BoundNodes(Node node, int width, int height, int distance)
    {
      return BoundNodes(node, width, height, distance, null);
    }


    /// <summary>
    /// Grid-confined objects fill their footprint, context mutables fill one node, and anything
    /// else is placed freely under the tree parent or the map itself. The first two branches return
    /// before updateGraph is read, so it only stops the collider being enabled for free placement.
    /// </summary>
    public void Place(Placeable placeableToPlace, Vector2 position, bool updateGraph = true)
    {
      var gridConfined = placeableToPlace.GetComponent<GridConfined>();

      if (gridConfined != null)
      {
        var node = GetConfinedNode(position, gridConfined.Size.GetSize());
        Place(gridConfined, node);
        return;
      }

      var contextMutable = placeableToPlace.GetComponent<AContextMutable>();

      if (contextMutable != null)
      {
        var node = GetConfinedNode(position, Vector2.one);
        Place(contextMutable, node);
        return;
      }

      placeableToPlace.transform.position = position;
      placeableToPlace.transform.SetParent(placeableToPlace.GetComponent<ResourceTree>() != null
        ? _treeParentGameObject.transform
        : transform, true);
      placeableToPlace.UpdateSortingOrder();

      if (!updateGraph) return;

      var placeable = placeableToPlace.GetComponent<Base>();
      if (placeable != null) placeable.EnableCollider();
    }

    public void Delete(GridConfined confined)
    {
      // Metadata is removed before Destroy, while the transform still gives the original
      // footprint.
      DeleteMetadata(confined);
      var placeable = confined.GetComponent<Base>();
      if (placeable != null) placeable.DisableCollider();
      Destroy(confined.gameObject);
    }

    public void Delete(Placeable placeable)
    {
      var confined = placeable.GetComponent<GridConfined>();
      if (confined != null)
      {
        Delete(confined);
      }
      else
      {
        var p = placeable.GetComponent<Base>();
        if (p != null) p.DisableCollider();
        Destroy(placeable.gameObject);
      }
    }

    public void DeleteMetadata(Node node, Layer layer, LayerLevel level)
    {
      // Clears the whole footprint of the GridConfined found on this node's layer and level, not
      // just this one node.
      if (!node.Has<GridConfined>(layer, level))
      {
        return;
      }

      var confined = node.Get<GridConfined>(layer, level);
      DeleteMetadata(confined);
    }

    public void DeleteMetadata(GridConfined confined)
    {
      if (confined == null)
      {
        return;
      }

      Remove(confined);
    }

    public void Delete(AContextMutable aContextMutable, bool immediate = false)
    {
      if (aContextMutable == null) return;
      Remove(aContextMutable);

      // The immediate path destroys the object at once and does not disable its collider.
      if (immediate)
      {
        DestroyImmediate(aContextMutable.gameObject);
      }
      else
      {
        var placeable = aContextMutable.GetComponent<Base>();
        if (placeable != null) placeable.DisableCollider();
        Destroy(aContextMutable.gameObject);
      }
    }

    private void Place(GridConfined confined, Node node)
    {
      if (node == null)
      {
        Debug.LogWarning($"Map.Place() -> placeable - {confined.name} - node is null");
        return;
      }

      // Occupancy is set before the transform moves; the snapped position puts the footprint's
      // lower-left corner on node.
      node.Set(confined);
      confined.transform.position = GetPlaceablePosition(confined, node);
      confined.transform.SetParent(transform, true);
      confined.GetComponent<Placeable>().UpdateSortingOrder();

      foreach (var pNode in GetObjectNodes(confined, node)) pNode.Set(confined);

      var colliderToggle = confined.GetComponent<Base>();
      if (colliderToggle != null) colliderToggle.EnableCollider();
    }

    public void Place(AContextMutable aContextMutable, Node node)
    {
      if (node == null)
      {
        Debug.LogWarning($"Map.Place() -> AContextMutable - {aContextMutable.name} - node is null");
        return;
      }

      node.Set(aContextMutable);
      // Node position plus (0.5, 0.5) is the cell centre, which ProjectPosition with size 1 leaves
      // unchanged.
      aContextMutable.transform.position = ProjectPosition(Vector3.one, node.Position + Vector2.one / 2);
      aContextMutable.transform.SetParent(_tileParentGameObject.transform, true);
      aContextMutable.UpdateSortingOrder();
    }

    private void Remove(GridConfined confined)
    {
      Node node = GetConfinedNode(confined);
      if (node == null)
      {
        return;
      }
      
      foreach (var pNode in GetObjectNodes(confined, node))
      {
        pNode.Remove(confined);
      }
    }

    private void Remove(AContextMutable aContextMutable)
    {
      var node = GetConfinedNode(aContextMutable.transform.position, Vector2.one);
      if (node == null)
      {
        return;
      }

      node.Remove(aContextMutable);
    }

    private List<Node> GetObjectNodes(GridConfined confined, Node node)
    {
      List<Node> nodes = new List<Node>();
      if (confined == null)
      {
        return nodes;
      }
      else if (node == null)
      {
        return nodes;
      }

      // Covers Width × Height nodes starting at node and drops any off the grid; a 2 × 3 object at
      // (4, 4) covers x 4..5 and y 4..6.
      for (int x = node.X; node.X + confined.Width > x; x++)
      for (int y = node.Y; node.Y + confined.Height > y; y++)
      {
        var tempNode = GetNode(new Vector3(x, y));
        if (tempNode != null) nodes.Add(tempNode);
      }

      return nodes;
    }

    private Vector3 GetPlaceablePosition(GridConfined confined, Node node)
    {
      return ProjectPosition(confined.Size.GetSize(), node.Position + confined.Size.GetSize() / 2);
    }

    private List<Node> BoundNodes(Node node, int width, int height, int distance, Node excludeNode)
    {
      // Collects nodes within distance of the width × height block at node but outside the block
      // itself, skipping off-grid nodes and excludeNode. For node (5, 5) with width and height 1
      // and distance 1, the loops span 4..6 on both axes and drop (5, 5), leaving up to 8 nodes.
      // The shared list is cleared on every call, so a caller must finish with one result before
      // asking for another.
      _borderNodes.Clear();

      for (int i = node.X - distance; i < width + node.X + distance; i++)
      for (int j = node.Y - distance; j < height + node.Y + distance; j++)
      {
        if (node.X <= i && i < node.X + width && node.Y <= j && j < node.Y + height) continue;
        Node tempNode = GetNode(i, j);

        if (tempNode != null && tempNode != excludeNode) _borderNodes.Add(GetNode(i, j));
      }

      return _borderNodes;
    }
  }
}

/*
 * Keeps a UI list with one item per player under the editor's players container, skipping that
 * container's first two children. The list is rebuilt when the component is activated, after a
 * player is added and whenever the active player changes. Each item's collapse state is carried
 * across rebuilds by its list position. Static helpers copy marker positions into a player's
 * skirmish placement data and draw team lines between main building markers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assemblies.Common;
using Assemblies.Common.Enums;
using Configuration;
using JetBrains.Annotations;
using Maps;
using MapEditor.Common;
using Skirmish;
using UnityEngine;

namespace MapEditor.Components.PlayerEditor
{
  /// <summary>
  /// This component is responsible for UI related to adding and managing players in MapEditor.
  /// </summary>
  public class PlayerEditor : AMapEditorComponent
  {
    /// <summary>
    /// ClearList reads a PlayerItem from every child here, so this container must hold only player
    /// items.
    /// </summary>
    [SerializeField]
    private Transform _prefabContainer = null;

    [SerializeField]
    private GameObject _playerItemPrefab = null;


    /// <summary>
    /// Called by Unity when object is loaded.
    /// </summary>
    private void Awake()
    {
      // Empties the list at load time; the returned collapse states are not needed here.
      ClearList();
    }


    /// <summary>
    /// Called when component gets interactable.
    /// </summary>
    public override void OnActivated()
    {
      InitList();
    }


    /// <summary>
    /// Called when "Add Player" button is clicked.
    /// </summary>
    [UsedImplicitly]
    public void OnAddPlayerClick()
    {
      // Get next available player color
      int index = MapEditor.Default.PlayersContainer.childCount - 2; // Need to skip neutral player 
      SkirmishPlacement placement = new SkirmishPlacement();
      // All three placements of the new player start at the map's centre, to be moved later by its
      // markers.
      placement.Player = placement.Peasants = placement.Squad = Map.Default.Bounds.center;
      // The colour index is the child count minus two; with three children, the new player takes
      // colour entry 1.
      MapEditor.Default.AddPlayer(MapEditor.Default.ColorConfig.PlayerColors[index].Name, placement);

      InitList();
    }


    public void InitList()
    {
      // Clear list return collapse states
      Dictionary<int, bool> collapseStates = ClearList();

      // Populate list
      int playerCount = MapEditor.Default.PlayersContainer.childCount;
      // Items are offered every colour except the one named "None".
      List<PlayerColor> playerColors = MapEditor.Default.ColorConfig.PlayerColors.Where(c => c.Name != "None").ToList(); // Neutral player
      for (int i = 2; i < playerCount; i++)
      {
        Player player = MapEditor.Default.PlayersContainer.GetChild(i).GetComponent<Player>();
        PlayerItem playerItem = Instantiate(_playerItemPrefab).GetComponent<PlayerItem>();

        // States are keyed by list position, i.e. child index minus two; a player with no saved
        // state, such as a newly added one, starts collapsed.
        bool isCollapsed = !collapseStates.ContainsKey(i - 2) || collapseStates[i - 2];
        playerItem.transform.SetParent(_prefabContainer);
        playerItem.transform.localScale = Vector3.one;
        playerItem.SetPlayer(player, playerColors, isCollapsed);
        playerItem.ActivePlayerChangedAction = ActivePlayerChanged;
      }
    }


    public static void UpdateSkirmishPlayerData(Player player)
    {
      // The player object is expected to carry SkirmishPlayerData.
      SkirmishPlayerData playerData = player.GetComponent<SkirmishPlayerData>();
      foreach (MapEditorMarker m in player.transform.GetComponentsInChildren<MapEditorMarker>())
      {
        switch (m.CurrentType)
        {
        case MapEditorMarker.Type.PlayerMainBuilding:
          playerData.SkirmishPlacement.Player = m.transform.position;
          break;
        case MapEditorMarker.Type.PlayerWorkerGroup:
          playerData.SkirmishPlacement.Peasants = m.transform.position;
          break;
        case MapEditorMarker.Type.PlayerSquadRally:
          playerData.SkirmishPlacement.Squad = m.transform.position;
          break;
        default:
          // Any marker of another type under the player stops the update with an exception.
          throw new ArgumentOutOfRangeException();
        }
      }
    }


    public static void RedrawTeamConnections(Transform playerTransform, GameObject linePrefab)
    {
      // A player without a main building marker gets no team lines.
      MapEditorMarker mainBuildingMarker = playerTransform.GetComponentsInChildren<MapEditorMarker>().FirstOrDefault(m => m.CurrentType == MapEditorMarker.Type.PlayerMainBuilding);
      if (mainBuildingMarker == null)
      {
        return;
      }

      foreach (MapEditorMarker allyMarker in mainBuildingMarker.Connections)
      {
        RedrawTeamConnection(mainBuildingMarker, allyMarker, linePrefab);
        // Lines are drawn in both directions, and each one becomes a child of the marker it starts
        // from.
        RedrawTeamConnection(allyMarker, mainBuildingMarker, linePrefab);
      }
    }


    public static void RedrawTeamConnection(MapEditorMarker fromMarker, MapEditorMarker toMarker, GameObject linePrefab)
    {
      int childCount = fromMarker.transform.childCount;
      string connectionName = GetConnectionName(fromMarker, toMarker);
      // Walks children backwards and removes earlier lines with the same name, so a redraw
      // replaces the old line instead of adding a second one.
      for (int i = childCount - 1; i >= 0; i--)
      {
        LineRenderer child = fromMarker.transform.GetChild(i).GetComponent<LineRenderer>();
        if (child == null || child.name != connectionName)
        {
          continue;
        }

        Destroy(fromMarker.transform.GetChild(i).gameObject);
      }


      LineRenderer lineRenderer = Instantiate(linePrefab).GetComponent<LineRenderer>();
      lineRenderer.gameObject.name = GetConnectionName(fromMarker, toMarker);
      lineRenderer.SetPositions(new[] {fromMarker.transform.position, toMarker.transform.position});
      lineRenderer.transform.SetParent(fromMarker.transform);
    }


    private static string GetConnectionName(MapEditorMarker fromMarker, MapEditorMarker toMarker)
    {
      Player fromPlayer = fromMarker.transform.GetComponentInParent<Player>();
      Player toPlayer = toMarker.transform.GetComponentInParent<Player>();
      // The name is the two players' object names joined by a hyphen.
      return string.Format("{0}-{1}", fromPlayer.name, toPlayer.name);
    }


    private void ActivePlayerChanged(Player activePlayer)
    {
      int playerCount = MapEditor.Default.PlayersContainer.childCount;
      bool hasActivePlayer = false;
      for (int i = 2; i < playerCount; i++)
      {
        Player player = MapEditor.Default.PlayersContainer.GetChild(i).GetComponent<Player>();
        // With a null argument nobody is switched off; the loop only checks whether anyone is
        // active.
        if (activePlayer != null && player != activePlayer)
        {
          player.Active = false;
        }

        if (!hasActivePlayer && player.Active)
        {
          hasActivePlayer = true;
        }
      }

      // If no listed player is active but at least one exists, the first listed player is made
      // active.
      if (!hasActivePlayer && MapEditor.Default.PlayersContainer.childCount > 2)
      {
        MapEditor.Default.PlayersContainer.GetChild(2).GetComponent<Player>().Active = true;
      }

      InitList();
    }


    private Dictionary<int, bool> ClearList()
    {
      Dictionary<int, bool> dic = new Dictionary<int, bool>();

      // Clear contents
      int childCount = _prefabContainer.childCount;
      for (int i = childCount - 1; i >= 0; i--)
      {
        // Stores each item's collapse state under its position before the item is destroyed.
        dic[i] = _prefabContainer.GetChild(i).GetComponent<PlayerItem>().IsCollapsed();
        Destroy(_prefabContainer.GetChild(i).gameObject);
      }

      // Detach children
      _prefabContainer.DetachChildren();

      return dic;
    }
  }
}

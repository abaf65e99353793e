using System.Collections.Generic;
using System.Linq;
using Assemblies.Common.Enums;
using Configuration.Product;
using Entities.Components;
using JetBrains.Annotations;
using MapEditor.Tools;
using UnityEngine;
using UnityEngine.UI;

namespace MapEditor.Components.ObjectsEditor
{
  /// <summary>
  /// Object editor component - builds object as provided in _buildings collection.
  /// </summary>
  public class BuildingEditor : AObjectsEditor
  {
    [SerializeField]
    private Dropdown _playerDropdown = null;


    /// <summary>
    /// Available buildings.
    /// </summary>
    [SerializeField]
    private List<BuildingProduct> _buildings = new List<BuildingProduct>();


    /// <summary>
    /// Called when user changes player. Updates current tool.
    /// </summary>
    [UsedImplicitly]
    public void OnPlayerChange()
    {
      PlaceBuildingTool currentTool = MapEditor.Default.GetTool<PlaceBuildingTool>();
      // The tool is recreated only when it places one of this editor's buildings, so that it picks
      // up the newly chosen player.
      if (currentTool != null && _buildings.Any(b => b.Prefab == currentTool.Prefab))
      {
        OnItemActivated(_buildings.FindIndex(b => b.Prefab == currentTool.Prefab));
      }
    }


    /// <summary>
    /// Called when component gets interactable.
    /// </summary>
    public override void OnActivated()
    {
      _playerDropdown.ClearOptions();
      // Dropdown index i maps to GetAllPlayers()[i]; only the "Player - " prefix is removed from
      // the name for display.
      _playerDropdown.AddOptions(MapEditor.Default.GetAllPlayers().Select(p => p.name.Replace("Player - ", string.Empty)).ToList());
    }


    protected override int GetGridItemCount()
    {
      return _buildings.Count;
    }


    protected override Sprite GetGridSpriteForIndex(int index)
    {
      // The grid icon always uses the Human race sprite.
      return _buildings[index].IconConfig.GetSprite(Race.Order);
    }


    protected override string GetGridTooltipForIndex(int index)
    {
      return _buildings[index].Label;
    }


    protected override bool IsGridItemActiveForIndex(int index)
    {
      PlaceBuildingTool placeBuildingTool = MapEditor.Default.GetTool<PlaceBuildingTool>();
      return placeBuildingTool != null && placeBuildingTool.Prefab == _buildings[index].Prefab;
    }


    /// <summary>
    /// Called when item at given index has been clicked.
    /// </summary>
    /// <param name="index"></param>
    protected override void OnItemActivated(int index)
    {
      BuildingProduct prefab = _buildings[index];
      // Prefabs without Loyal are forced to dropdown index 0, the neutral player.
      if (prefab.Prefab.GetComponent<Loyal>() == null)
      {
        // Buildings that could not be owned by any player (like cross) would be placed with neutral player always
        _playerDropdown.value = 0;
      }

      Player player = MapEditor.Default.GetAllPlayers()[_playerDropdown.value];
      MapEditor.Default.SetTool(new PlaceBuildingTool(prefab.Prefab, player), OnToolCancelled);
    }
  }
}

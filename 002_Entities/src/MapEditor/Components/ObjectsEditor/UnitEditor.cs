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
  /// Object editor component - places units as provided in _units collection.
  /// </summary>
  public class UnitEditor : AObjectsEditor
  {
    [SerializeField]
    private Dropdown _playerDropdown = null;

    /// <summary>
    /// A value of -1 or one outside the player range leaves the dropdown free. A valid index locks
    /// the selection to that player.
    /// </summary>
    [SerializeField]
    private int _forcePlayerIndex = -1;


    /// <summary>
    /// Available units.
    /// </summary>
    [SerializeField]
    private List<UnitProduct> _units = new List<UnitProduct>();


    /// <summary>
    /// Called when user changes player. Updates current tool.
    /// </summary>
    [UsedImplicitly]
    public void OnPlayerChange()
    {
      PlaceUnitTool currentTool = MapEditor.Default.GetTool<PlaceUnitTool>();
      // The tool is recreated only for this editor's units, so that it uses the new player.
      if (currentTool != null && _units.Any(b => b.Prefab == currentTool.Prefab))
      {
        OnItemActivated(_units.FindIndex(b => b.Prefab == currentTool.Prefab));
      }
    }


    /// <summary>
    /// Called when component gets interactable.
    /// </summary>
    public override void OnActivated()
    {
      _playerDropdown.ClearOptions();
      _playerDropdown.AddOptions(MapEditor.Default.GetAllPlayers().Select(p => p.name.Replace("Player - ", string.Empty)).ToList());

      if (_forcePlayerIndex >= 0 && _forcePlayerIndex < _playerDropdown.options.Count)
      {
        _playerDropdown.value = _forcePlayerIndex;
        _playerDropdown.interactable = false;
      }
    }


    protected override int GetGridItemCount()
    {
      return _units.Count;
    }


    protected override Sprite GetGridSpriteForIndex(int index)
    {
      return _units[index].IconConfig.GetSprite(Race.Order);
    }


    protected override string GetGridTooltipForIndex(int index)
    {
      return _units[index].Label;
    }


    protected override bool IsGridItemActiveForIndex(int index)
    {
      PlaceUnitTool placeUnitTool = MapEditor.Default.GetTool<PlaceUnitTool>();
      return placeUnitTool != null && placeUnitTool.Prefab == _units[index].Prefab;
    }


    /// <summary>
    /// Called when item at given index has been clicked.
    /// </summary>
    /// <param name="index"></param>
    protected override void OnItemActivated(int index)
    {
      UnitProduct prefab = _units[index];
      int playerIndex = _playerDropdown.value;
      // Units without Loyal always go to player index 0, the neutral player.
      if (prefab.Prefab.GetComponent<Loyal>() == null)
      {
        // Units that could not be owned by any player would be placed with neutral player always
        playerIndex = 0;
      }

      Player player = MapEditor.Default.GetAllPlayers()[playerIndex];
      MapEditor.Default.SetTool(new PlaceUnitTool(prefab.Prefab, player), OnToolCancelled);
    }
  }
}

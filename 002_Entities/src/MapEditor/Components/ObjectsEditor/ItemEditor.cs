/*
 * Fills the object grid from the serialized item list; clicking an entry makes the map editor use
 * a placement tool for that item. An entry counts as active while the editor's current item
 * placement tool holds that same config. The class also exposes the item list and the shop
 * configuration's items, and a static accessor that searches the scene if Awake has not yet stored
 * an instance.
 */
using System.Collections.Generic;
using Assemblies.Common.Enums;
using Configuration.Entities;
using Inventory.Configs;
using MapEditor.Tools;
using UnityEngine;

namespace MapEditor.Components.ObjectsEditor
{
  /// <summary>
  /// Object editor component - places items as provided in _items collection.
  /// </summary>
  public class ItemEditor : AObjectsEditor
  {
    /// <summary>
    /// Instance set by Awake, or found by the Default getter when no instance is stored.
    /// </summary>
    private static ItemEditor _default;


    /// <summary>
    /// Available items.
    /// </summary>
    [SerializeField]
    private List<ItemConfig> _items = new List<ItemConfig>();

    [SerializeField]
    private ShopConfig _shopConfig;


    public List<ItemConfig> AllItems
    {
      get
      {
        return _items;
      }
    }


    public List<ShopItem> AllItemProducts
    {
      get
      {
        return _shopConfig.Items;
      }
    }


    public static ItemEditor Default
    {
      get
      {
        if (_default == null)
        {
          // The search runs only while the cached reference is null or refers to a destroyed
          // object; later calls reuse the result.
          _default = FindObjectOfType<ItemEditor>();
        }

        return _default;
      }
    }


    private void Awake()
    {
      _default = this;
    }


    protected override int GetGridItemCount()
    {
      return _items.Count;
    }


    protected override Sprite GetGridSpriteForIndex(int index)
    {
      return _items[index].IconConfig.GetSprite(Race.Order);
    }


    protected override string GetGridTooltipForIndex(int index)
    {
      return _items[index].GetLabel(null);
    }


    protected override bool IsGridItemActiveForIndex(int index)
    {
      PlaceItemTool placeItemTool = MapEditor.Default.GetTool<PlaceItemTool>();
      // Configs are compared by reference, so two separate assets with equal contents are never
      // both marked active.
      return placeItemTool != null && placeItemTool.ItemConfig == _items[index];
    }


    /// <summary>
    /// Called when item at given index has been clicked.
    /// </summary>
    /// <param name="index"></param>
    protected override void OnItemActivated(int index)
    {
      MapEditor.Default.SetTool(new PlaceItemTool(_items[index]), OnToolCancelled);
    }
  }
}

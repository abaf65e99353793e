using System.Collections.Generic;
using MapEditor.Tools;
using UnityEngine;

namespace MapEditor.Components.ObjectsEditor
{
  /// <summary>
  /// Object editor component - instantiates prefab as provided in _prefabs collection.
  /// </summary>
  public class ObjectsEditor : AObjectsEditor
  {
    /// <summary>
    /// Available prefabs.
    /// </summary>
    [SerializeField]
    private List<GameObject> _prefabs = new List<GameObject>();


    protected override int GetGridItemCount()
    {
      return _prefabs.Count;
    }


    protected override Sprite GetGridSpriteForIndex(int index)
    {
      // Every prefab needs a SpriteRenderer at its root, or this throws.
      return _prefabs[index].GetComponent<SpriteRenderer>().sprite;
    }


    protected override string GetGridTooltipForIndex(int index)
    {
      // The tooltip is the prefab asset's name.
      return _prefabs[index].name;
    }


    protected override bool IsGridItemActiveForIndex(int index)
    {
      PlaceObjectTool placeObjectTool = MapEditor.Default.GetTool<PlaceObjectTool>();
      return placeObjectTool != null && placeObjectTool.Prefab == _prefabs[index];
    }


    /// <summary>
    /// Called when item at given index has been clicked.
    /// </summary>
    /// <param name="index"></param>
    protected override void OnItemActivated(int index)
    {
      MapEditor.Default.SetTool(new PlaceObjectTool(_prefabs[index]), OnToolCancelled);
    }
  }
}

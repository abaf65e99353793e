using System;
using JetBrains.Annotations;
using MapEditor.Common;
using MapEditor.Tools;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace MapEditor.Components.ObjectsEditor
{
  /// <summary>
  /// Object editor component - groups model of objects that could be placed by item editor tools. 
  /// </summary>
  public abstract class AObjectsEditor : AMapEditorComponent
  {
    [SerializeField]
    private Text _collapseButtonText = null;

    /// <summary>
    /// The attribute keeps values that scenes saved under the field's former name.
    /// </summary>
    [FormerlySerializedAs("_prefabContainer")]
    [SerializeField]
    private Transform _gridContainer = null;

    [SerializeField]
    private GameObject _gridItemPrefab = null;


    /// <summary>
    /// Called by Unity when object is loaded. It initializes list of objects.
    /// </summary>
    private void Start()
    {
      ToggleObjects();
    }


    /// <summary>
    /// Called when user clicks on a collapse button. It collapses and expands all the items within this editor.
    /// </summary>
    [UsedImplicitly]
    public void OnCollapseClick()
    {
      // The label is the collapse state: "+" means collapsed. It is flipped before ToggleObjects
      // reads it.
      _collapseButtonText.text = IsCollapsed() ? "-" : "+";

      ToggleObjects();
    }

    /// <summary>
    /// Process collapse buttons and spawn child elements as required.
    /// </summary>
    public void ToggleObjects()
    {
      // Clear contents
      int childCount = _gridContainer.childCount;
      // Destroy runs only at the end of the frame, so DetachChildren is what empties the container
      // right away.
      for (int i = childCount - 1; i >= 0; i--)
      {
        Destroy(_gridContainer.GetChild(i).gameObject);
      }

      // Detach children
      _gridContainer.DetachChildren();

      // A collapsed editor keeps an empty grid.
      if (IsCollapsed())
      {
        return;
      }

      // Create new items
      int gridItemCount = GetGridItemCount();
      for (int i = 0; i < gridItemCount; i++)
      {
        GridItem gridItem = Instantiate(_gridItemPrefab).GetComponent<GridItem>();
        gridItem.Setup(i, GetGridSpriteForIndex(i), GetGridTooltipForIndex(i), OnItemClick);
        // The child's sibling index equals its grid index, and OnItemClick depends on that.
        gridItem.transform.SetParent(_gridContainer);
        gridItem.transform.localScale = Vector3.one;
      }
    }


    private void OnItemClick(int index)
    {
      int childCount = _gridContainer.childCount;
      for (int j = 0; j < childCount; j++)
      {
        GridItem item = _gridContainer.GetChild(j).GetComponent<GridItem>();
        if (j == index)
        {
          // Clicking the active item again clears the tool. Clicking any item deselects the
          // others.
          if (IsGridItemActiveForIndex(j))
          {
            item.SetActive(false);
            MapEditor.Default.SetTool(null, null);
          }
          else
          {
            // The tool is set before the highlight, because SetTool may cancel the earlier tool
            // and clear every highlight.
            OnItemActivated(j);
            item.SetActive(true);
          }
        }
        else
        {
          item.SetActive(false);
        }
      }
    }


    /// <summary>
    /// Called when item at given index has been clicked.
    /// </summary>
    /// <param name="index"></param>
    protected abstract void OnItemActivated(int index);


    /// <summary>
    /// Called when the editor cancels this tool; it clears every highlight in the grid.
    /// </summary>
    protected virtual void OnToolCancelled(IEditorTool cancelledTool)
    {
      int childCount = _gridContainer.childCount;
      for (int j = 0; j < childCount; j++)
      {
        GridItem item = _gridContainer.GetChild(j).GetComponent<GridItem>();
        item.SetActive(false);
      }
    }


    private bool IsCollapsed()
    {
      return _collapseButtonText.text == "+";
    }


    protected abstract int GetGridItemCount();


    protected abstract Sprite GetGridSpriteForIndex(int index);


    protected abstract string GetGridTooltipForIndex(int index);


    protected abstract bool IsGridItemActiveForIndex(int index);
  }
}

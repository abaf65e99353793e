using System;
using System.Collections.Generic;
using System.Linq;
using Configuration.Tiles;
using JetBrains.Annotations;
using Maps;
using MapEditor.Common;
using MapEditor.Tools;
using Objects;
using Services;
using UnityEngine;
using UnityEngine.UI;

namespace MapEditor.Components.GroundEditor
{
  /// <summary>
  /// This class allows to edit ground of a map.
  /// </summary>
  public class GroundEditor : AMapEditorComponent
  {
    /// <summary>
    /// Posted only after a resize has changed the map, once all layers, the borders and the tiles
    /// have been rebuilt for the new size.
    /// </summary>
    public const string MapSizeChangedNotification = "GroundEditor.MapSizeChangedNotification";


    [SerializeField]
    private InputField _widthInputField = null;

    [SerializeField]
    private InputField _heightInputField = null;

    [SerializeField]
    private Dropdown _environmentDropdown = null;

    [SerializeField]
    private Dropdown _toolDropdown = null;

    [SerializeField]
    private Slider _brushSizeSlider = null;

    [SerializeField]
    private Text _brushSizeText = null;


    [SerializeField]
    private Sprite _cursorSprite = null;

    [SerializeField]
    private Vector2 _cursorSpriteScale = Vector2.one;


    /// <summary>
    /// Available environment profiles.
    /// </summary>
    [SerializeField]
    private List<EnvironmentConfig> _environments = new List<EnvironmentConfig>();

    /// <summary>
    /// Available tools.
    /// </summary>
    private readonly List<IEditorTool> _tools = new List<IEditorTool>();


    /// <summary>
    /// Called by Unity engine when game starts.
    /// </summary>
    private void Start()
    {
      // Fields show the map's current size, so the first resize click with unchanged text does
      // nothing.
      _widthInputField.text = Map.Default.Columns + string.Empty;
      _heightInputField.text = Map.Default.Rows + string.Empty;

      _environmentDropdown.ClearOptions();
      // Dropdown option i maps to _environments[i]; OnEnvironmentChange relies on this order
      // staying the same.
      _environmentDropdown.AddOptions(_environments.Select(e => e.name).ToList());
      // It shows the map's environment, as the fields above show its size.
      _environmentDropdown.SetValueWithoutNotify(_environments.IndexOf(Map.Default.GroundMutableMap.EnvironmentConfig));

      // Tiles must be rebuilt before InitTools, because the tools are built from the ground map's
      // current environment.
      ReconstructMap();
      InitTools();

      // OnBrushSizeChange is called explicitly so the label shows the start value and any active
      // brush tool receives it.
      _brushSizeSlider.value = 0.5f;
      OnBrushSizeChange();
    }


    /// <summary>
    /// Called when user clicks on a resize button. Map would be resized according to values found in width and height input fields.
    /// </summary>
    [UsedImplicitly]
    public void OnResizeClick()
    {
      // Values are clamped to 32..168, so 10 becomes 32 and 500 becomes 168. Text that is not a
      // number makes int.Parse throw, and the map stays as it was.
      int width = Mathf.Clamp(int.Parse(_widthInputField.text), 32, 168);
      int height = Mathf.Clamp(int.Parse(_heightInputField.text), 32, 168);

      if (Map.Default.Columns != width || Map.Default.Rows != height)
      {
        // Old sizes are saved before the map changes, because each layer needs both the old and
        // the new size to resize.
        int oldWidth = Map.Default.Columns;
        int oldHeight = Map.Default.Rows;

        Map.Default.Columns = width;
        Map.Default.Rows = height;

        // Fields are written back so the user sees the clamped values rather than what they typed.
        _widthInputField.text = Map.Default.Columns + string.Empty;
        _heightInputField.text = Map.Default.Rows + string.Empty;

        // Resize all map layer components
        foreach (MutableMap mutableMap in Map.Default.GetComponents<MutableMap>())
        {
          mutableMap.Resize(new Vector2(oldWidth, oldHeight), new Vector2(Map.Default.Columns, Map.Default.Rows));
        }

        // Resize borders
        Borders borders = Map.Default.GetComponentInChildren<Borders>();
        if (borders != null)
        {
          borders.Resize();
        }

        // Update map
        ReconstructMap();

        // Fire event about map size change
        NotificationCenter.Default.PostNotification(MapSizeChangedNotification);
      }
    }


    /// <summary>
    /// Called when user changes environment. Map would be drawn to fit this environment needs.
    /// </summary>
    [UsedImplicitlyAttribute]
    public void OnEnvironmentChange()
    {
      // Update ground environment
      Map.Default.GroundMutableMap.EnvironmentConfig = _environments[_environmentDropdown.value];

      // Update map view
      ReconstructMap();

      // Randomize appearance of all resource trees to fit the new environment
      int childCount = Map.Default.TreeParentTransform.childCount;
      // The loop goes backwards over the children, the same pattern used for removing children
      // elsewhere.
      for (int i = childCount - 1; i >= 0; i--)
      {
        ResourceTree resourceTree = Map.Default.TreeParentTransform.GetChild(i).GetComponent<ResourceTree>();
        if (resourceTree != null)
        {
          resourceTree.RandomizeAppearance(Map.Default.GroundMutableMap.EnvironmentConfig);
        }
      }

      // Update tools
      InitTools();
    }


    /// <summary>
    /// Called when user changes tool. Provided tool (or none) would be used to modify map terrain according to tools use.
    /// </summary>
    [UsedImplicitlyAttribute]
    public void OnToolChange()
    {
      // Dropdown "None" while no ground sub-tool is active means the state has not changed, so no
      // SetTool call is made.
      if (_tools.All(t => MapEditor.Default.GetTool(t.GetType()) == null) && _toolDropdown.value == 0)
      {
        // We don't have any sub-tool selected and ground tool also is not active, so ground editor could not change state, so quit processing
        return;
      }

      // Get tool instance
      IEditorTool tool = _toolDropdown.value == 0 ? null : _tools[_toolDropdown.value - 1];

      // Pass brush size if picked tool supports it
      IBrushEditorTool brushTool = tool as IBrushEditorTool;
      if (brushTool != null)
      {
        brushTool.SetBrushSize(_brushSizeSlider.value);
      }

      // Request to set tool and pass on cancel delegate
      MapEditor.Default.SetTool(tool, OnToolCancelled);
    }


    /// <summary>
    /// Called when user changes brush size. Update brush via map editor.
    /// </summary>
    [UsedImplicitly]
    public void OnBrushSizeChange()
    {
      // The size is shown with one decimal place, for example 0.5 shows as "0.5".
      _brushSizeText.text = string.Format("{0:F1}", _brushSizeSlider.value);

      // This only reaches a tool that is already active; a newly picked tool gets the size in
      // OnToolChange.
      IBrushEditorTool tool = MapEditor.Default.GetTool(typeof(IBrushEditorTool)) as IBrushEditorTool;
      if (tool != null)
      {
        tool.SetBrushSize(_brushSizeSlider.value);
      }
    }


    /// <summary>
    /// Build map from loaded resources and prefabs.
    /// </summary>
    private void ReconstructMap()
    {
      // Destroy all existing tiles
      Map.Default.RemoveAllTiles();

      // Reconstruct tiles list with blank states
      Map.Default.Reconstruct();

      // Iterate all maps
      foreach (MutableMap mutableMap in Map.Default.GetComponents<MutableMap>())
      {
        // Update all nodes of each map using a delegate we specified earlier
        mutableMap.UpdateAllNodes(CreateTileDelegate);
      }

      // Update map again with light requests only (won't rebuild tiles)
      Map.Default.Reconstruct();
    }


    /// <summary>
    /// Delegate that is responsible for creating tiles on map.
    /// </summary>
    /// <param name="position">Tile position, defined in map coordinates.</param>
    /// <param name="environmentConfig">Current environment configuration.</param>
    /// <returns>Returns GameObject instance to use as tile.</returns>
    private static GameObject CreateTileDelegate(Vector2 position, EnvironmentConfig environmentConfig)
    {
      // Instantiate blank prefab
      GameObject instance = Instantiate(environmentConfig.Prefab);
      // Every tile instance gets the same name, so name alone cannot tell tiles apart.
      instance.name = "Tile";

      return instance;
    }


    /// <summary>
    /// Based on current environment, init tools.
    /// </summary>
    private void InitTools()
    {
      _tools.Clear();

      // Create paint ground tool for each ground type in tilemap
      foreach (EnvironmentTileset tileset in Map.Default.GroundMutableMap.EnvironmentConfig.Tilesets)
      {
        // Tilesets with no config or no editor name get no tool and no dropdown entry.
        if (tileset.TilesetConfig == null || string.IsNullOrEmpty(tileset.TilesetConfig.MapEditorName))
        {
          continue;
        }

        _tools.Add(new GroundTool(
          tileset.TilesetConfig.MapEditorName,
          tileset.Index,
          Map.Default.GroundMutableMap.EnvironmentConfig.Default,
          _cursorSprite,
          _cursorSpriteScale) {ScrollAction = OnMouseScroll});
      }

      // Create tree paint tool for each variation of trees for this tileset
      if (Map.Default.GroundMutableMap.EnvironmentConfig.TreeSprites.Count > 0)
      {
        _tools.Add(new TreeTool(
          MapEditor.Default.TreePrefab,
          Map.Default.GroundMutableMap.EnvironmentConfig.TreeSprites,
          _cursorSprite) {ScrollAction = OnMouseScroll});
      }

      // Update tool dropdown list
      _toolDropdown.ClearOptions();
      _toolDropdown.AddOptions(new List<string> {"None"});
      _toolDropdown.AddOptions(_tools.Select(t => t.Name).ToList());
      // Setting the value to 0 resets the selection to "None" after the tool list has been
      // rebuilt.
      _toolDropdown.value = 0;
    }


    private void OnMouseScroll(Vector2 scrollDelta, IBrushEditorTool tool)
    {
      // One scroll notch of y = 1 changes the slider by 0.1. The slider clamps the result to its
      // own range, and its change event refreshes the brush.
      _brushSizeSlider.value += scrollDelta.y * 0.1f;
    }


    /// <summary>
    /// Called when currently used tool got canceled by map editor.
    /// </summary>
    /// <param name="cancelledTool"></param>
    private void OnToolCancelled(IEditorTool cancelledTool)
    {
      // The dropdown is reset only when none of this editor's tools is still active, since the
      // cancel may come from switching to another ground tool.
      if (_tools.All(t => MapEditor.Default.GetTool(t.GetType()) == null))
      {
        // We don't have any sub-tool selected so map editor cancelled ground editor, so reset dropdown
        _toolDropdown.value = 0;
      }
    }
  }
}

/*
 * Runs the map editor scene. On wake it makes sure a shared custom-map context exists and loads
 * the last saved working copy into it, then rebuilds players, buildings, units, team links, bot
 * waypoints and creep camps from that data. While editing, mouse, drag, key and scroll input goes
 * to one active tool, and groups of editor panels are swapped in and out of a visible container.
 * Save walks the scene back into the context's map data and writes it with ES2 to the context's
 * save path. The players container keeps two fixed slots at child indexes 0 and 1, so player
 * numbers, team indexes and the saved player count all subtract 2.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MapEditor.Common;
using MapEditor.Components;
using MapEditor.Components.CampEditor;
using MapEditor.Components.GeneralSettingsEditor;
using MapEditor.Components.PlayerEditor;
using MapEditor.Components.SelectedEditor;
using MapEditor.Components.WaypointEditor;
using Configuration;
using MapEditor.Configuration;
using MapEditor.Context;
using MapEditor.Menu;
using MapEditor.Tools;
using Assemblies.Common;
using Entities.Buildings;
using Entities.Components;
using Entities.Units;
using JetBrains.Annotations;
using Maps;
using Objects;
using Pathfinding;
using Services;
using Skirmish;
using UI.GameMenu.Components;
using UnityEngine.SceneManagement;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace MapEditor
{
  /// <summary>
  /// As the IMapEditorEventHandler, it receives input through the On* methods and forwards most of
  /// it to the active tool; Escape, shift-scroll and the drag gate are handled here first.
  /// </summary>
  public class MapEditor : MonoBehaviour, IMapEditorEventHandler
  {
    [SerializeField] private EditorMiniMap _miniMap;
    [SerializeField] private Button        _playButton;

    /// <summary>
    /// Canvas that holds the editor panels not on screen; Awake disables it, so anything parented
    /// here stays hidden.
    /// </summary>
    [SerializeField] private Canvas _componentPaletteCanvas;

    /// <summary>
    /// Parent of the panels currently shown; HideAllEditors and SelectedComponent read the visible
    /// set from its children.
    /// </summary>
    [SerializeField] private Transform _componentContainer;
    /// <summary>
    /// Children 0 and 1 are fixed slots that AddPlayer never creates and DeletePlayer never
    /// renames; regular players start at index 2.
    /// </summary>
    [SerializeField] private Transform _playersContainer;
    [SerializeField] private Transform _waypointContainer;
    [SerializeField] private Transform _campContainer;

    [SerializeField] private ColorConfig _colorConfig;

    [SerializeField] private GameObject _treePrefab;
    [SerializeField] private GameObject _playerPrefab;
    [SerializeField] private GameObject _markerPrefab;
    [SerializeField] private GameObject _linePrefab;

    [SerializeField] private SelectedEditor _selectedEditor;

    /// <summary>
    /// The eight panel groups that OnShowEditors1 to OnShowEditors8 switch between; one editor may
    /// appear in several groups.
    /// </summary>
    [SerializeField] private List<AMapEditorComponent> _editors1;
    [SerializeField] private List<AMapEditorComponent> _editors2;
    [SerializeField] private List<AMapEditorComponent> _editors3;
    [SerializeField] private List<AMapEditorComponent> _editors4;
    [SerializeField] private List<AMapEditorComponent> _editors5;
    [SerializeField] private List<AMapEditorComponent> _editors6;
    [SerializeField] private List<AMapEditorComponent> _editors7;
    [SerializeField] private List<AMapEditorComponent> _editors8;

    /// <summary>
    /// Never null after Start, because SetTool replaces null with a SelectionTool.
    /// </summary>
    private IEditorTool    _selectedTool;

    /// <summary>
    /// Callback given with the current tool; it is invoked with that tool once the next SetTool
    /// call replaces it.
    /// </summary>
    private Action<IEditorTool> _toolCancelledAction;

    /// <summary>
    /// Cached instance behind Default.
    /// </summary>
    private static MapEditor _default;

    public Transform PlayersContainer => this._playersContainer;
    public Transform WaypointContainer => this._waypointContainer;
    public Transform CampContainer => this._campContainer;

    public ColorConfig ColorConfig => this._colorConfig;
    public GameObject TreePrefab => this._treePrefab;
    public GameObject PlayerPrefab => this._playerPrefab;
    /// <summary>
    /// Looks up the component on the prefab each time it is read, so the value is not cached.
    /// </summary>
    public MapEditorMarker MarkerPrefab => this._markerPrefab.GetComponent<MapEditorMarker>();
    public GameObject LinePrefab => this._linePrefab;

    public SelectedEditor SelectedEditor => this._selectedEditor;

    /// <summary>
    /// Relative folder name ending in the platform separator, such as "MapEditor/" on Unix-like
    /// systems.
    /// </summary>
    public static readonly string MapEditorSavesPath = "MapEditor" + System.IO.Path.DirectorySeparatorChar;
    public static readonly string WorkingCopySavePath = MapEditorSavesPath + "WorkingCopy.loriamap";

    public static MapEditor Default
    {
      get
      {
        // Unity's overloaded null check also treats a destroyed instance as null, so a stale cache
        // triggers a new scene search; the result stays null when no MapEditor is in the scene.
        if (_default == null)
          _default = FindObjectOfType<MapEditor>();

        return _default;
      }
    }

    public CustomMapData CustomMapData => CustomMapContext.Default.CustomMapData;

    private void Awake()
    {
      // Hides the palette canvas, so panels parked on it by HideAllEditors are not drawn.
      this._componentPaletteCanvas.enabled = false;

      NotificationCenter.Default.AddObserver(this.OnMapSizeChangedNotification, "GroundEditor.MapSizeChangedNotification");

      // The context survives scene loads, so it already exists when returning from a play-test;
      // only on first entry is it created and filled from the saved working copy, when one exists
      // and is not empty.
      if (CustomMapContext.Default == null)
      {
        DontDestroyOnLoad(CustomMapContext.Create());

        if (ES2.Exists(CustomMapContext.Default.CurrentSavePath))
        {
          string serializedData = ES2.Load<string>(CustomMapContext.Default.CurrentSavePath);
          if (!string.IsNullOrEmpty(serializedData))
          {
            CustomMapContext.Default.DeserializeMapData(serializedData);
          }
        }
      }

      // Any menu context left over is destroyed here; OnPlay creates a fresh one when leaving.
      if (MenuContext.Default != null)
      {
        Destroy(MenuContext.Default);
      }

      // Needs the context set up above; the default panel group is shown only after the scene has
      // been rebuilt.
      this.InitFromContext();
      this.OnShowEditors1();
    }

    private void Start()
    {
      // Activates the default SelectionTool so input has a target from the first frame.
      this.SetTool(null);

      this.StartCoroutine(this.SavePeriodically());
    }

    private IEnumerator SavePeriodically()
    {
      while (true)
      {
        // Uses unscaled real time, so the 300-second interval ignores Time.timeScale; the loop
        // ends only when the coroutine stops with this object.
        yield return new WaitForSecondsRealtime(300);

        this.Save();
      }
    }

    private void OnDestroy()
    {
      NotificationCenter.Default.RemoveObserver(this.OnMapSizeChangedNotification);
    }

    private void OnMapSizeChangedNotification(Notification notification)
    {
      this._miniMap.Resize();
    }

    /// <summary>
    /// Order: the old tool is deactivated first, then the previous cancel callback receives it.
    /// That callback fires on every replacement, including when a new tool is chosen and when
    /// Escape resets. Only then is the new callback stored and the new tool (or a SelectionTool for
    /// null) activated.
    /// </summary>
    public void SetTool(IEditorTool newTool, Action<IEditorTool> toolCancelledAction = null)
    {
      IEditorTool prevTool = this._selectedTool;

      if (this._selectedTool != null)
      {
        this._selectedTool.Deactivate();
      }

      this._selectedTool = newTool;

      if (this._toolCancelledAction != null)
        this._toolCancelledAction(prevTool);

      this._toolCancelledAction = toolCancelledAction;

      if (this._selectedTool == null)
      {
        this._selectedTool = new SelectionTool();
      }

      this._selectedTool.Activate();
    }

    public List<Player> GetAllPlayers()
    {
      // Includes the two fixed slots, because they are children of the container too.
      return this._playersContainer.transform.GetComponentsInChildren<Player>().ToList();
    }

    public Player AddPlayer(string color, SkirmishPlacement skirmishPlacement)
    {
      // The number comes from childCount before the new player is parented, so it equals the
      // player's later index minus 2. With two fixed slots and three players, childCount is 5, so
      // the new one is Player3 at index 5.
      Player player = Instantiate(this.PlayerPrefab).GetComponent<Player>();
      player.gameObject.name = $"Player - Player{this.PlayersContainer.childCount - 2}";
      player.PlayerName = $"Player{this.PlayersContainer.childCount - 2}";
      player.Color = color;

      SkirmishPlayerData skirmishPlayerData = player.gameObject.AddComponent<SkirmishPlayerData>();
      skirmishPlayerData.SkirmishPlacement = skirmishPlacement;

      player.transform.SetParent(this.PlayersContainer);

      // An unknown color name falls back to the first configured player color, which means at
      // least one color must be configured.
      PlayerColor colorData = this._colorConfig.PlayerColors.FirstOrDefault(c => c.Name == color) ?? this._colorConfig.PlayerColors.First();

      // The three placement markers become children of the player, so GetPlayerMainMarker can find
      // the main-building one and deleting the player removes them too.
      this.CreateMarker(MapEditorMarker.Type.PlayerMainBuilding, colorData.MiniMapColor, skirmishPlayerData.SkirmishPlacement.Player).transform.SetParent(player.transform);
      this.CreateMarker(MapEditorMarker.Type.PlayerWorkerGroup, colorData.MiniMapColor, skirmishPlayerData.SkirmishPlacement.Peasants).transform.SetParent(player.transform);
      this.CreateMarker(MapEditorMarker.Type.PlayerSquadRally, colorData.MiniMapColor, skirmishPlayerData.SkirmishPlacement.Squad).transform.SetParent(player.transform);

      return player;
    }

    public void DeletePlayer(Player player)
    {
      // Requires at least two regular players (childCount of 4 or more), so at least one always
      // remains after deletion.
      if (this.PlayersContainer.childCount < 4)
        return;

      player.gameObject.SetActive(false);
      // Destroy only takes effect at the end of the frame, so the player is detached first; that
      // way childCount and GetChild in the loop below already exclude it.
      player.gameObject.transform.SetParent(null);

      Destroy(player.gameObject);

      // Renumbers only the object names of the remaining players to match their new index minus 2;
      // PlayerName is left as it is.
      for (int i = this.PlayersContainer.childCount, j = 2; j < i; j++)
      {
        Player p = this.PlayersContainer.GetChild(j).GetComponent<Player>();
        p.gameObject.name = $"Player - Player{j - 2}";
      }
    }

    public T GetTool<T>() where T : class, IEditorTool
    {
      // Returns null when the active tool is not a T.
      return this._selectedTool as T;
    }

    public object GetTool(Type type)
    {
      // Non-generic form of GetTool<T>, for callers that only have a Type at runtime.
      return this._selectedTool != null && type.IsInstanceOfType(this._selectedTool) ? this._selectedTool : null;
    }

    public MapEditorMarker CreateMarker(MapEditorMarker.Type type, Color color, Vector2 position)
    {
      // The marker is left unparented at the given position; AddPlayer reparents the ones it
      // makes.
      MapEditorMarker marker = Instantiate(this.MarkerPrefab).GetComponent<MapEditorMarker>();

      marker.SetType(type, color);
      marker.transform.position = position;

      return marker;
    }

    public void SelectedComponent(Component component)
    {
      // A null or unsupported selection brings back the panels that the selected editor had
      // replaced, if it kept any.
      if (component == null || !this._selectedEditor.CanSelectComponent(component))
      {
        if (this._selectedEditor.HiddenEditors.Count > 0)
          this.ShowEditorsFromList(this._selectedEditor.HiddenEditors);

        return;
      }

      // The currently visible panels are captured before ShowEditorsFromList replaces them, so the
      // selected editor can remember them as the ones to restore; when it is already shown, its
      // restore list stays.
      AMapEditorComponent[] visibleRoutes = this._componentContainer.GetComponentsInChildren<AMapEditorComponent>();

      // Swaps the panel set only when the selected editor is not already visible.
      // ShowEditorsFromList also clears its hidden list before SelectComponent receives the
      // captured panels.
      if (!visibleRoutes.Contains(this._selectedEditor))
        this.ShowEditorsFromList(new List<AMapEditorComponent> { this._selectedEditor });

      this._selectedEditor.SelectComponent(component, visibleRoutes);
    }

    public void OnMouseMove(Vector2 position)
    {
      if (this._selectedTool != null)
        this._selectedTool.OnMouseMove(position);
    }

    public void OnMouseButtonUp(short button, Vector2 position)
    {
      if (this._selectedTool != null)
        this._selectedTool.OnMouseButtonUp(button, position);
    }

    private bool _startedDrag;

    /// <summary>
    /// A drag end counts only if this handler forwarded its start, so a tool never gets an end for
    /// a drag it declined.
    /// </summary>
    public void OnDragEnded(short button, Vector2 startPosition, Vector2 endPosition)
    {
      if (this._selectedTool != null && this._startedDrag)
        this._selectedTool.OnDragEnded(button, startPosition, endPosition);

      this._startedDrag = false;
    }

    public void OnDrag(short button, Vector2 startPosition, Vector2 endPosition)
    {
      if (this._selectedTool != null)
      {
        // CanStartDrag is asked on each drag update until it accepts once; after that, updates go
        // through unchecked until OnDragEnded resets the flag.
        if (!this._startedDrag && !this._selectedTool.CanStartDrag(button, startPosition, endPosition))
          return;

        this._startedDrag = true;

        this._selectedTool.OnDrag(button, startPosition, endPosition);
      }
    }

    public void OnKeyDown(KeyCode keyCode)
    {
      // Escape is not passed to the tool; it resets to the SelectionTool, which also fires the
      // pending cancel callback.
      if (keyCode == KeyCode.Escape)
      {
        this.SetTool(null);
      }
      else if (this._selectedTool != null)
      {
        this._selectedTool.OnKeyDown(keyCode);
      }
    }

    public void OnScroll(Vector2 scrollDelta)
    {
      // Shift-scroll zooms the camera instead of reaching the tool; a wheel step of 1 on y adjusts
      // zoom by 0.1.
      if (Input.GetKey(KeyCode.LeftShift))
      {
        EditorCamera.Default.AdjustZoom(scrollDelta.y * 0.1f);
      }
      else if (this._selectedTool != null)
      {
        this._selectedTool.OnScroll(scrollDelta);
      }
    }

    [UsedImplicitly]
    public void OnShowEditors1()
    {
      this.ShowEditorsFromList(this._editors1);
    }

    [UsedImplicitly]
    public void OnShowEditors2()
    {
      this.ShowEditorsFromList(this._editors2);
    }

    [UsedImplicitly]
    public void OnShowEditors3()
    {
      this.ShowEditorsFromList(this._editors3);
    }

    [UsedImplicitly]
    public void OnShowEditors4()
    {
      this.ShowEditorsFromList(this._editors4);
    }

    [UsedImplicitly]
    public void OnShowEditors5()
    {
      this.ShowEditorsFromList(this._editors5);
    }

    [UsedImplicitly]
    public void OnShowEditors6()
    {
      this.ShowEditorsFromList(this._editors6);
    }

    [UsedImplicitly]
    public void OnShowEditors7()
    {
      this.ShowEditorsFromList(this._editors7);
    }

    [UsedImplicitly]
    public void OnShowEditors8()
    {
      this.ShowEditorsFromList(this._editors8);
    }

    [UsedImplicitly]
    public void OnPlay()
    {
      // Saves first, so the test session runs the latest edits.
      this.Save();

      if (MenuContext.Default != null)
        Destroy(MenuContext.Default);

      List<SkirmishPlayer> skirmishPlayers = new List<SkirmishPlayer>();

      // Skips the two fixed slots. Active players become humans and the rest bots. Team comes from
      // PlayerName only when that name parses as an integer, so "Player3" gives 0 and "3" gives 3.
      for (int i = 2; i < this._playersContainer.childCount; i++)
      {
        Player player = this._playersContainer.GetChild(i).GetComponent<Player>();
        skirmishPlayers.Add(new SkirmishPlayer()
                            {
                              Intelligence = player.Active ? Intelligence.Human : Intelligence.Bot,
                              ColorName = player.Color,
                              Race = player.Race,
                              Team = int.TryParse(player.PlayerName, out int team) ? team : 0
                            });
      }

      // Marks the session as a test, and the button stays disabled so the scene load cannot be
      // started twice; OnMenu turns it back on.
      CustomMapContext.Default.IsTest = true;

      this._playButton.interactable = false;

      SceneService.Default.LoadScene(this, "CustomMap",
        MenuContext.Create(CustomMapContext.Default.CustomMapData, skirmishPlayers, false));
    }

    [UsedImplicitly]
    public void OnMenu()
    {
      this.Save();

      MapEditorMenu.Default.ToggleMenu();

      this._playButton.interactable = true;
    }

    private void ShowEditorsFromList(List<AMapEditorComponent> editorList)
    {
      // Everything shown is hidden first, so a group fully replaces the visible set.
      this.HideAllEditors();
      foreach (AMapEditorComponent editor in editorList)
      {
        editor.transform.SetParent(this._componentContainer);
        // Reparenting keeps world scale, which can change local scale, so it is reset to 1.
        editor.transform.localScale = Vector3.one;

        editor.OnActivated();
      }

      // Any group switch drops the selected editor's restore list, including when HiddenEditors
      // itself is being shown.
      this._selectedEditor.HiddenEditors.Clear();
    }

    private void HideAllEditors()
    {
      foreach (AMapEditorComponent editor in this._componentContainer.GetComponentsInChildren<AMapEditorComponent>())
      {
        // Each panel is told it is deactivated before it moves to the hidden palette canvas.
        editor.OnDeactivated();
        editor.transform.SetParent(this._componentPaletteCanvas.transform);
      }
    }

    public void Save()
    {
      // The map itself is saved first; player data is then rebuilt from scratch, one entry per
      // container child in child order, fixed slots included.
      CustomMapContext.Default.SaveMap(Map.Default);
      CustomMapContext.Default.CustomMapData.PlayerData.Clear();

      int playerCount = this.PlayersContainer.childCount;
      for (var i = 0; i < playerCount; i++)
      {
        Player player = this.PlayersContainer.GetChild(i).GetComponent<Player>();
        SkirmishPlayerData skirmishPlayerData = player.GetComponent<SkirmishPlayerData>();

        // Children without skirmish data, which the fixed slots need not have, get a new default
        // placement.
        SkirmishPlacement skirmishPlacement = skirmishPlayerData != null ? skirmishPlayerData.SkirmishPlacement : new SkirmishPlacement();

        var playerData = new PlayerData()
        {
          SkirmishPlacement = skirmishPlacement,
          Active = player.Active,
          Color = player.Color,
          Race = player.Race,
          PlayerName = player.PlayerName
        };

        // For regular players, the lock index is written for each active one, so the last active
        // player in child order decides it; the value is that player's index minus 2, or -1 when
        // locking is off.
        if (i > 1)
        {
          if (player.Active)
            CustomMapContext.Default.CustomMapData.PublishedMetadata.LockedActivePlayerSlotIndex = GeneralSettingsEditor.Default.LockActivePlayerSlot ? i - 2 : -1;

          MapEditorMarker mainMarker = this.GetPlayerMainMarker(i);

          if (mainMarker != null && mainMarker.Connections.Count > 0)
          {
            List<int> teammateIndexes = new List<int>();

            foreach (MapEditorMarker markerConnection in mainMarker.Connections)
            {
              Player teammate = markerConnection.GetComponentInParent<Player>();

              if (teammate != null)
              {
                // Teammates are stored by slot number, their sibling index minus 2;
                // InitFromContext adds 2 back.
                teammateIndexes.Add(teammate.transform.GetSiblingIndex() - 2);
              }
            }

            playerData.SkirmishPlacement.Team = teammateIndexes;
          }
        }

        playerData.Buildings.Clear();

        foreach (Building building in Map.Default.transform.GetComponentsInChildren<Building>())
        {
          Loyal buildingLoyalty = building.GetComponent<Loyal>();

          // Each player checks every building. Buildings without a Loyal component go to slot 0,
          // the first fixed child; the rest go to whichever players IsOwned accepts.
          if ((buildingLoyalty == null && i == 0) || player.IsOwned(buildingLoyalty))
            playerData.Buildings.Add(MapEditorUtils.GetBuildingData(building));
        }

        playerData.Units.Clear();

        foreach (Unit unit in Map.Default.transform.GetComponentsInChildren<Unit>())
        {
          Loyal unitLoyalty = unit.GetComponent<Loyal>();

          // Same ownership rule as for buildings: unowned units are saved under slot 0.
          if ((unitLoyalty == null && i == 0) || player.IsOwned(unitLoyalty))
            playerData.Units.Add(MapEditorUtils.GetUnitData(unit));
        }

        CustomMapContext.Default.CustomMapData.PlayerData.Add(playerData);
      }

      CustomMapContext.Default.CustomMapData.BotWaypoints.Clear();

      // Connections are saved as indexes into this list. If A connects to C in [A, B, C], A stores
      // [2]; a connection outside the container gives -1, which InitFromContext skips.
      var mapWaypoints = this._waypointContainer.GetComponentsInChildren<Waypoint>().ToList();

      foreach (Waypoint mapWaypoint in mapWaypoints)
      {
        CustomMapContext.Default.CustomMapData.BotWaypoints.Add(new MapWaypoint()
                                                  {
                                                    Position = mapWaypoint.transform.position,
                                                    Connections = mapWaypoint.Connections
                                                      .Select(w => mapWaypoints.FindIndex(mw => mw == w))
                                                      .ToList()
                                                  });
      }

      var creepCamps = this._campContainer.GetComponentsInChildren<CampSpawner>().ToList();
      CustomMapContext.Default.CustomMapData.CreepCamps.Clear();
      CustomMapContext.Default.CustomMapData.CreepCamps.AddRange(creepCamps.Select(MapEditorUtils.GetCreepCampData));

      // Counts only regular players, not the two fixed slots.
      CustomMapContext.Default.CustomMapData.PublishedMetadata.NumberOfPlayers = playerCount - 2;
      CustomMapContext.Default.CustomMapData.PublishedMetadata.MapType = "SKIRMISH";

      // Writes to the same path Awake loads from, so the next editor start resumes this copy.
      ES2.Save(CustomMapContext.Default.SerializeMapData(), CustomMapContext.Default.CurrentSavePath);
    }

    private void InitFromContext()
    {
      // Builds the map and its trees before anything is placed on it.
      CustomMapContext.Default.SetupMap(Map.Default, this._treePrefab);

      List<Player> players = new List<Player>();

      for (int i = 0; i < CustomMapContext.Default.CustomMapData.PlayerData.Count; i++)
      {
        PlayerData playerData = CustomMapContext.Default.CustomMapData.PlayerData[i];
        Player player;

        // The first two saved entries fill the existing fixed slots; every later one creates a new
        // player via AddPlayer, so child order matches save order.
        if (i < 2)
          player = this._playersContainer.transform.GetChild(i).GetComponent<Player>();
        else
          player = this.AddPlayer(playerData.Color, playerData.SkirmishPlacement);

        player.Active = playerData.Active;
        player.Race = playerData.Race;
        player.PlayerName = playerData.PlayerName;

        players.Add(player);

        foreach (BuildingData buildingData in playerData.Buildings)
        {
          MapEditorUtils.PlaceBuildingData(buildingData, player, Map.Default);
        }

        foreach (UnitData unitData in playerData.Units)
        {
          MapEditorUtils.PlaceUnitData(unitData, player, Map.Default);
        }
      }

      // Team links are restored in a second pass because a teammate's marker may belong to a
      // player created later. Links are added both ways and only when missing, so mutual entries
      // in the save produce no duplicates.
      for (var i = 2; i < CustomMapContext.Default.CustomMapData.PlayerData.Count; i++)
      {
        MapEditorMarker mainMarker = this.GetPlayerMainMarker(i);
        PlayerData playerData = CustomMapContext.Default.CustomMapData.PlayerData[i];

        if (playerData.SkirmishPlacement.Team == null)
          continue;

        foreach (int index in playerData.SkirmishPlacement.Team)
        {
          MapEditorMarker teammateMarker = this.GetPlayerMainMarker(index + 2);

          if (mainMarker != null && teammateMarker != null && !mainMarker.Connections.Contains(teammateMarker))
            mainMarker.Connections.Add(teammateMarker);

          if (mainMarker != null && teammateMarker != null && !teammateMarker.Connections.Contains(mainMarker))
            teammateMarker.Connections.Add(mainMarker);

          PlayerEditor.RedrawTeamConnection(mainMarker, teammateMarker, this._linePrefab);
        }
      }

      // Waypoints are also rebuilt in two passes: all are created first so that connection
      // indexes, which may point forward, resolve in the second pass.
      Dictionary<MapWaypoint, Waypoint> waypoints = new Dictionary<MapWaypoint, Waypoint>();

      foreach (MapWaypoint mapWaypoint in CustomMapContext.Default.CustomMapData.BotWaypoints)
      {
        waypoints[mapWaypoint] = WaypointEditor.CreateWaypoint(mapWaypoint.Position, this._waypointContainer);
      }

      foreach (MapWaypoint mapWaypoint in CustomMapContext.Default.CustomMapData.BotWaypoints)
      {
        // Negative indexes, saved for connections that were not found, are dropped.
        waypoints[mapWaypoint].Connections.AddRange(mapWaypoint.Connections.Where(w => w >= 0).Select(w => waypoints[CustomMapContext.Default.CustomMapData.BotWaypoints[w]]));
      }

      WaypointEditor.RedrawWaypointConnections(this._waypointContainer, this._linePrefab);

      foreach (CreepCampData campData in CustomMapContext.Default.CustomMapData.CreepCamps)
      {
        CampSpawner campMarker = CampEditor.CreateCampMarker(campData.Position, this._campContainer);
        // Gets the player list in save order so each camp is tied to the right players.
        CampSpawner ctrlSpawner = MapEditorUtils.PlaceCreepCampDataData(campData, players, this._campContainer, campMarker.gameObject);
        // The spawner is disabled, so its Unity update callbacks do not run in the editor.
        ctrlSpawner.enabled = false;

        CampEditor.RedrawSpawns(ctrlSpawner);
      }

      // Any saved slot index other than -1 turns the lock option on.
      GeneralSettingsEditor.Default.SetLockActivePlayerSlot(CustomMapContext.Default.CustomMapData.PublishedMetadata.LockedActivePlayerSlotIndex != -1);
    }

    private MapEditorMarker GetPlayerMainMarker(int playerIndex)
    {
      // Returns null for an index outside the container or a player without a main-building
      // marker; the search includes nested children.
      if (playerIndex >= 0 && playerIndex < this._playersContainer.childCount)
      {
        return this._playersContainer.transform.GetChild(playerIndex).GetComponentsInChildren<MapEditorMarker>()
          .FirstOrDefault(m => m.CurrentType == MapEditorMarker.Type.PlayerMainBuilding);
      }

      return null;
    }

    public Texture2D GetMapPreviewTexture(float aspectRatio)
    {
      Texture2D texture = this._miniMap.GetGroundTexture();

      // Wide ratios shrink the height and tall ratios shrink the width: a 256x256 ground texture
      // with ratio 2 gets 256x128, with 0.5 gets 128x256, and with 1 is left as it is.
      if (aspectRatio > 1)
      {
        TextureScale.Point(texture, texture.width, (int)(texture.height / aspectRatio));
      }

      if (aspectRatio < 1)
      {
        TextureScale.Point(texture, (int)(texture.width * aspectRatio), texture.height);
      }

      // The same texture object that was handed to TextureScale.Point is returned.
      return texture;
    }
  }
}

/*
 * Carries the chosen game setup from the menu into the loaded level: which campaign level, which
 * skirmish map and players, or which saved game to restore. A Create overload builds a new
 * GameObject holding the context and fills one group of fields for that game mode, leaving the
 * rest at their defaults. The level side reaches it through Default. The save-backed properties
 * read from whichever save object was stored, checking the mission save before the skirmish save.
 */
using System.Collections.Generic;
using Configuration;
using Serialization;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using Assemblies.Common;
using Serialization.MainComponents;

namespace UI.GameMenu.Components
{
    public class MenuContext : MonoBehaviour
    {
        private const string ObjectName = "MenuContext";

        /// <summary>
        /// At most one of these two is set by the Create overloads. When both are null, HasGameSave
        /// is false and every save-backed property returns null, or Vector2.zero for the camera.
        /// </summary>
        private ZallaraCampaignMissionSave _missionSave;
        private ZallaraSkirmishSave _skirmishSave;

        /// <summary>
        /// True only for the mission-save overload, which asks the level to restore a mid-mission
        /// save. It is false for a fresh campaign start.
        /// </summary>
        public bool StartLoadingLevel { get; private set; }

        public int CampaignLevelIndex { get; private set; }

        public List<LevelEntitySave> EntitySaves { get; private set; }

        public bool HasGameSave => _missionSave != null || _skirmishSave != null;

        /// <summary>
        /// Falls back to Vector2.zero when no save is held, so callers should check HasGameSave
        /// before trusting a zero position.
        /// </summary>
        public Vector2 SavedCameraPosition => 
            _missionSave != null ? _missionSave.CameraPosition :
            _skirmishSave != null ? _skirmishSave.CameraPosition : Vector2.zero;

        public string SkirmishMapName { get; private set; }

        public List<SkirmishPlayer> SkirmishPlayers { get; private set; }
        
        public string SkirmishActivePlayerName => _skirmishSave != null ? _skirmishSave.ActivePlayerName : null;
        
        /// <summary>
        /// Only the skirmish save has per-player saves, so this is null for mission saves even when
        /// HasGameSave is true.
        /// </summary>
        public List<SkirmishPlayerSave> SkimirshPlayerSaves => _skirmishSave != null ? _skirmishSave.SkirmishEntitySaves : null;

        public MapSave MapSave => _missionSave != null ? _missionSave.MapSave :
                                  _skirmishSave != null ? _skirmishSave.MapSave : null;
                                  
        public PlayersSave PlayersSave => _missionSave != null ? _missionSave.PlayersSave :
                                          _skirmishSave != null ? _skirmishSave.PlayersSave : null;

        public List<ObjectiveSave> ObjectivesSaves => _missionSave != null ? _missionSave.Objectives :
                                                       _skirmishSave != null ? _skirmishSave.Objectives : null;

        public List<EventSave> EventSaves => _missionSave != null ? _missionSave.CollisionEvents :
                                             _skirmishSave != null ? _skirmishSave.CollisionEvents : null;

        /// <summary>
        /// The skirmish save exposes the same data under the member CutsScenes.
        /// </summary>
        public List<CutsceneSave> CutsceneSaves => _missionSave != null ? _missionSave.Cutscenes :
                                                    _skirmishSave != null ? _skirmishSave.CutsScenes : null;

        public List<FlowDataSave> FlowDataSaves => _missionSave != null ? _missionSave.FlowData :
                                                    _skirmishSave != null ? _skirmishSave.FlowData : null;

        public List<Serialization.MainComponents.FlowSave> FlowSaves => _missionSave != null ? _missionSave.Flows :
                                                                         _skirmishSave != null ? _skirmishSave.Flows : null;

        public List<PlaceableMutatingSave> PlaceableMutatingSaves => _missionSave != null ? _missionSave.PlaceablesMutating :
                                                                     _skirmishSave != null ? _skirmishSave.PlaceablesMutating : null;

        public List<MatchStatsSave> MatchStatsSaves => _missionSave != null ? _missionSave.MatchStats :
                                                        _skirmishSave != null ? _skirmishSave.MatchStats : null;

        public CustomMapData CustomMapData { get; private set; }
        
        public bool RandomizePlayerPositions { get; private set; }

        private static MenuContext _default;

        /// <summary>
        /// Finds an existing context in the scene on first access and caches it. It stays null if
        /// none exists.
        /// </summary>
        public static MenuContext Default
        {
            get
            {
                if (_default == null)
                {
                    _default = FindObjectOfType<MenuContext>();
                }

                return _default;
            }
        }

        private void Awake()
        {
            // Awake runs as soon as Create adds the component to its new active GameObject, so the
            // most recently created context replaces any cached Default.
            _default = this;
        }

        public static GameObject Create(CampaignSave campaignSave)
        {
            var obj = new GameObject(ObjectName);
            var context = obj.AddComponent<MenuContext>();

            // A campaign resume starts from the last played level and takes that level's saved
            // entities, without loading a full mission save.
            context.CampaignLevelIndex = campaignSave.LastPlayedLevel;
            context.EntitySaves = campaignSave.GetCurrentLevelSavedEntities();
            context.StartLoadingLevel = false;
            context._missionSave = null;
            
            return obj;
        }

        public static GameObject Create(ZallaraCampaignMissionSave missionSave)
        {
            var obj = new GameObject(ObjectName);
            var context = obj.AddComponent<MenuContext>();

            context.CampaignLevelIndex = missionSave.LevelIndex;
            // Entities come from the mission's own campaign entity save, not from the
            // campaign-level lookup used by the overload above.
            context.EntitySaves = missionSave.CampaignEntitySave.SavedEntities;
            context.StartLoadingLevel = true;
            context._missionSave = missionSave;
            
            return obj;
        }

        public static GameObject Create(ZallaraSkirmishSave skirmishSave)
        {
            var obj = new GameObject(ObjectName);
            var context = obj.AddComponent<MenuContext>();

            context.SkirmishMapName = skirmishSave.SceneName;
            context._skirmishSave = skirmishSave;
            // The player list starts empty for a restored skirmish. Per-player state comes from
            // SkimirshPlayerSaves instead.
            context.SkirmishPlayers = new List<SkirmishPlayer>();

            return obj;
        }
        
        public static GameObject Create(ZallaraSkirmishSave skirmishSave, CustomMapData customMapData)
        {
            var obj = new GameObject(ObjectName);
            var context = obj.AddComponent<MenuContext>();

            // This restore path stores the custom map data instead of a scene name, so
            // SkirmishMapName stays null.
            context.CustomMapData = customMapData;
            context._skirmishSave = skirmishSave;
            context.SkirmishPlayers = new List<SkirmishPlayer>();

            return obj;
        }

        public static GameObject Create(string skirmishMapName, List<SkirmishPlayer> skirmishPlayers)
        {
            var obj = new GameObject(ObjectName);
            var context = obj.AddComponent<MenuContext>();

            context.SkirmishMapName = skirmishMapName;
            // The player list is copied, so later edits to the caller's list do not change the
            // context.
            context.SkirmishPlayers = new List<SkirmishPlayer>(skirmishPlayers);
            context.RandomizePlayerPositions = true;
            return obj;
        }
        
        public static GameObject Create(CustomMapData customMapData, List<SkirmishPlayer> skirmishPlayers, 
            bool randomizePlayerPositions = true)
        {
            var obj = new GameObject(ObjectName);
            var context = obj.AddComponent<MenuContext>();

            context.CustomMapData = customMapData;
            context.SkirmishPlayers = new List<SkirmishPlayer>(skirmishPlayers);
            // Unlike the named-map overload, this one lets the caller switch off position
            // randomization. It defaults to true.
            context.RandomizePlayerPositions = randomizePlayerPositions;
            return obj;
        }
    }
}

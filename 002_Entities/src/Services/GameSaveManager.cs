/*
 * Stores and retrieves saved games through ES2, tracking them in a metadata list persisted under
 * DatabaseName. The lazily created singleton loads that list once. SaveGame snapshots the current
 * scene into a campaign or skirmish save, writes it to a hashed file name, appends metadata and
 * rewrites the list through Persist. Lookups match saves by profile identifier and name.
 * GameSaveMetadata keeps the campaign or skirmish kind inside the stored profile identifier. The
 * quicksave helpers derive a fixed name from the active scene and reuse the same lookups.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Configuration;
using Entities.Components;
using EventManagement;
using EventManagement.Data;
using EventManagement.Events;
using EventManagement.Flows;
using JetBrains.Annotations;
using Level.Objectives;
using MapEditor;
using Serialization;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Services
{
    public class GameSaveManager
    {
        /// <summary>
        /// Key under which the whole metadata list is saved and loaded as one unit.
        /// </summary>
        private const string DatabaseName = "Zallara!.gamesaves";
        private static volatile GameSaveManager _default;
        private static readonly object GlobalLock = new object();

        /// <summary>
        /// In-memory copy of the metadata list. Every change to it is followed by Persist, so the
        /// stored list matches.
        /// </summary>
        private readonly List<GameSaveMetadata> _gameSaveListLazy = new List<GameSaveMetadata>();

        private GameSaveManager()
        {
            // When no stored list exists, the manager starts empty; a null load result also gives
            // an empty list.
            if (ES2.Exists(DatabaseName))
            {
                _gameSaveListLazy.Clear();
                _gameSaveListLazy.AddRange(ES2.LoadList<GameSaveMetadata>(DatabaseName) ?? new List<GameSaveMetadata>());
            }
        }

        private List<GameSaveMetadata> GameSaveList
        {
            get { return _gameSaveListLazy; }
        }

        /// <summary>
        /// Double-checked locking: once the instance exists, the unlocked read returns quickly. The
        /// second check inside the lock stops two threads from both constructing one, and the
        /// volatile field makes the published instance visible to every thread.
        /// </summary>
        public static GameSaveManager Default
        {
            get
            {
                if (_default != null)
                {
                    return _default;
                }

                lock (GlobalLock)
                {
                    if (_default == null)
                    {
                        _default = new GameSaveManager();
                    }
                }

                return _default;
            }
        }

        public ReadOnlyCollection<GameSaveMetadata> GetSavedGamesMetadata(string profileIdentifier)
        {
            // Sorted newest first. GetProfileIdentifier strips the skirmish marker, so a profile's
            // campaign and skirmish saves appear together.
            return GameSaveList
                .Where(gs => gs.GetProfileIdentifier() == profileIdentifier)
                .OrderByDescending(gs => gs.Created)
                .ToList()
                .AsReadOnly();
        }

        public ZallaraCampaignMissionSave LoadCampaignMissionSave(GameSaveMetadata gameSaveMetadata)
        {
            // Re-finds the stored entry by profile and name instead of using the caller's object,
            // so the file name and kind come from the persisted list.
            var gameSave = GameSaveList.FirstOrDefault(item =>
                item.GetProfileIdentifier() == gameSaveMetadata.GetProfileIdentifier() &&
                item.Name == gameSaveMetadata.Name);

            // Returns null when the save is unknown, is a skirmish save, or its file no longer
            // exists.
            if (gameSave == null || gameSave.IsSkirmish || !ES2.Exists(gameSave.File))
            {
                return null;
            }
            
            return ES2.Load<ZallaraCampaignMissionSave>(gameSave.File);
        }

        public ZallaraSkirmishSave LoadSkirmishSave(GameSaveMetadata gameSaveMetadata)
        {
            var gameSave = GameSaveList.FirstOrDefault(item =>
                item.GetProfileIdentifier() == gameSaveMetadata.GetProfileIdentifier() &&
                item.Name == gameSaveMetadata.Name);

            // Mirrors the campaign check: only skirmish entries whose file exists are loaded.
            if (gameSave == null || !gameSave.IsSkirmish || !ES2.Exists(gameSave.File))
            {
                return null;
            }

            return ES2.Load<ZallaraSkirmishSave>(gameSave.File);
        }

        public void SaveGame(string name, string profileIdentifier)
        {
            var existingMetadata = GameSaveList.FirstOrDefault(item =>
                item.GetProfileIdentifier() == profileIdentifier && item.Name == name);

            // Overwriting a save with the same name first deletes its file and metadata, which
            // also frees its file name for the check below.
            if (existingMetadata != null)
            {
                DeleteSavedGame(existingMetadata);
            }

            // The file name depends on the save name; if another profile's save already uses that
            // file, this profile's save gets its own file so neither overwrites the other.
            var fileName = GetFileNameForName(name);
            if (GameSaveList.Any(item => item.File == fileName))
            {
                // Example: if profile P1 already owns the file for save name A and profile P2 now
                // saves A, P2's name becomes the hash of P2 and the hash of A joined by a colon.
                // GetFileNameForName then hashes that string once more.
                fileName = GetFileNameForName(GetStringSha256Hash(profileIdentifier) + ":" + GetStringSha256Hash(name));
            }

            // The same IsSkirmish flag picks both the save type and the kind recorded in the
            // metadata. That is what lets each load method reject saves of the other kind.
            if (ObjectiveManager.Default.IsSkirmish)
            {
                ES2.Save(CreateSkirmishGameSave(), fileName);
            }
            else
            {
                ES2.Save(CreateCampaignMissinGameSave(), fileName);
            }

            // Metadata is added only after the save file has been written, and then the full list
            // is rewritten.
            GameSaveList.Add(new GameSaveMetadata(name: name, fileName: fileName, profileIdentifier: profileIdentifier,
                                                  isSkirmish: ObjectiveManager.Default.IsSkirmish));
            Persist();
        }

        private ZallaraCampaignMissionSave CreateCampaignMissinGameSave()
        {
            // The stored level is one less than ObjectiveManager's CampaignLevel.
            var campaignLevel = ObjectiveManager.Default.CampaignLevel - 1;

            var levelEntitySaves = new List<LevelEntitySave>();
            // Campaign saves flatten every player's entities into one list, unlike skirmish saves,
            // which keep them per player.
            foreach (var p in PlayerManager.Default.GetAllPlayers())
            {
                levelEntitySaves.AddRange(p.GetSavedEntities());
            }

            var cameraPosition = MainCamera.Default.Camera.transform.position;
            var save = new ZallaraCampaignMissionSave(campaignLevel, levelEntitySaves, Maps.Map.Default, cameraPosition);

            // Store game state
            save.StoreGameEvents(ZallaraGameAssetProvider.Default.FindAllInActiveScene<Event>());
            save.StoreObjectives(ObjectiveManager.Default.AllObjectives);
            save.StoreCutscenes(ZallaraGameAssetProvider.Default.FindAllInActiveScene<CutScene>());
            save.StoreFlows(ZallaraGameAssetProvider.Default.FindAllInActiveScene<Flow>());
            save.StoreFlowData(ZallaraGameAssetProvider.Default.FindAllInActiveScene<UnitFlowData>());
            save.StoreFlowDataCollections(ZallaraGameAssetProvider.Default.FindAllInActiveScene<UnitCollectionFlowData>());
            save.StorePlaceablesMutating(ZallaraGameAssetProvider.Default.FindAllInActiveScene<PlaceableMutating>());

            return save;
        }

        private ZallaraSkirmishSave CreateSkirmishGameSave()
        {
            var scene = SceneManager.GetActiveScene().name;

            // Keyed by Player, so Add throws if GetAllPlayers yields the same player twice.
            var levelEntitySaves = new Dictionary<Player, IEnumerable<LevelEntitySave>>();
            foreach (var p in PlayerManager.Default.GetAllPlayers())
            {
                levelEntitySaves.Add(p, p.GetSavedEntities());
            }

            var cameraPosition = MainCamera.Default.Camera.transform.position;
            ZallaraSkirmishSave save;
            // A custom map is stored by its published identifier with a null scene name; a
            // built-in map is stored by scene name with a null identifier.
            if (CustomMap.Default != null)
            {
                save = new ZallaraSkirmishSave(null, CustomMap.Default.PublishedIdentifier, levelEntitySaves,
                                             Maps.Map.Default, cameraPosition);
            }
            else
            {
                save = new ZallaraSkirmishSave(scene, null, levelEntitySaves, Maps.Map.Default, cameraPosition);
            }

            // Store game state
            save.StoreGameEvents(ZallaraGameAssetProvider.Default.FindAllInActiveScene<Event>());
            save.StoreObjectives(ObjectiveManager.Default.AllObjectives);
            save.StoreCutScenes(ZallaraGameAssetProvider.Default.FindAllInActiveScene<CutScene>());
            save.StoreFlows(ZallaraGameAssetProvider.Default.FindAllInActiveScene<Flow>());
            save.StoreFlowData(ZallaraGameAssetProvider.Default.FindAllInActiveScene<UnitFlowData>());
            save.StoreFlowDataCollections(ZallaraGameAssetProvider.Default.FindAllInActiveScene<UnitCollectionFlowData>());
            save.StorePlaceablesMutating(ZallaraGameAssetProvider.Default.FindAllInActiveScene<PlaceableMutating>());

            return save;
        }

        public void DeleteSavedGame(GameSaveMetadata gameSaveMetadata)
        {
            var gameSave = GameSaveList.FirstOrDefault(item =>
                item.GetProfileIdentifier() == gameSaveMetadata.GetProfileIdentifier() &&
                item.Name == gameSaveMetadata.Name);

            if (gameSave != null)
            {
                // The file is deleted before the metadata entry is dropped and the list is
                // re-saved.
                ES2.Delete(gameSave.File);
                GameSaveList.Remove(gameSave);
                Persist();
            }
        }

        /**
         * Creates a unique filename from a provided string.
         */

        private static string GetFileNameForName(string name)
        {
            // A save name of null or empty hashes to an empty string, giving "ZallaraGameSave_.lgs".
            return $"{"ZallaraGameSave_"}{GetStringSha256Hash(name)}.lgs";
        }

        /// <summary>
        /// Rewrites the whole list each time rather than single entries.
        /// </summary>
        private void Persist()
        {
            ES2.Save(GameSaveList, DatabaseName);
        }

        public string GetQuickSaveName(CampaignsConfig campaignsConfig)
        {
            // Example: if no campaign level matches the active scene, a scene named Level3 yields
            // "Level3 - Quicksave".
            var sceneName = SceneManager.GetActiveScene().name;
            var campaignLevel = campaignsConfig.GetCampaignLevelFromSceneName(sceneName);
            var saveGameName = campaignLevel != null ? campaignLevel.Name : sceneName;

            return $"{saveGameName} - Quicksave";
        }

        public string GetQuickSaveName(SkirmishMapsConfig skirmishMapsConfig)
        {
            var sceneName = SceneManager.GetActiveScene().name;
            var campaignLevel = skirmishMapsConfig.Maps.FirstOrDefault(mc => mc.Name == sceneName);
            var saveGameName = campaignLevel != null ? campaignLevel.Title : sceneName;
            
            // A loaded custom map's name overrides both the configured map title and the scene
            // name.
            if (CustomMap.Default != null)
            {
                saveGameName = CustomMap.Default.Name;
            }

            return $"{saveGameName} - Skirmish Quicksave";
        }

        public ZallaraCampaignMissionSave LoadCampaignMissionQuickSaveGame(CampaignsConfig campaignsConfig, string profileIdentifier)
        {
            // The name is recomputed from the active scene, so only the quicksave of the currently
            // loaded scene can be found.
            var gameSave = GameSaveList.FirstOrDefault(item =>
                item.GetProfileIdentifier() == profileIdentifier &&
                item.Name == GetQuickSaveName(campaignsConfig));
            return gameSave != null ? LoadCampaignMissionSave(gameSave) : null;
        }

        public ZallaraSkirmishSave LoadSkirmishQuickSaveGame(SkirmishMapsConfig skirmishMapsConfig, string profileIdentifier)
        {
            var gameSave = GameSaveList.FirstOrDefault(item =>
                item.GetProfileIdentifier() == profileIdentifier &&
                item.Name == GetQuickSaveName(skirmishMapsConfig));
            return gameSave != null ? LoadSkirmishSave(gameSave) : null;
        }
        
        /**
         * Compute a SHA256 hash for a given string.
         */

        internal static string GetStringSha256Hash(string text)
        {
            // Null or empty input returns an empty string instead of the hash of zero bytes.
            if (string.IsNullOrEmpty(text))
            {
                return string.Empty;
            }

            using (var sha = new SHA256Managed())
            {
                var textData = Encoding.UTF8.GetBytes(text);
                var hash = sha.ComputeHash(textData);
                // BitConverter.ToString gives dash-separated uppercase hex pairs. Removing the
                // dashes leaves 64 hex characters for the 32-byte digest.
                return BitConverter.ToString(hash).Replace("-", string.Empty);
            }
        }
    }
    
    /// <summary>
    /// Stored record of one saved game. The fields marked Store are the ones persisted, and the
    /// empty constructor is left for implicit use.
    /// </summary>
    public class GameSaveMetadata : IStorable
    {
        /// <summary>
        /// Marker appended to the profile identifier to flag skirmish saves; GetProfileIdentifier
        /// removes it again.
        /// </summary>
        private const string SkirmishStamp = "~#.#-+[skirmish]+-#.#~";

        [Store] protected readonly string ProfileIdentifier;
        [Store] public readonly string Name;
        [Store] public readonly string File;
        [Store] public readonly DateTime Created;

        [UsedImplicitly]
        public GameSaveMetadata()
        {
        }

        internal GameSaveMetadata(string name, string fileName, string profileIdentifier, bool isSkirmish)
        {
            // Appending the marker keeps the kind inside the one persisted identifier, so no
            // separate stored field is needed.
            ProfileIdentifier = isSkirmish ? profileIdentifier + SkirmishStamp : profileIdentifier;
            Name = name;
            File = fileName;
            Created = DateTime.Now;
        }

        /// <summary>
        /// True only for entries whose identifier carries the marker, meaning those created with
        /// isSkirmish set.
        /// </summary>
        public bool IsSkirmish => ProfileIdentifier.Contains(SkirmishStamp);

        public string GetProfileIdentifier()
        {
            // Strips the marker so a profile's campaign and skirmish entries compare equal. The
            // null-conditional returns null when no identifier was stored.
            return ProfileIdentifier?.Replace(SkirmishStamp, string.Empty);
        }
    }
}

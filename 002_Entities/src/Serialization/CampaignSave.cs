/*
 * Persists campaign profiles and skirmish or campaign mission snapshots through ES2. CampaignSave
 * owns one profile file in the Profiles folder. It tracks progress and one CampaignEntitySave slot
 * per reached level, and rewrites the file on every progress change; static helpers list, create
 * and pick the most recently written profile. LevelEntitySave captures an entity's experience,
 * backpack, leveled spells and hero attributes as "key#value" strings and parses them back on
 * demand. The two mission save classes gather players, map, camera and match stats in their
 * constructors, and events, objectives, cutscenes, flows and placeables through their Store
 * methods.
 */
using System;
using System.Linq;
using Assemblies.Common.Enums;
using JetBrains.Annotations;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Serialization {
public class CampaignSave : IStorable {
	/// <summary>
	/// Relative folder with a trailing separator; file names are concatenated directly onto it, and
	/// GetProfileFiles roots it under Application.persistentDataPath.
	/// </summary>
	private static readonly string CampaignSaveFolder = "Profiles" + Path.DirectorySeparatorChar;

	[Store, UsedImplicitly]
	private string _fileName;

	[Store, UsedImplicitly]
	private string _name;

	[Store, UsedImplicitly]
	private string _identifier;

	[Store, UsedImplicitly]
	private Race _race;

	/// <summary>
	/// Highest level passed to SetProgress; it only grows there, while _lastPlayedLevel follows
	/// every call.
	/// </summary>
	[Store]
	private int _campaignProgress;

	[Store]
	private int _lastPlayedLevel;

	/// <summary>
	/// Slot i holds the entities saved after level i+1, so level 3 writes slot 2; SetProgress keeps
	/// the count at least equal to the level.
	/// </summary>
	[Store, UsedImplicitly]
	private List<CampaignEntitySave> _entitySaves = new List<CampaignEntitySave>();

	[Store]
	private DateTime _lastSaved;

	[UsedImplicitly]
	public CampaignSave() {

	}
	
	/// <summary>
	/// New profiles get a fresh GUID identifier and zero progress; the file is not written here,
	/// CreateNewSave does that.
	/// </summary>
	private CampaignSave(string name, Race race, string fileName) {
		this._identifier = Guid.NewGuid().ToString();
		this._fileName = fileName;
		this._race = race;
		this._name = name;
		this._campaignProgress = 0;
		this._lastPlayedLevel = 0;
		this._lastSaved = DateTime.Now;
	}

	public string Name { get { return this._name; } }

	public string Identifier { get { return this._identifier; } }

	public Race Race { get { return this._race; } }

	public int CampaignProgress { get { return this._campaignProgress; } }

	public int LastPlayedLevel { get { return this._lastPlayedLevel; } }

	public DateTime LastSaved { get { return this._lastSaved; } }

	public void Save() {
		// The timestamp is set before writing so the stored LastSaved matches this write.
		this._lastSaved = DateTime.Now;

		ES2.Save(this, this._fileName);
	}

	/// <summary>
	/// Persists immediately, like every mutator in this class.
	/// </summary>
	public void SetLastPlayedLevel(int level) {
		this._lastPlayedLevel = level;
		this.Save();
	}

	public void SetProgress(int level, List<LevelEntitySave> entities) {
		this._lastPlayedLevel = level;

		// A new furthest level only raises progress and relies on the loop below to append slots,
		// e.g. progress 2 with two slots and level 3 gives progress 3 and a third slot holding
		// these entities.
		if (this._campaignProgress < level) {
			this._campaignProgress = level;
		}
		else {
			// Replaying a level at or below the furthest one overwrites that level's slot; levels
			// 0 and 1 both map to slot 0, and a slot past the end of the list is left for the loop
			// below to append.
			var progressIndex = Math.Max(0, level - 1);
			if (progressIndex < this._entitySaves.Count) {
				this._entitySaves[progressIndex] = new CampaignEntitySave(entities);
			}
		}

		// In case there were code changes that caused an increment in progress, 
		while (this._entitySaves.Count < level) {
			// Every padding slot gets the same entity list, so gaps left by skipped levels still
			// hold a snapshot.
			this._entitySaves.Add(new CampaignEntitySave(entities));
		}

		this.Save();
	}

	/// <summary>
	/// Returns an empty list when the folder is missing; files that load as null are skipped, and
	/// load exceptions are not caught here.
	/// </summary>
	public static IEnumerable<CampaignSave> GetCampaignSaveList() {
		var profileList = new List<CampaignSave>();

		if (!ES2.Exists(CampaignSaveFolder)) {
			return profileList;
		}

		var profileFiles = GetProfileFiles();

		foreach (var profileFile in profileFiles) {
			// Loaded by file name inside the relative folder, not by the absolute FileInfo path.
			var profile = ES2.Load<CampaignSave>(CampaignSaveFolder + profileFile.Name);

			if (profile != null) {
				profileList.Add(profile);
			}
		}

		return profileList;
	}

	/// <summary>
	/// Numbering starts at the folder's file count, counting files of any extension, and steps up
	/// until SaveN.profile is free; e.g. two files with Save2.profile present yields Save3.profile.
	/// Every new profile uses Race.Order.
	/// </summary>
	public static void CreateNewSave(string name) {
		var saveCount = ES2.Exists(CampaignSaveFolder) ? ES2.GetFiles(CampaignSaveFolder).Length : 0;
		while (ES2.Exists(CampaignSaveFolder + string.Format("Save{0}.profile", saveCount))) {
			saveCount++;
		}
		var saver = new CampaignSave(name, Race.Order, CampaignSaveFolder + string.Format("Save{0}.profile", saveCount));

		// Written straight away so the profile shows up in GetCampaignSaveList and becomes the
		// newest file for LoadCurrent.
		ES2.Save(saver, saver._fileName);
	}

	public void Delete() {
		if (ES2.Exists(this._fileName)) {
			ES2.Delete(this._fileName);
		}
	}

	/// <summary>
	/// Takes a bare file name. A file that throws while loading is logged and deleted; null is
	/// returned for that case, for a null name and for a missing file.
	/// </summary>
	private static CampaignSave LoadSave(string fileName) {
		if (fileName == null) {
			return null;
		}

		var path = CampaignSaveFolder + fileName;
		if (ES2.Exists(path)) {
			try {
				var save = ES2.Load<CampaignSave>(path);
				return save;
			}
			catch (Exception e) {
				Debug.LogException(e);
				ES2.Delete(path);
			}
		}

		return null;
	}

	public static CampaignSave LoadCurrent() {
		return LoadSave(GetCurrentFileName());
	}

	public static bool HasCurrentSave() {
		return GetCurrentFileName() != null;
	}

	/// <summary>
	/// Picks the .profile file with the latest write time, using its creation time instead when the
	/// write time reports a year of 1601 or earlier.
	/// </summary>
	private static string GetCurrentFileName() {
		if (!ES2.Exists(CampaignSaveFolder)) {
			return null;
		}

		var profileFiles = GetProfileFiles();

		var newest = profileFiles
			.Select(f => f.LastWriteTime.Year <= 1601 ? f.CreationTime : f.LastWriteTime)
			.OrderByDescending(x => x).FirstOrDefault();

		// The newest value is matched back against either timestamp, so the first file whose write
		// or creation time equals it wins; with no profile files the list is empty and null is
		// returned.
		var newestProfile = profileFiles.FirstOrDefault(x => x.LastWriteTime == newest || x.CreationTime == newest);
		return newestProfile == null ? null : newestProfile.Name;
	}

	/// <summary>
	/// Returns null when the folder is missing, which is why callers check the folder first. ES2
	/// names become FileInfo objects under persistentDataPath so timestamps and extensions can be
	/// read, and only .profile files are kept.
	/// </summary>
	private static List<FileInfo> GetProfileFiles() {
		if (!ES2.Exists(CampaignSaveFolder)) {
			return null;
		}

		var profileFiles = ES2.GetFiles(CampaignSaveFolder)
			.Select(x => new FileInfo(Application.persistentDataPath + Path.DirectorySeparatorChar + CampaignSaveFolder + x))
			.ToList();

		return profileFiles.Where(f => f.Extension == ".profile").ToList();
	}

	public List<LevelEntitySave> GetCurrentLevelSavedEntities() {
		// Uses the last played level as the limit, so slots of later levels are ignored when
		// replaying an earlier one.
		return this.GetLevelSavedEntities(this._lastPlayedLevel);
	}

	public List<LevelEntitySave> GetLevelSavedEntities(int levelLimit) {
		var returnList = new List<LevelEntitySave>();

		for (var levelIterator = this._entitySaves.Count - 1; levelIterator >= 0; levelIterator--) {
			// Slots at or above levelLimit are skipped, e.g. levelLimit 2 reads only slots 1 and
			// 0; a limit of 0 or less returns an empty list.
			if (levelIterator > (levelLimit - 1)) {
				continue;
			}

			foreach (var savedEntity in this._entitySaves[levelIterator].SavedEntities) {
				// Walking from the newest slot down means the most recent snapshot of a name wins
				// and older entries with the same name are dropped.
				if (returnList.All(les => les.Name != savedEntity.Name)) {
					returnList.Add(savedEntity);
				}
			}
		}


		return returnList;
	}
}

public class CampaignEntitySave : IStorable
{
	[Store]
	private List<LevelEntitySave> _savedEntities = new List<LevelEntitySave>();

	[UsedImplicitly]
	public CampaignEntitySave() {

	}

	/// <summary>
	/// Null input yields an empty slot; the entities are copied into this slot's own list.
	/// </summary>
	public CampaignEntitySave(IEnumerable<LevelEntitySave> savedEntities) {
		this._savedEntities.Clear();

		if (savedEntities != null) {
			this._savedEntities.AddRange(savedEntities);
		}
	}

	public List<LevelEntitySave> SavedEntities { get { return this._savedEntities; } }
}

public class SkirmishPlayerSave : IStorable {
	[Store]
	private string _playerName;

	[Store]
	private int _playerRace;

	[Store]
	private string _playerColor;

	[Store]
	private string _agentConfigName;

	[Store]
	private List<LevelEntitySave> _savedEntities = new List<LevelEntitySave>();

	[UsedImplicitly]
	public SkirmishPlayerSave() {
		
	}

	/// <summary>
	/// Enables the player component as a side effect before reading name, race and color; race is
	/// stored as its int value.
	/// </summary>
	public SkirmishPlayerSave(Player player, IEnumerable<LevelEntitySave> savedEntities) {
		player.enabled = true;
		this._playerName = player.PlayerName;
		this._playerRace = (int)player.Race;
		this._playerColor = player.Color;
		if (savedEntities != null) {
			this._savedEntities.AddRange(savedEntities);
		}

		var agent = player.GetComponent<AI.Bot.Agents.SkirmishAgent>();
		// Config is tested with Unity's object truthiness, so a missing or destroyed config leaves
		// the agent config name null.
		if (agent != null && agent.Config) {
			this._agentConfigName = agent.Config.name;
		}
	}

	public string PlayerName { get { return this._playerName; } }

	public int PlayerRace { get { return this._playerRace; } }

	public string PlayerColor { get { return this._playerColor; } }

	public string AgentConfigName { get { return this._agentConfigName; } }

	public List<LevelEntitySave> SavedEntities { get { return this._savedEntities; } }
}

public class LevelEntitySave : IStorable
{
	[Store]
	private string _name;

	[Store]
	private int _experiencePoints;

	[Store]
	private List<string> _backpackItems = new List<string>();

	[Store]
	private List<string> _levelableSpells = new List<string>();

	[Store]
	private List<string> _attributes = new List<string> ();

	[Store]
	private int _skillPoints;

	[UsedImplicitly]
	public LevelEntitySave() {

	}

	/// <summary>
	/// Each optional component contributes only when present; entities without it keep zero values
	/// and empty lists.
	/// </summary>
	public LevelEntitySave(Entities.Entity entity) {
		this._name = entity.Name;

		if (entity.GetComponent<Entities.Components.Experienced>() != null) {
			this._experiencePoints = entity.GetComponent<Entities.Components.Experienced>().ExperiencePoints;
		}

		if (entity.GetComponent<Entities.Components.Backpacker>() != null) {
			this._backpackItems.Clear();
			foreach (var ability in entity.GetComponent<Entities.Components.Backpacker>().AbilityMeta) {
				// Entries are encoded as identifier#position; the properties and getters below
				// split on '#' to recover each half.
				this._backpackItems.Add(ability.GetAbility().Identifier + "#" + ability.Position);
			}
		}

		if (entity.GetComponent<Entities.Components.Heroic>() != null) {	
			this._levelableSpells.Clear();
			foreach (var ability in entity.GetComponent<Entities.Components.Heroic>().AbilityMeta) {
				var levelableAbility = ability.GetAbility() as Abilities.ILevelableAbility;
				// Only levelable abilities with a level above 0 are stored, as identifier#level.
				if (levelableAbility != null && ability.Level > 0) {
					this._levelableSpells.Add(ability.GetAbility().Identifier + "#" + ability.Level);
				}
			}

			var heroEntity = entity.GetComponent<Entities.Components.Heroic>();
			this._skillPoints = heroEntity.SkillPoints;
			// Unmodified attribute values are truncated to int, so active modifiers are not
			// stored.
			this._attributes.Add ("Constitution#" + (int)heroEntity.Constitution.GetUnmodifiedValue ());
			this._attributes.Add ("Dexterity#" + (int)heroEntity.Dexterity.GetUnmodifiedValue ());
			this._attributes.Add ("Stamina#" + (int)heroEntity.Stamina.GetUnmodifiedValue ());
			this._attributes.Add ("Rage#" + (int)heroEntity.Rage.GetUnmodifiedValue ());
			this._attributes.Add ("Cunning#" + (int)heroEntity.Cunning.GetUnmodifiedValue ());
			this._attributes.Add ("Intelligence#" + (int)heroEntity.Intelligence.GetUnmodifiedValue ());
			this._attributes.Add ("AttributePoints#" + heroEntity.AttributePoints);
		}
	}

	public string Name { get { return this._name; } }

	public int ExperiencePoints { get { return this._experiencePoints; } }

	public int SkillPoints { get { return this._skillPoints; } }


	/// <summary>
	/// Each call builds a new list holding only the text before the first '#', so editing the
	/// result does not change the save.
	/// </summary>
	public List<string> BackpackItems { get { return this._backpackItems.Select(x => x.Split('#').First()).ToList(); } }

	public List<string> LevelableSpells { get { return this._levelableSpells.Select(x => x.Split('#').First()).ToList(); } }

	public List<string> Attributes { get { return this._attributes.Select(x => x.Split('#').First()).ToList(); } }


	/// <summary>
	/// The index follows BackpackItems order; an index past the end gives 0, otherwise the text
	/// after the last '#' is parsed, e.g. "Sword#4" gives 4.
	/// </summary>
	public int GetBackpackItemPosition(int backpackItemIndex) {
		if (backpackItemIndex >= _backpackItems.Count) {
			return 0;
		}

		var positionString = this._backpackItems[backpackItemIndex].Split('#').Last();
		return int.Parse(positionString);
	}

	public int GetSpellLevel(string spellName) {
		// Matches by prefix, so the first entry starting with spellName is used; a name with no
		// entry gives level 0.
		var matchedString = this._levelableSpells.FirstOrDefault(x => x.StartsWith(spellName));
		return matchedString == null ? 0 : int.Parse(matchedString.Split('#').Last());
	}

	/// <summary>
	/// Same lookup as GetSpellLevel over the attribute entries, e.g. "Rage" reads "Rage#7" as 7;
	/// unknown names give 0.
	/// </summary>
	public int GetAttributeValue(string spellName) {
		var matchedString = this._attributes.FirstOrDefault(x => x.StartsWith(spellName));
		return matchedString == null ? 0 : int.Parse(matchedString.Split('#').Last());
	}
}

public class ZallaraCampaignMissionSave : IStorable {
	[Store, UsedImplicitly]
	public int LevelIndex;

	[Store, UsedImplicitly]
	public CampaignEntitySave CampaignEntitySave;

	[Store, UsedImplicitly]
	public MainComponents.PlayersSave PlayersSave;

	[Store, UsedImplicitly]
	public MainComponents.MapSave MapSave;

	[Store, UsedImplicitly]
	public Vector2 CameraPosition;

	[Store, UsedImplicitly]
	public readonly List<MainComponents.EventSave> CollisionEvents = new List<MainComponents.EventSave>();

	[Store, UsedImplicitly]
	public readonly List<MainComponents.ObjectiveSave> Objectives = new List<MainComponents.ObjectiveSave>();

	[Store, UsedImplicitly]
	public readonly List<MainComponents.CutsceneSave> Cutscenes = new List<MainComponents.CutsceneSave>();

	[Store, UsedImplicitly]
	public readonly List<MainComponents.FlowSave> Flows = new List<MainComponents.FlowSave>();

	[Store, UsedImplicitly]
	public readonly List<MainComponents.FlowDataSave> FlowData = new List<MainComponents.FlowDataSave>();

	[Store, UsedImplicitly]
	public readonly List<MainComponents.PlaceableMutatingSave> PlaceablesMutating = new List<MainComponents.PlaceableMutatingSave>();

	[Store, UsedImplicitly]
	public List<MainComponents.MatchStatsSave> MatchStats = new List<MainComponents.MatchStatsSave> ();

	[UsedImplicitly]
	public ZallaraCampaignMissionSave() {
		
	}

	/// <summary>
	/// Reads players and relations from the default PlayerManager during construction, so the save
	/// reflects the live game at that moment; the event, objective, cutscene, flow and placeable
	/// lists stay empty until the Store methods are called.
	/// </summary>
	public ZallaraCampaignMissionSave(int levelIndex, IEnumerable<LevelEntitySave> campaignEntities, Maps.Map map, Vector2 cameraPosition) {
		this.LevelIndex = levelIndex;
		this.CampaignEntitySave = new CampaignEntitySave(campaignEntities);

		var players = Services.PlayerManager.Default.GetAllPlayers();
		this.PlayersSave = new MainComponents.PlayersSave(players, Services.PlayerManager.Default.PlayerRelations);
		this.MapSave = new MainComponents.MapSave(map, players);
		this.CameraPosition = cameraPosition;

		foreach (var player in players) {
			// Only players with a stats group and existing match stats get a MatchStatsSave entry.
			if (string.IsNullOrEmpty (player.StatsGroup)) {
				continue;
			}

			var stats = Services.GameEventsManager.Default.GetMatchStats (player.StatsGroup);
			if (stats != null) {
				this.MatchStats.Add(new MainComponents.MatchStatsSave(player, stats));
			}
		}
	}

	/// <summary>
	/// Appends to whatever the list already holds; nothing is cleared first.
	/// </summary>
	public void StoreGameEvents(IEnumerable<EventManagement.Events.Event> gameEvents) {
		foreach (var gameEvent in gameEvents) {
			this.CollisionEvents.Add(new MainComponents.EventSave(gameEvent));
		}
	}

	public void StoreObjectives(IEnumerable<Level.Objectives.Objective> objectives) {
		foreach (var objective in objectives) {
			this.Objectives.Add(new MainComponents.ObjectiveSave(objective));
		}
	}

	public void StoreCutscenes(IEnumerable<EventManagement.CutScene> cutscenes) {
		foreach (var cutscene in cutscenes) {
			this.Cutscenes.Add(new MainComponents.CutsceneSave(cutscene));
		}
	}

	public void StoreFlows(IEnumerable<EventManagement.Flows.Flow> flows) {
		foreach (var flow in flows) {
			this.Flows.Add(new MainComponents.FlowSave(flow));
		}
	}

	public void StoreFlowData(IEnumerable<EventManagement.Data.UnitFlowData> unitFlowDataList) {
		foreach (var unitFlowData in unitFlowDataList) {
			this.FlowData.Add(new MainComponents.FlowDataSave(unitFlowData));
		}
	}

	/// <summary>
	/// Shares the FlowData list with StoreFlowData, so unit and collection flow data end up
	/// interleaved in call order.
	/// </summary>
	public void StoreFlowDataCollections(IEnumerable<EventManagement.Data.UnitCollectionFlowData> unitCollectionFlowDataList) {
		foreach (var unitCollectionFlowData in unitCollectionFlowDataList) {
			this.FlowData.Add(new MainComponents.FlowDataSave(unitCollectionFlowData));
		}
	}

	/// <summary>
	/// Adds one save entry per placeable, in enumeration order.
	/// </summary>
	public void StorePlaceablesMutating(IEnumerable<PlaceableMutating> placeablesMutating) {
		foreach (var placeableMutating in placeablesMutating) {
			this.PlaceablesMutating.Add(new MainComponents.PlaceableMutatingSave(placeableMutating));
		}
	}
}

public class ZallaraSkirmishSave : IStorable {
	[Store, UsedImplicitly]
	public string SceneName;

	[Store, UsedImplicitly]
	public ulong CustomMapPublishedIdentifier;

	// Added to fix the issue of very large published identifiers not being properly deserialized
	[Store, UsedImplicitly]
	public string CustomMapPublishedIdentifier2;

	[Store, UsedImplicitly]
	public MainComponents.PlayersSave PlayersSave;

	[Store, UsedImplicitly]
	public string ActivePlayerName;

	[Store, UsedImplicitly]
	public MainComponents.MapSave MapSave;

	[Store, UsedImplicitly]
	public Vector2 CameraPosition;

	[Store, UsedImplicitly]
	public readonly List<SkirmishPlayerSave> SkirmishEntitySaves = new List<SkirmishPlayerSave>();

	[Store, UsedImplicitly]
	public readonly List<MainComponents.EventSave> CollisionEvents = new List<MainComponents.EventSave>();

	[Store, UsedImplicitly]
	public readonly List<MainComponents.ObjectiveSave> Objectives = new List<MainComponents.ObjectiveSave>();

	[Store, UsedImplicitly]
	public readonly List<MainComponents.CutsceneSave> CutsScenes = new List<MainComponents.CutsceneSave>();

	[Store, UsedImplicitly]
	public readonly List<MainComponents.FlowSave> Flows = new List<MainComponents.FlowSave>();

	[Store, UsedImplicitly]
	public readonly List<MainComponents.FlowDataSave> FlowData = new List<MainComponents.FlowDataSave>();

	[Store, UsedImplicitly]
	public readonly List<MainComponents.PlaceableMutatingSave> PlaceablesMutating = new List<MainComponents.PlaceableMutatingSave>();

	[Store, UsedImplicitly]
	public List<MainComponents.MatchStatsSave> MatchStats = new List<MainComponents.MatchStatsSave> ();

	[UsedImplicitly]
	public ZallaraSkirmishSave() {
		
	}

	/// <summary>
	/// Each player key in skirmishEntities becomes one SkirmishPlayerSave; the active player's name
	/// is stored alongside the full player list.
	/// </summary>
	public ZallaraSkirmishSave(string sceneName, string customMapPublishedIdentifier, Dictionary<Player, IEnumerable<LevelEntitySave>> skirmishEntities, Maps.Map map, Vector2 cameraPosition) {
		this.SceneName = sceneName;

		// The published ID is an unsigned 64 bit int which can become very large and
		// doesn't fit right into a Store attribute but it should always be a number
		if (!ulong.TryParse (customMapPublishedIdentifier, out this.CustomMapPublishedIdentifier)) {
			// Text that does not parse as ulong is kept in CustomMapPublishedIdentifier2, with the
			// numeric field left at 0 by TryParse; e.g. "12345" stores 12345 and leaves the string
			// null.
			this.CustomMapPublishedIdentifier2 = customMapPublishedIdentifier;
		}
		
		this.SkirmishEntitySaves.AddRange (skirmishEntities.Select(keyValue => new SkirmishPlayerSave(keyValue.Key, keyValue.Value)));

		var players = Services.PlayerManager.Default.GetAllPlayers ();
		this.PlayersSave = new MainComponents.PlayersSave (players, Services.PlayerManager.Default.PlayerRelations);
		this.ActivePlayerName = Services.PlayerManager.Default.GetActive().PlayerName;

		this.MapSave = new MainComponents.MapSave (map, players);
		this.CameraPosition = cameraPosition;

		foreach (var player in players) {
			if (string.IsNullOrEmpty (player.StatsGroup)) {
				continue;
			}

			var stats = Services.GameEventsManager.Default.GetMatchStats(player.StatsGroup);
			if (stats != null) {
				this.MatchStats.Add(new MainComponents.MatchStatsSave(player, stats));
			}
		}
	}

	public string PublishedIdentifier { 
		// The numeric value is used when above 0, converted back to text; otherwise the string
		// field is returned, which may be null.
		get { return this.CustomMapPublishedIdentifier > 0 ? this.CustomMapPublishedIdentifier + string.Empty : this.CustomMapPublishedIdentifier2; }
	}

	/// <summary>
	/// Appends to the existing list, like the other Store methods of this class.
	/// </summary>
	public void StoreGameEvents(IEnumerable<EventManagement.Events.Event> gameEvents) {
		foreach (var gameEvent in gameEvents) {
			this.CollisionEvents.Add(new MainComponents.EventSave(gameEvent));
		}
	}

	public void StoreObjectives(IEnumerable<Level.Objectives.Objective> objectives) {
		foreach (var objective in objectives) {
			this.Objectives.Add(new MainComponents.ObjectiveSave(objective));
		}
	}

	public void StoreCutScenes(IEnumerable<EventManagement.CutScene> cutsSenes) {
		foreach (var cutScene in cutsSenes) {
			this.CutsScenes.Add(new MainComponents.CutsceneSave(cutScene));
		}
	}

	public void StoreFlows(IEnumerable<EventManagement.Flows.Flow> flows) {
		foreach (var flow in flows) {
			this.Flows.Add(new MainComponents.FlowSave(flow));
		}
	}

	public void StoreFlowData(IEnumerable<EventManagement.Data.UnitFlowData> unitFlowDataList) {
		foreach (var unitFlowData in unitFlowDataList) {
			this.FlowData.Add(new MainComponents.FlowDataSave(unitFlowData));
		}
	}

	/// <summary>
	/// Writes into the same FlowData list as StoreFlowData, in call order.
	/// </summary>
	public void StoreFlowDataCollections(IEnumerable<EventManagement.Data.UnitCollectionFlowData> unitCollectionFlowDataList) {
		foreach (var unitCollectionFlowData in unitCollectionFlowDataList) {
			this.FlowData.Add(new MainComponents.FlowDataSave(unitCollectionFlowData));
		}
	}

	/// <summary>
	/// Adds one save entry per placeable, in enumeration order.
	/// </summary>
	public void StorePlaceablesMutating(IEnumerable<PlaceableMutating> placeablesMutating) {
		foreach (var placeableMutating in placeablesMutating) {
			this.PlaceablesMutating.Add(new MainComponents.PlaceableMutatingSave(placeableMutating));
		}
	}
}
}

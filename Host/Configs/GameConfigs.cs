/*
 * Builds the game's config assets in code and caches each one in a static field the first time its
 * property is read. Each property calls a Make method that creates a ScriptableObject with
 * ConfigUtil.Asset and fills it, often setting serialized fields by name with ConfigUtil.Set. Some
 * configs read others: Assets reads Environment and the Races builders, and SkirmishManager reads
 * Races. NameLayers is separate and guarded by a flag. All of this state is static, so every scene
 * built in one run shares the same config objects.
 */
using System.Collections.Generic;
using Assemblies.Common.Enums;
using Race = Assemblies.Common.Enums.Race;
using Configuration;
using Configuration.Product;
using Configuration.Product.Upgrades;
using Configuration.Tiles;
using Economy;
using Entities;
using Inventory;
using Inventory.Configs;
using Modifiers;
using Objects;
using UnityEngine;

namespace Host.Configs
{
    /// <summary>The game's configs (the project's ScriptableObject assets), built in code once, on first use.</summary>
    public static class GameConfigs
    {
        public const string SkirmishMapName = "Skirmish01";

        private static SkirmishMapsConfig _skirmishMaps;
        private static BuildConfig _build;
        private static ColorConfig _colors;
        private static CampaignsConfig _campaigns;
        private static bool _layersNamed;
        private static SkirmishManagerConfiguration _skirmishManager;
        private static ZallaraGameAssets _assets;
        private static GlobalAudioConfig _audio;
        private static EnvironmentConfig _environment;

        /// <summary>
        /// The test uses UnityEngine.Object's bool conversion, which is false for null and for a
        /// destroyed object, so a destroyed config is rebuilt on the next read.
        /// </summary>
        public static SkirmishMapsConfig SkirmishMaps => _skirmishMaps ? _skirmishMaps : (_skirmishMaps = MakeSkirmishMaps());
        /// <summary>
        /// The build config needs no Make method: it is created and given _workshopEnabled = true
        /// inline.
        /// </summary>
        public static BuildConfig Build => _build ? _build : (_build = ConfigUtil.Asset<BuildConfig>("BuildConfig").Set("_workshopEnabled", true));
        public static ColorConfig Colors => _colors ? _colors : (_colors = MakeColors());
        public static CampaignsConfig Campaigns => _campaigns ? _campaigns : (_campaigns = MakeCampaigns());

        public static SkirmishManagerConfiguration SkirmishManager => _skirmishManager ? _skirmishManager : (_skirmishManager = MakeSkirmishManager());
        public static ZallaraGameAssets Assets => _assets ? _assets : (_assets = MakeAssets());
        public static GlobalAudioConfig Audio => _audio ? _audio : (_audio = MakeAudio());
        public static EnvironmentConfig Environment => _environment ? _environment : (_environment = MakeEnvironment());

        /// <summary>The project's layer names (Utils.ObjectLayer), set once.</summary>
        public static void NameLayers()
        {
            // The flag is set before naming begins, so a later call returns at once even if the
            // earlier one failed partway.
            if (_layersNamed)
            {
                return;
            }

            _layersNamed = true;
            // Each index gets the name beside it; indices not in the table are left untouched.
            var names = new Dictionary<int, string>
            {
                { 4, "Water" }, { 8, "Ground" }, { 9, "GroundUnit" }, { 10, "Building" }, { 11, "Fog" }, { 12, "Object" },
                { 13, "Light" }, { 14, "Item" }, { 15, "Tree" }, { 16, "Select" }, { 17, "Minimap" }, { 18, "GroundBlock" },
                { 20, "AirBlock" }, { 21, "Missile" }, { 22, "Mine" }, { 23, "AirUnit" }, { 24, "Wall" },
                { 25, "GroundSightBlock" }, { 26, "Interactive" }, { 27, "Corpse" }
            };
            foreach (var pair in names)
            {
                LayerMask.SetLayerName(pair.Key, pair.Value);
            }
        }

        private static SkirmishMapsConfig MakeSkirmishMaps()
        {
            var config = ConfigUtil.Asset<SkirmishMapsConfig>("SkirmishMapsConfig");
            var map = new SkirmishMapConfig();
            // Both maps are for 2 players, active, with blank previews; the second is named after
            // Scenes.DotOScene.Name, so the map's name and that scene's Name are the same string.
            map.Set("_name", SkirmishMapName).Set("_players", 2).Set("_title", "Skirmish 01").Set("_active", true);
            map.Preview = Blank.Sprite;
            // The DotO hero arena, a map of the Skirmish screen too.
            var dotO = new SkirmishMapConfig();
            dotO.Set("_name", Scenes.DotOScene.Name).Set("_players", 2).Set("_title", "DotO Arena").Set("_active", true);
            dotO.Preview = Blank.Sprite;
            // List order is map order: the skirmish map first, then the arena.
            config.Maps = new List<SkirmishMapConfig> { map, dotO };
            return config;
        }

        /// <summary>The first campaign level's scene.</summary>
        public const string CampaignLevelName = "OrderLevel01";

        /// <summary>The scene of a campaign's level (numbered from 1): OrderLevel01 ... ChaosLevel06.</summary>
        public static string CampaignLevelScene(string campaign, int number) => campaign + "Level" + number.ToString("00");

        /// <summary>
        /// The Order campaign (8 levels, so that the Chaos campaign starts at total index 8) and the Chaos campaign (6 levels,
        /// the last the mission of the C02M06 tacticians); each level is a scene of its own.
        /// </summary>
        private static CampaignsConfig MakeCampaigns()
        {
            var config = ConfigUtil.Asset<CampaignsConfig>("CampaignsConfig");
            // A local function so both campaigns share one builder; levels are numbered from 1, as
            // CampaignLevelScene expects.
            Campaign MakeCampaign(string name, int levels)
            {
                var campaign = new Campaign().Set("_name", name).Set("_description", "The " + name + " campaign.");
                for (var i = 1; i <= levels; i++)
                {
                    // ToString("00") pads the number to two digits, so Order level 1 gets scene
                    // "OrderLevel01" and Chaos level 6 gets "ChaosLevel06"; a number above 99
                    // would keep all its digits.
                    campaign.CampaignLevels.Add(new CampaignLevel().Set("_name", name + " level " + i).Set("_scene", CampaignLevelScene(name, i))
                        .Set("_description", name + " mission " + i + ".").Set("_active", true));
                }

                return campaign;
            }

            // Order is added first, so its 8 levels take total indices 0 to 7 and Chaos level 1 is
            // index 8.
            config.Campaigns.Add(MakeCampaign("Order", 8));
            config.Campaigns.Add(MakeCampaign("Chaos", 6));
            return config;
        }

        private static SkirmishManagerConfiguration MakeSkirmishManager()
        {
            var config = ConfigUtil.Asset<SkirmishManagerConfiguration>("SkirmishManagerConfiguration");
            // One skirmish race config per playable race, Order then Chaos.
            config.SkirmishRaceConfigs = new List<SkirmishRaceConfig> { Races.RaceConfig(Race.Order), Races.RaceConfig(Race.Chaos) };
            return config;
        }

        private static ZallaraGameAssets MakeAssets()
        {
            // Races.Build must run first because every list below reads products, icons and
            // configs it creates.
            Races.Build();
            var assets = ConfigUtil.Asset<ZallaraGameAssets>("GameAssets");
            assets.ColorShiftMaterial = Races.ColorShiftMaterial;
            assets.IconConfigs = new List<IconConfig> { Races.Icon("CancelIcon"), Races.Icon("RallyPointIcon"), Races.BlankIcon };
            assets.UnitProducts = new List<UnitProduct> { Races.Worker, Races.Soldier };
            assets.HeroProducts = new List<HeroProduct> { Races.Hero };
            assets.BuildingProducts = new List<BuildingProduct> { Races.MainBuilding, Races.Farm, Races.Barracks, Races.Altar, Races.GoldMine, Races.Shop };
            assets.UpgradeProducts = new List<UpgradeProduct> { Races.ArmorUpgrade, Races.TierUpgrade };
            // Every modifier config the Races make: a save names the modifiers on a unit by their identifiers.
            assets.ModifierConfigs = new List<ModifierConfig>(Races.ModifierConfigs);
            // ItemConfigs is the list returned by LootConfigs with the potion and the door key
            // appended to it.
            assets.ItemConfigs = Scenes.SkirmishMapScene.LootConfigs();
            assets.ItemConfigs.Add(Races.Potion);
            assets.ItemConfigs.Add(Scenes.SkirmishMapScene.DoorKey);
            assets.ItemProducts = new List<ItemProduct> { Races.PotionProduct };
            assets.DeadUnits = new List<DeadUnit>();
            assets.PlaceablePrefabs = new List<Placeable>();
            // Reading Environment here builds that config if needed, so Assets and the Environment
            // property share one object.
            assets.EnvironmentConfigs = new List<EnvironmentConfig> { Environment };
            // The casters and the other special units (Races.Spells.cs).
            assets.UnitProducts.AddRange(Races.SpecialUnits);
            assets.BuildingProducts.AddRange(Races.SpecialBuildings);
            return assets;
        }

        private static GlobalAudioConfig MakeAudio()
        {
            var config = ConfigUtil.Asset<GlobalAudioConfig>("GlobalAudioConfig");
            var music = new List<GlobalAudioMusicRecord>();
            // Two songs per race, for every mood, each ten minutes long (so one plays until the next is asked for).
            foreach (var race in new[] { Race.Neutral, Race.Order, Race.Chaos })
            {
                // Three races times two songs give six records; the first clip is named
                // "MusicNeutral1", the race's enum name followed by the song number.
                for (var song = 1; song <= 2; song++)
                {
                    var clip = Blank.Clip("Music" + race + song);
                    // The length is set to 600 seconds.
                    clip.length = 600;
                    music.Add(new GlobalAudioMusicRecord
                    {
                        Race = race,
                        Clip = clip,
                        Moods = (GlobalAudioMusicMood[])System.Enum.GetValues(typeof(GlobalAudioMusicMood))
                    });
                }
            }

            // The list is written by field name into _music.
            config.Set("_music", music);
            // One blank clip of a second for every sound and race (alerts, ready, level up, victory...), named after both.
            var sfx = new List<GlobalAudioSfxRecord>();
            foreach (var race in new[] { Race.Neutral, Race.Order, Race.Chaos })
            {
                foreach (GlobalAudioSfxId id in System.Enum.GetValues(typeof(GlobalAudioSfxId)))
                {
                    // A clip's name is the id's enum name followed by the race's, and there are
                    // three records for each GlobalAudioSfxId value.
                    var clip = Blank.Clip(id.ToString() + race);
                    clip.length = 1;
                    // Each record holds a list with one clip.
                    sfx.Add(new GlobalAudioSfxRecord { SfxId = id, Race = race, Clip = new List<AudioClip> { clip } });
                }
            }

            config.Set("_sfx", sfx);
            return config;
        }

        private static EnvironmentConfig MakeEnvironment()
        {
            var config = ConfigUtil.Asset<EnvironmentConfig>("Summer");
            config.Environment = Assemblies.Common.Enums.Environment.Summer;
            config.TreeSprites = new List<Sprite> { Blank.Sprite };
            // One land tileset (index 0, the default) covering the whole map: buildable and walkable.
            var tileset = ConfigUtil.Asset<TilesetConfig>("Grass");
            // The shader is looked up by the name "Sprites/Default" when the config is built.
            tileset.Material = new Material(Shader.Find("Sprites/Default"));
            tileset.BuildableOn = MutableContexts.BuildableOn.Land;
            tileset.WalkableOn = MutableContexts.WalkableOn.Land;
            tileset.Combinations = new List<Combination>();
            // Sixteen combinations, each with the blank sprite as its only sprite.
            for (var i = 0; i < 16; i++)
            {
                tileset.Combinations.Add(new Combination { Sprites = new List<Sprite> { Blank.Sprite } });
            }

            // Default 0 refers to the single tileset entry below, whose Index is 0.
            config.Default = 0;
            // The tileset's map colour is opaque green (0, 128, 0); its Weight is 0.
            config.Tilesets = new List<EnvironmentTileset> { new EnvironmentTileset { Index = 0, Weight = 0, TilesetConfig = tileset, Color = new Color32(0, 128, 0, 255) } };
            return config;
        }

        private static ColorConfig MakeColors()
        {
            var config = ConfigUtil.Asset<ColorConfig>("ColorConfig");
            config.PlayerColors = new List<PlayerColor>();
            // The same colour serves as both the army colour and the minimap colour.
            void Add(string name, Color color)
            {
                config.PlayerColors.Add(new PlayerColor { Name = name, ArmyColor = color, MiniMapColor = color });
            }

            // The order of the Add calls is the order of PlayerColors, so Red is index 0 and
            // Yellow index 3.
            Add("Red", Color.red);
            Add("Blue", Color.blue);
            Add("Green", Color.green);
            Add("Yellow", Color.yellow);
            return config;
        }
    }
}

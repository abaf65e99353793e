using System.Collections.Generic;
using System.Linq;
using Assemblies.Common;
using Assemblies.Common.Enums;
using Configuration.Product;
using Entities.Components;
using EventManagement.Data;
using EventManagement.Events;
using Host.Configs;
using Inventory.Configs;
using Maps;
using Objects;
using Services;
using UnityEngine;

namespace Host.Scenes
{
    /// <summary>
    /// The neutral creeps of the skirmish map: a "Creeps" player (SkirmishManager makes it every player's enemy) and one
    /// camp in the corner between the bases, off the way from one base to the other, as the map editor builds a camp (MapEditorUtils.PlaceCreepCampDataData): a
    /// CampSpawner with one UnitFlowData child per creep, a drop list, and a TimerEvent for the respawn; and the
    /// SkirmishGraph that shows the skirmish AI the camp's creeps.
    /// </summary>
    public static partial class SkirmishMapScene
    {
        public const string CreepsPlayerName = "Creeps";
        public const int CampCreeps = 3;
        public const int CampRespawnSeconds = 10;
        public static readonly Vector2 Camp = new Vector2(52, 14);

        private static UnitProduct _creep;
        private static ItemConfig _campLoot;
        private static ItemConfig _creepLoot;

        static partial void MakeCreeps(Map map)
        {
            var creeps = new GameObject(CreepsPlayerName);
            creeps.transform.SetParent(GameObject.Find("PlayerManager").transform);
            var player = creeps.AddComponent<Player>();
            player.PlayerName = CreepsPlayerName;
            player.ColorConfig = GameConfigs.Colors;
            player.Color = "Yellow";
            player.Race = Race.Neutral;

            var camp = new GameObject("Camp");
            camp.transform.position = Camp;
            var spawner = camp.AddComponent<CampSpawner>();
            for (var i = 0; i < CampCreeps; i++)
            {
                var spawn = new GameObject(CreepProduct().ID).AddComponent<UnitFlowData>();
                spawn.transform.SetParent(camp.transform);
                spawn.SetUnitProduct(CreepProduct());
                spawn.SetPlayer(player);
                spawner.Spawns.Add(spawn);
            }

            spawner.DropList.Add(_campLoot);
            spawner.SetRespawnInterval(CampRespawnSeconds);
            spawner.SetTimeEvent(camp.AddComponent<TimerEvent>());
            spawner.SetDirection(Direction.Down);
            spawner.SetFormation(CampSpawnerFormation.Square);
            spawner.SetDistance(0.5f);

            // The AI's neutral spot (SkirmishGraph): a weak creep group at the camp, given the camp's creeps when they spawn.
            var group = new GameObject("CreepGroup").AddComponent<Skirmish.CreepGroup>();
            group.transform.position = Camp;
            var onSpawn = new UnityEngine.Events.UnityEvent();
            onSpawn.AddListener(() => group.Units = spawner.Spawns.Select(spawn => spawn.GetUnitOrNull()).ToList());
            spawner.Set("_onSpawnEvent", onSpawn);
            new GameObject("SkirmishGraph").AddComponent<Skirmish.SkirmishGraph>().Groups.Add(group);
        }

        /// <summary>The camp's creep: the soldier with a Creep component that drops a trophy when it dies.</summary>
        public static UnitProduct CreepProduct()
        {
            if (_creep != null)
            {
                return _creep;
            }

            _campLoot = Loot("Chest", "A small chest of the brigands' plunder.");
            _creepLoot = Loot("Fang", "A brigand's trophy.");
            _creep = ConfigUtil.Asset<UnitProduct>("Brigand");
            _creep.Set("_id", "Brigand").Set("_name", "Brigand").Set("_description", "Brigand")
                .Set("_iconConfig", Races.Icon("BrigandIcon")).Set("_cost", Races.Soldier.Cost);
            _creep.UnitConfig = Races.Soldier.UnitConfig;
            GameObject.CreatePrefab("BrigandPrefab", root =>
            {
                var prefab = Object.Instantiate(Races.Soldier.Prefab);
                prefab.name = "Brigand";
                prefab.AddComponent<Creep>().Items = new List<ItemConfig> { _creepLoot };
                _creep.Prefab = prefab;
            });
            return _creep;
        }

        /// <summary>The camp's and the creep's loot: the items the game's assets list.</summary>
        public static List<ItemConfig> LootConfigs()
        {
            CreepProduct();
            return new List<ItemConfig> { _campLoot, _creepLoot };
        }

        /// <summary>An item lying on the ground, picked up as a one-charge consumable.</summary>
        private static ItemConfig Loot(string name, string description)
        {
            var config = ConfigUtil.Asset<ItemConsumableConfig>(name);
            config.Set("_iconConfig", Races.Icon(name + "Icon")).Set("_label", name).Set("_description", description);
            config.Charges = 1;
            config.ItemPrefab = Races.ItemPrefab(config);
            return config;
        }
    }
}

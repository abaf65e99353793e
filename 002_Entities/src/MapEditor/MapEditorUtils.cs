/*
 * Converts between saved map records and live scene objects for the map editor. The Place methods
 * look up a prefab by identifier through the asset provider, instantiate it, restore its direction
 * and animation state, and put it on the map. They then attach the owner, resources, shop stock,
 * inventory or camp spawns. If the prefab cannot be resolved, they return null. The Get methods
 * run the other way, reading the same components back into data records, so each Place/Get pair
 * has to stay symmetric when a field is added. Item and product lookups that return null are
 * dropped in both directions.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Inventory.Configs;
using Maps;

namespace MapEditor
{
	public static class MapEditorUtils
	{
		/// <summary>
		/// prefabFunction maps the record to a prefab; if it returns null, nothing is instantiated
		/// and null is returned.
		/// </summary>
		public static Placeable PlacePlaceableData(Assemblies.Common.PlaceableData placeableData, Map map, System.Func<Assemblies.Common.PlaceableData, GameObject> prefabFunction)
		{
			GameObject prefabObject = prefabFunction.Invoke(placeableData);

			if (prefabObject == null)
			{
				return null;
			}

			Placeable placeable = Object.Instantiate(prefabObject).GetComponent<Placeable>();
			// Unity names an instance "<prefab>(Clone)"; copying the prefab name keeps the scene
			// name equal to the prefab's.
			placeable.name = prefabObject.name;

			Entities.Components.Animated animated = placeable.GetComponent<Entities.Components.Animated>();
			if (animated != null)
			{
				animated.SetDirection(placeableData.Direction);
				animated.SetState(placeableData.State, "Idle");
			}

			// Direction and state are applied before the object is placed on the map.
			map.Place(placeable, placeableData.Position, false);

			return placeable;
		}

		/// <summary>
		/// Places a building through the building-product lookup, then applies its owner, resource
		/// capacity and shop stock from the record.
		/// </summary>
		public static Entities.Buildings.Building PlaceBuildingData(Assemblies.Common.BuildingData buildingData, Player player, Map map)
		{
			// The lambda yields no prefab for an unknown identifier, so the null check below
			// handles it.
			Placeable placeable = PlacePlaceableData(buildingData.PlaceableData, map, data =>
			{
				var product = Services.ZallaraGameAssetProvider.Default.GetBuildingProductWithIdentifier(data.Identifier);
				return product == null ? null : product.Prefab;
			});

			if (placeable == null)
			{
				return null;
			}

			Entities.Components.Loyal loyal = placeable.GetComponent<Entities.Components.Loyal>();
			if (loyal != null)
			{
				loyal.SetPlayer(player);
			}

			Supplies.Extractive extractive = placeable.GetComponent<Supplies.Extractive>();
			if (extractive != null)
			{
				extractive.SetCapacity(buildingData.Resources);
			}

			// The Building component is fetched and cast, so shop setup runs only when that
			// component is a Shop.
			Entities.Buildings.Neutral.Shop shop = placeable.GetComponent<Entities.Buildings.Building>() as Entities.Buildings.Neutral.Shop;
			if (shop != null)
			{
				// Entries whose identifier resolves to no item product are filtered out after they
				// are built; a record with three entries, one of them unknown, yields two shop
				// items.
				shop.Items.AddRange(buildingData.ShopItems.Select(sid => new global::Configuration.Entities.ShopItem
				{
					Product = Services.ZallaraGameAssetProvider.Default.GetItemProductWithIdentifier(sid.Identifier),
					CooldownTime = sid.Cooldown
				}).Where(si => si.Product != null));
			}

			// This can still be null if the instantiated prefab has no Building component.
			return placeable.GetComponent<Entities.Buildings.Building>();
		}

		/// <summary>
		/// Places a unit through the unit-product lookup, then applies its owner and inventory from
		/// the record.
		/// </summary>
		public static Entities.Units.Unit PlaceUnitData(Assemblies.Common.UnitData unitData, Player player, Map map)
		{
			Placeable placeable = PlacePlaceableData(unitData.PlaceableData, map, data =>
			{
				var product = Services.ZallaraGameAssetProvider.Default.GetUnitProductWithIdentifier(data.Identifier);
				return product == null ? null : product.Prefab;
			});

			if (placeable == null)
			{
				return null;
			}

			Entities.Components.Loyal loyal = placeable.GetComponent<Entities.Components.Loyal>();
			if (loyal != null)
			{
				loyal.SetPlayer(player);
			}

			// An ItemContainer is added only when the record lists items, so a unit saved with an
			// empty list keeps whatever its prefab provides.
			if (unitData.ItemContainer.Count > 0)
			{
				Objects.ItemContainer itemContainer = placeable.GetComponent<Objects.ItemContainer>();
				if (itemContainer == null)
				{
					itemContainer = placeable.gameObject.AddComponent<Objects.ItemContainer>();
				}

				foreach (string itemName in unitData.ItemContainer)
				{
					// Names that resolve to no config are skipped; a repeated name adds its prefab
					// once for each occurrence.
					ItemConfig itemConfig = Services.ZallaraGameAssetProvider.Default.GetItemConfigNamed(itemName);
					if (itemConfig != null)
					{
						itemContainer.Content.Add(itemConfig.ItemPrefab);
					}
				}
			}

			return placeable.GetComponent<Entities.Units.Unit>();
		}

		/// <summary>
		/// If go is passed in, its existing CampSpawner is reused and its spawn and drop lists are
		/// appended to rather than cleared; otherwise a new "Camp" object is created.
		/// </summary>
		public static Objects.CampSpawner PlaceCreepCampDataData(Assemblies.Common.CreepCampData creepCampData, List<Player> players, Transform parentTransform, GameObject go = null)
		{
			if (go == null)
			{
				go = new GameObject("Camp");
			}

			Objects.CampSpawner campSpawner = go.GetComponent<Objects.CampSpawner>() == null ? go.AddComponent<Objects.CampSpawner>() : go.GetComponent<Objects.CampSpawner>();
			campSpawner.transform.position = creepCampData.Position;
			campSpawner.transform.SetParent(parentTransform);

			foreach (string unitID in creepCampData.Spawns)
			{
				global::Configuration.Product.UnitProduct unitProduct = Services.ZallaraGameAssetProvider.Default.GetUnitProductWithIdentifier(unitID);
				if (unitProduct == null)
				{
					continue;
				}

				// Each resolvable spawn gets its own child object, named after the unit identifier
				// and holding a UnitFlowData; unknown identifiers add nothing.
				EventManagement.Data.UnitFlowData unitFlowData = new GameObject(unitID).AddComponent<EventManagement.Data.UnitFlowData>();
				unitFlowData.transform.SetParent(campSpawner.transform);
				unitFlowData.SetUnitProduct(unitProduct);

				// The owner is matched by GameObject name; if no player matches, FirstOrDefault
				// yields null.
				unitFlowData.SetPlayer(players.FirstOrDefault(p => p.name == creepCampData.PlayerObjectName));
				campSpawner.Spawns.Add(unitFlowData);
			}

			campSpawner.DropList.AddRange(creepCampData.DropItems.Select(i => Services.ZallaraGameAssetProvider.Default.GetItemConfigNamed(i)).Where(i => i != null));
			campSpawner.DropListRandom.AddRange(creepCampData.RandomDropItems.Select(i => Services.ZallaraGameAssetProvider.Default.GetItemConfigNamed(i)).Where(i => i != null));
			campSpawner.SetRandomDropCount(creepCampData.RandomDropItemCount);

			campSpawner.SetRespawnInterval(creepCampData.RespawnInterval);
			// A TimerEvent component is added only for a positive interval; zero or a negative
			// value adds none.
			if (creepCampData.RespawnInterval > 0)
			{
				campSpawner.SetTimeEvent(campSpawner.gameObject.AddComponent<EventManagement.Events.TimerEvent>());
			}

			campSpawner.SetDirection(creepCampData.Direction);
			campSpawner.SetFormation(creepCampData.Formation);
			campSpawner.SetDistance(creepCampData.Distance);

			return campSpawner;
		}

		/// <summary>
		/// The identifier comes from the caller's function. If that function returns null, an error
		/// is logged and the record still carries a null identifier. Direction and state are read
		/// only when an Animated component is present.
		/// </summary>
		public static Assemblies.Common.PlaceableData GetPlaceableData(Placeable placeable, System.Func<Placeable, string> identifierFunction)
		{
			string identifier = identifierFunction.Invoke(placeable);

			if (identifier == null)
			{
				Debug.LogErrorFormat("Could not serialized placeable:{0}, not found using ZallaraGameAssetProvider", placeable.name);
			}

			Assemblies.Common.PlaceableData placeableData = new Assemblies.Common.PlaceableData
			{
				Identifier = identifier,
				Position = placeable.transform.position
			};

			Entities.Components.Animated animated = placeable.GetComponent<Entities.Components.Animated>();
			if (animated != null)
			{
				placeableData.Direction = animated.GetDirection();
				placeableData.State = animated.GetState();
			}

			return placeableData;
		}

		public static Assemblies.Common.BuildingData GetBuildingData(Entities.Buildings.Building building)
		{
			// The lambda ignores its argument and uses the building's ID.
			Assemblies.Common.PlaceableData spatialData = GetPlaceableData(building.GetComponent<Placeable>(), placeable => building.ID);
			Assemblies.Common.BuildingData buildingData = new Assemblies.Common.BuildingData {PlaceableData = spatialData};

			Supplies.Extractive extractive = building.GetComponent<Supplies.Extractive>();
			if (extractive != null)
			{
				buildingData.Resources = extractive.Capacity;
			}

			Entities.Buildings.Neutral.Shop shop = building as Entities.Buildings.Neutral.Shop;
			if (shop != null)
			{
				// CooldownTime is cast to int, which truncates toward zero, so a cooldown of 2.9
				// is saved as 2.
				buildingData.ShopItems.AddRange(shop.Items.Select(i => new Assemblies.Common.ShopItemData {Identifier = i.Product.ID, Cooldown = (int)i.CooldownTime}));
			}

			return buildingData;
		}

		public static Assemblies.Common.UnitData GetUnitData(Entities.Units.Unit unit)
		{
			Assemblies.Common.PlaceableData spatialData = GetPlaceableData(unit.GetComponent<Placeable>(), placeable => unit.ID);
			Assemblies.Common.UnitData unitData = new Assemblies.Common.UnitData {PlaceableData = spatialData};

			Objects.ItemContainer itemContainer = unit.GetComponent<Objects.ItemContainer>();
			if (itemContainer != null)
			{
				// Every content object is expected to carry a Pickable. An item is saved by its
				// config name only when that name resolves back through the provider, so loading
				// it with GetItemConfigNamed finds it again.
				foreach (GameObject gameObject in itemContainer.Content)
				{
					ItemConfig itemConfig = gameObject.GetComponent<Placeables.Components.Pickable>().Ability;
					if (Services.ZallaraGameAssetProvider.Default.GetItemConfigNamed(itemConfig.name) != null)
					{
						unitData.ItemContainer.Add(itemConfig.name);
					}
				}
			}

			return unitData;
		}

		/// <summary>
		/// PlayerObjectName comes from the first spawn that has a player and is null when there is
		/// none. Spawn identifiers are saved for every entry, while drop items are kept only if
		/// their name still resolves through the provider.
		/// </summary>
		public static Assemblies.Common.CreepCampData GetCreepCampData(Objects.CampSpawner campSpawner)
		{
			Assemblies.Common.CreepCampData creepCampData = new Assemblies.Common.CreepCampData
			{
				Position = campSpawner.transform.position,
				PlayerObjectName = campSpawner.Spawns.Count > 0 ? campSpawner.Spawns.Where(s => s.Player != null).Select(s => s.Player.name).FirstOrDefault() : null,
				Spawns = campSpawner.Spawns.Select(s => s.UnitProduct.ID).ToList(),
				DropItems = campSpawner.DropList.Where(ic => Services.ZallaraGameAssetProvider.Default.GetItemConfigNamed(ic.name) != null).Select(d => d.name).ToList(),
				RandomDropItems = campSpawner.DropListRandom.Where(ic => Services.ZallaraGameAssetProvider.Default.GetItemConfigNamed(ic.name) != null).Select(d => d.name).ToList(),
				RandomDropItemCount = campSpawner.RandomDropCount,
				RespawnInterval = campSpawner.RespawnInterval,
				Direction = campSpawner.Direction,
				Formation = campSpawner.Formation,
				Distance = campSpawner.Distance
			};

			return creepCampData;
		}
	}
}

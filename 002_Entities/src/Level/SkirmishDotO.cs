/*
 * Sets up a skirmish scene and pays kill rewards. Without menu skirmish players, Awake enables
 * hero agents for players other than the menu's active one and sets all to tier 3. Otherwise it
 * gives each _players entry its race, color, tier, heroes and Chaos buildings, then registers the
 * enemy and own hero productions with the kill and survival objectives. Kill notifications,
 * subscribed in Awake and removed in OnDestroy, credit gold and wood to the attacker's side. When
 * a player loses its last living hero, they also credit and queue its first allowed hero. One
 * Order-to-Chaos table serves building replacement and GetChaosProductReplacement.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assemblies.Common.Enums;
using Configuration;
using Configuration.Product;
using Economy;
using EventManagement.Data;
using Level.Objectives;
using Services;
using Supplies;
using UI;
using UI.GameMenu.Components;
using Placeables;
using UnityEngine;
using Entities;
using Entities.Buildings;
using Entities.Buildings.Order;
using Entities.Components;
using Entities.Units;
using Maps;
using Objects;
using static Assemblies.Common.Enums.Relation;

namespace Level
{
	public class SkirmishDotO : MonoBehaviour
	{
		[SerializeField]
		private ColorConfig _colorConfig;

		[SerializeField]
		private KillRewards _killRewards;

		/// <summary>
		/// Cached instance, set in Awake or found on first Default access.
		/// </summary>
		private static SkirmishDotO _default;

		/// <summary>
		/// Index i takes the i-th menu skirmish player's race and color; only index 0 becomes
		/// active.
		/// </summary>
		[SerializeField]
		private List<UnitFlowData> _players = new List<UnitFlowData>();

		[SerializeField]
		private List<HeroProduct> _orderHeroProducts = new List<HeroProduct>();

		[SerializeField]
		private List<HeroProduct> _chaosHeroProducts = new List<HeroProduct>();

		[SerializeField]
		private List<ChaosProductReplacement> _chaosProductReplacements = new List<ChaosProductReplacement>();

		public static SkirmishDotO Default
		{
			get
			{
				// Lazy lookup for callers that run before Awake; FindObjectOfType only searches
				// active objects.
				if (_default == null)
				{
					_default = UnityEngine.Object.FindObjectOfType<SkirmishDotO>();
				}
				return _default;
			}
		}

		public void Awake()
		{
			_default = this;
			NotificationCenter.Default.AddObserver(OnEntityKilledNotification, "Entity.EntityKilledNotification");
			// Fallback without menu data: with MenuContext null the name compared is null, so
			// every named player gets its hero agent enabled, and the objectives are left
			// unchanged.
			if (MenuContext.Default == null || MenuContext.Default.SkirmishPlayers.Count == 0)
			{
				foreach (Player player in Services.PlayerManager.Default.GetAllPlayers())
				{
					if (player.PlayerName != MenuContext.Default?.SkirmishActivePlayerName)
					{
						DotOHeroAgent component = player.GetComponent<DotOHeroAgent>();
						if (component != null)
						{
							component.enabled = true;
						}
					}
					player.Tier = 3;
				}
				return;
			}
			List<SkirmishPlayer> skirmishPlayers = MenuContext.Default.SkirmishPlayers;
			for (int i = 0; i < _players.Count; i++)
			{
				UnitFlowData playerData = _players[i];
				// Entries beyond the menu list default to Order; allied players then copy this
				// race.
				playerData.Player.Race = ((i < skirmishPlayers.Count) ? skirmishPlayers[i].Race : Race.Order);
				Services.PlayerManager.Default.GetPlayersRelations(playerData.Player, Relation.Ally).ForEach(delegate(PlayerRelation pr)
				{
					pr.PlayerB.Race = playerData.Player.Race;
				});
				playerData.Player.Active = i == 0;
				// Without a menu color, takes the first palette color no _players entry currently
				// holds, so colors assigned earlier in this loop are excluded.
				playerData.Player.Color = ((i < skirmishPlayers.Count) ? skirmishPlayers[i].ColorName : _colorConfig.PlayerColors.First((PlayerColor pc) => _players.All((UnitFlowData p) => p.Player.Color != pc.Name)).Name);
				Services.PlayerManager.Default.GetPlayersRelations(playerData.Player, Relation.Ally).ForEach(delegate(PlayerRelation pr)
				{
					pr.PlayerB.Color = playerData.Player.Color;
				});
				playerData.Player.Tier = 3;
				playerData.Player.GetComponent<DotOHeroAgent>().enabled = !playerData.Player.Active;
				// Depends on the race set above, since Order players keep their buildings.
				ReplacePlayerBuildings(playerData.Player);
				// Race picks which hero list is appended; SetUnitProduct gets its first entry, or
				// null if it is empty.
				playerData.Player.AllowdHeroes.AddRange((playerData.Player.Race == Race.Order) ? _orderHeroProducts : _chaosHeroProducts);
				playerData.SetUnitProduct(playerData.Player.AllowdHeroes.FirstOrDefault());
			}
			// The enemy hero production becomes a kill target and the active player's own one a
			// survival target.
			Player activePlayer = _players.First((UnitFlowData p) => p.Player.Active).Player;
			EntityKillObjective entityKillObjective = FindAllInActiveScene<EntityKillObjective>().First();
			entityKillObjective.EntityList.Add(FindAllInActiveScene<HeroProduction>().First((HeroProduction hp) => activePlayer.IsHostile(hp.GetComponent<Loyal>())));
			EntitySurvivalObjective entitySurvivalObjective = FindAllInActiveScene<EntitySurvivalObjective>().First();
			entitySurvivalObjective.EntityList.Add(FindAllInActiveScene<HeroProduction>().First((HeroProduction hp) => activePlayer.IsOwned(hp.GetComponent<Loyal>())));
		}

		private void OnDestroy()
		{
			NotificationCenter.Default.RemoveObserver(OnEntityKilledNotification, null);
		}

		private void OnEntityKilledNotification(Notification notification)
		{
			EntityKillParameters parameters = (EntityKillParameters)notification.UserInfo;
			Entity entity = notification.Sender as Entity;
			// Kills with no attacker, or whose sender is not an Entity, give nothing.
			if (!(parameters.Attacker == null) && !(entity == null))
			{
				RewardAttacker(parameters.Attacker, entity, parameters.Position);
				// When a dead hero leaves its player with no living hero, the player is credited
				// its first allowed hero's cost. The hero is queued only if production is idle, so
				// the credit stays even when nothing is queued.
				if (entity is Unit unit && unit.GetComponent<Heroic>() != null)
				{
					Player player = unit.GetComponent<Loyal>().Player;
					if (!player.GetLoyals<Heroic>().Any((Heroic h) => h != null && h.GetEntity().IsAlive))
					{
						HeroProduction heroProduction = player.GetLoyals<HeroProduction>().FirstOrDefault();
						if (heroProduction != null)
						{
							Production component = heroProduction.GetComponent<Production>();
							HeroProduct heroProduct = player.AllowdHeroes.First();
							player.AddResource(EResourceType.Wood, heroProduct.Cost.Wood, out var _);
							player.AddResource(EResourceType.Gold, heroProduct.Cost.Gold, out var _);
							if (!component.IsProductionBusy())
							{
								component.QueueTask(new Abilities.Response.ProductionTask(heroProduct), false);
							}
						}
					}
				}
			}
		}

		private void RewardAttacker(Loyal attacker, Entity victim, Vector2 position)
		{
			// Rewards go to the first _players entry owning or allied with the attacker; other
			// kills pay nothing.
			UnitFlowData unitFlowData = _players.FirstOrDefault((UnitFlowData ufd) => ufd.Player.IsOwnedOrAlly(attacker));
			if (!(unitFlowData == null))
			{
				// Rewards stack: basic always, plus building, neutral non-Skeleton unit and hero
				// bonuses; with basic 10 gold and hero 40 gold, a non-neutral hero kill pays 50
				// gold.
				InGameResources otherResources = _killRewards.BasicKillReward.Resources;
				if (victim is Building)
				{
					otherResources += _killRewards.BuildingKillReward.Resources;
				}
				Unit unit = victim as Unit;
				if (unit != null && unit.Race == Race.Neutral && !unit.name.Contains("Skeleton"))
				{
					otherResources += _killRewards.MobKillReward.Resources;
				}
				if (unit != null && unit.GetComponent<Heroic>() != null)
				{
					otherResources += _killRewards.HeroKillReward.Resources;
				}
				unitFlowData.Player.AddResource(EResourceType.Gold, otherResources.Gold, out var _);
				unitFlowData.Player.AddResource(EResourceType.Wood, otherResources.Wood, out var _);
				// Floating text is shown only for the active player's side.
				if (unitFlowData.Player.Active)
				{
					UIOverlay.Default.FlashWorldText($"+{otherResources.Gold} gold +{otherResources.Wood} wood", position, Color.yellow);
				}
			}
		}

		private void ReplacePlayerBuildings(Player player)
		{
			// Order buildings are the scene's layout, so only non-Order players are converted.
			if (player.Race == Race.Order)
			{
				return;
			}
			List<Building> buildings = FindAllInActiveScene<Building>();
			List<Building> playerBuildings = new List<Building>(buildings.Where((Building b) => player.IsOwnedOrAlly(b.GetComponent<Loyal>())));
			foreach (Building item in playerBuildings)
			{
				ChaosProductReplacement chaosProductReplacement = _chaosProductReplacements.FirstOrDefault((ChaosProductReplacement rp) => rp.OrderProduct.ID == item.ID);
				// Entries are structs, so a missing ID match yields a default whose ChaosProduct
				// is null, and the building is kept.
				if (!(chaosProductReplacement.ChaosProduct == null))
				{
					// Position and ownership are read before DestroyImmediate removes the old
					// building at once; the new one is placed at that confined spot.
					Vector2 position = Map.Default.ProjectConfinedPosition(item.transform.position, item.GetComponent<GridConfined>().Size.GetSize());
					Building building = chaosProductReplacement.ChaosProduct.Create(null) as Building;
					if (!(building == null))
					{
						bool ownedLoyal = player.IsOwned(item.GetComponent<Loyal>());
						UnityEngine.Object.DestroyImmediate(item.gameObject);
						Map.Default.Place(building, position, false);
						// Buildings the player does not own, such as allies', go to PlayerB of its
						// first ally relation.
						building.GetComponent<Loyal>().SetPlayer(ownedLoyal ? player : Services.PlayerManager.Default.GetPlayersRelations(player, Relation.Ally).First().PlayerB);
					}
				}
			}
		}

		private List<T> FindAllInActiveScene<T>() where T : Component
		{
			// Walks every root of this object's scene, including inactive children.
			GameObject[] rootGameObjects = base.gameObject.scene.GetRootGameObjects();
			List<T> result = new List<T>();
			GameObject[] array = rootGameObjects;
			foreach (GameObject gameObject in array)
			{
				result.AddRange(gameObject.transform.GetComponentsInChildren<T>(includeInactive: true));
			}
			return result;
		}

		public UnitProduct GetChaosProductReplacement(UnitProduct unitProduct)
		{
			if (unitProduct == null)
			{
				return null;
			}
			// Null when nothing matches, since the default entry's ChaosProduct is null, or when
			// the product is not a UnitProduct.
			return _chaosProductReplacements.FirstOrDefault((ChaosProductReplacement rp) => rp.OrderProduct.ID == unitProduct.ID).ChaosProduct as UnitProduct;
		}
	}
	/// <summary>
	/// Reward amounts per kill category, summed in RewardAttacker.
	/// </summary>
	[Serializable]
	public struct KillRewards
	{
		[SerializeField]
		private KillReward _basicKillReward;

		[SerializeField]
		private KillReward _mobKillReward;

		[SerializeField]
		private KillReward _buildingKillReward;

		[SerializeField]
		private KillReward _heroKillReward;

		public KillReward BasicKillReward => _basicKillReward;

		public KillReward MobKillReward => _mobKillReward;

		public KillReward BuildingKillReward => _buildingKillReward;

		public KillReward HeroKillReward => _heroKillReward;
	}
	[Serializable]
	public struct KillReward
	{
		[SerializeField]
		private int _gold;

		[SerializeField]
		private int _wood;

		/// <summary>
		/// Builds a new value from gold and wood on each read.
		/// </summary>
		public InGameResources Resources => new InGameResources(_gold, _wood);
	}
	/// <summary>
	/// Pairs an Order product with the Chaos product that replaces it, matched by ID.
	/// </summary>
	[Serializable]
	public struct ChaosProductReplacement
	{
		[SerializeField]
		private Product _orderProduct;

		[SerializeField]
		private Product _chaosProduct;

		public Product OrderProduct => _orderProduct;

		public Product ChaosProduct => _chaosProduct;
	}
}

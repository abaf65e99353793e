/*
 * Turns a skirmish bot's configured preferences into building, training, expansion, defense and
 * attack requests queued on the bot. ManagingUpdate runs these decisions in a fixed order on each
 * call. FixedUpdate advances the timers that gate defenses, attacks, squad upkeep and forced
 * expansion. Expansions persists between calls: BuildExpansion adds goldmines to it and drops the
 * ones the player or an ally owns, and CheckAttacks reads it to pick a target. Random draws set
 * the hero cap, the delays, and the weighted choice of units and heroes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AI.Bot.Packets.Bindings;
using AI.Bot.Packets.Requests;
using AI.Bot.Packets.Requests.Army;
using AI.Bot.Utils;
using Configuration.Product;
using Assemblies.Common.Enums;
using Dependencies;
using Entities;
using Entities.Buildings;
using Entities.Components;
using Maps;
using Services;
using UnityEngine;
using Vector3 = UnityEngine.Vector3;

namespace AI.Bot.Agents
{
	public class SkirmishAgent : Agent
	{
		/// <summary>
		/// Goldmines picked as expansion targets; at the start of each BuildExpansion, entries
		/// owned by the player or an ally are removed.
		/// </summary>
		public List<GoldmineNode> Expansions = new List<GoldmineNode>();
		public float                           UpdateTime = 0;
		/// <summary>
		/// Seconds since the attack delay was last rolled; CheckAttacks compares it with
		/// _attackTimer.
		/// </summary>
		public float                           AttackTime = 0;
		public Configuration.SkirmishAgentConfig Config;
		/// <summary>
		/// Counts toward a forced expansion; after one fires it is set to -900, which pushes the
		/// next one back.
		/// </summary>
		public float                           ExpansionTime = 0;

		/// <summary>
		/// Once MaintainedHeroes exceeds this count, BuildHeroes stops choosing new preferred
		/// heroes.
		/// </summary>
		private int _maintainHeroes = 1;
		public  int _firstExpansion = 0;
		/// <summary>
		/// Rolled attack delay in seconds; zero means no delay has been rolled yet.
		/// </summary>
		public  int _attackTimer         = 0;
		public  float _defensesTimer     = 0;


		public void Start()
		{
			// Without a config the component is disabled, but the rest of Start still runs.
			if (Config == null) enabled = false;
			// The integer Random.Range excludes its upper bound, so this gives 1 to 3, and the
			// next line gives 500 to 999.
			_maintainHeroes = UnityEngine.Random.Range(1, 4);
			_firstExpansion = UnityEngine.Random.Range(500, 1000);
			GetComponent<ArmyAgent>().MergeSquads = false;
		}
		
		public override void ManagingUpdate()
		{
			BuildingsToBuild();
			BuildSoldiers();
			BuildHeroes();
			CheckAttacks();
			BuildExpansion();
			BuildDefenses();
		}

		public void BuildDefenses()
		{
			if(_defensesTimer < 250f)
				return;
			
			_defensesTimer = 0;
			
			// Only defensive nodes that the tech tree currently evaluates as buildable are
			// candidates.
			var defenses = Player.TechTree.GetNodes(DependencyTag.DefensiveBuilding).Where(node => Player.TechTree.EvaluateNode(node, Player)).ToList();
			if (defenses.Count > 0)
			{
				// The bound is drawn again on each pass: i=0 always runs, and i=1 runs only if a
				// fresh draw returns 1. This yields one or two requests, with priorities -2 and
				// -3.
				for (int i = 0; i <= UnityEngine.Random.Range(0, 2); i++)
				{
					var request = new BuildRequest(Bot, defenses[UnityEngine.Random.Range(0, defenses.Count)].Product as BuildingProduct, priority: -2 - i);
					if (Bot.GetProductionAgent().GetRequests(request).Count == 0)
					{
						Bot.AddRequest(request);	
					}
				}
			}
		}
		
		public void BuildExpansion(bool force = false)
		{
			Expansions.RemoveAll(node => Player.IsOwnedOrAlly(node.Owner));
			// Expands when forced, or when the gold left to mine plus the capacity of listed mines
			// still to be taken falls below 2000. For example, 1200 available plus a pending mine
			// of 600 gives 1800, which triggers a search.
			if (force || Bot.GetResourceAgent().AvailableGoldToMine() + Expansions.Where(node => node.Owner != Player || !node.Occupied).Sum(node => node.GoldMine.GetComponent<Supplies.Extractive>().Capacity) < 2000)
			{
				var goldminemap = Map.Default.GetComponent<GoldmineMap>();
				var goldmine = goldminemap.FindBestGoldmine(Player, Bot.GetBaseAgent().BaseCenter);
				if (goldmine != null && !Expansions.Contains(goldmine))
				{
					Expansions.Add(goldmine);
					// A newly chosen mine that is already protected ends the call, so nothing is
					// ordered for it on this pass.
					if (goldmine.Protected) return;
				}
			}
			
			foreach (var expansion in Expansions)
			{
				// Protected mines held by another owner are skipped.
				if (expansion.Protected && expansion.Owner != Player) continue;
                
				if (expansion.Occupied) continue;
				
				
				
				var request = GetBot().GetBaseAgent().GetBuildGoldDepositoryRequest(expansion.GoldMine);
				// A depository is requested only if the production agent has no matching request.
				if (!GetBot().GetProductionAgent().HasExistingRequest(request))
				{
					Bot.AddRequest(request);	
				}
				
				
				// Protected is set here, so the defenses around a mine are queued at most once.
				// The bound is redrawn from 0 to 2 on each pass, giving one to three builds at
				// priorities 2, 1 and 0.
				if (!expansion.Protected)
				{
					expansion.Protected = true;
					var defenses = Player.TechTree.GetNodes(DependencyTag.DefensiveBuilding).Where(node => Player.TechTree.EvaluateNode(node, Player)).ToList();
					if (defenses.Count > 0)
					{
						for (int i = 0; i <= UnityEngine.Random.Range(0, 3); i++)
						{
							var build = new BuildRequest(Bot, defenses[UnityEngine.Random.Range(0, defenses.Count)].Product as BuildingProduct, expansion.GoldMine.transform.position, priority: 2 - i);
							Bot.AddRequest(build);
						}
					}
				}
			}
		}

		public void CheckAttacks()
		{
			// With more than one open squad, the smallest one is found. It is removed if it is
			// sealed and has fewer than three members.
			if (Bot.GetArmyAgent().SquadCollection.GetOpenForRequest().Count() > 1)
			{
				var small = Bot.GetArmyAgent().SquadCollection.GetOpenForRequest().First();
                              
				foreach (var open in Bot.GetArmyAgent().SquadCollection.GetOpenForRequest())
				{
					if (open.Count() < small.Count())
						small = open;
				}

				const int springAttackSquadSize = 3;
                              
				if (small.Count() < springAttackSquadSize && small.Value.Sealed)
				{
					Bot.GetArmyAgent().SquadCollection.ToRemove.Add(small);
					Bot.GetArmyAgent().SquadCollection.Cleanup();	
				}
			}
                       
			// The attack logic runs only while some open squad is sealed, yet it acts on the first
			// open squad.
			if (Bot.GetArmyAgent().SquadCollection.GetOpenForRequest().Any(resource => resource.Value.Sealed))
			{
				var squad = Bot.GetArmyAgent().SquadCollection.GetOpenForRequest().FirstOrDefault();
 
				
				if (squad == null)
					return;

				if (_attackTimer == 0)
				{
					if (Skirmish.SkirmishGraph.Default != null)
					{
						var strength = Skirmish.CreepStrength.Weak;
						// Squad strength picks the creep tier: 20 gives Medium and 30 gives
						// Strong.
						if (squad.Value.Strength >= 18)
							strength = Skirmish.CreepStrength.Medium;
                                        
						if (squad.Value.Strength >= 26)
							strength = Skirmish.CreepStrength.Strong;
                                        
						var suitableCreepGroup = Skirmish.SkirmishGraph.Default.GetSuitableCreepGroup(squad.Value.Position, strength, 45);
						if (suitableCreepGroup != null)
						{
							this.Bot.AddRequest(new AttackRequest(Bot, suitableCreepGroup.transform.position));
						}	
					}

					// Rolls a delay of 80 to 239 seconds and restarts the elapsed count from now.
					_attackTimer = UnityEngine.Random.Range(80, 240);
					AttackTime   = 0;
				}

				if (_attackTimer < AttackTime)
				{
					_attackTimer = 0;
					AttackTime   = 0;

					// When the delay elapses, a protected expansion held by someone else is
					// attacked first; otherwise a random enemy is attacked.
					var expansion = Expansions.FirstOrDefault(node => node.Owner != Player && node.Protected == true);
                                      
					if (expansion != null && !Player.IsOwnedOrAlly(expansion.Owner) && expansion.Protected)
					{
						Bot.AddRequest(new AttackRequest(Bot, expansion.GoldMine.transform.position));
					}
					else
					{
						// ChoosePlayerToAttack returns null when no enemy has buildings.
						Bot.AddRequest(new AttackRequest(Bot, ChoosePlayerToAttack()));
					}
				}
			}
		}
                                                                            
		public void FixedUpdate()
		{
			_defensesTimer += Time.fixedDeltaTime;
			AttackTime += Time.fixedDeltaTime;
			UpdateTime += Time.fixedDeltaTime;
			ExpansionTime += Time.fixedDeltaTime;
			// The first forced expansion comes after _firstExpansion seconds. With 700, it fires
			// past 700, resets to -900, and the next one comes 1600 seconds later.
			if (ExpansionTime > _firstExpansion)
			{
				BuildDefenses();
				BuildExpansion(true);
				ExpansionTime = -900;
			}
			// Roughly every 120 seconds squad upkeep rises by one, kept within 0 to 50.
			if (UpdateTime > 120)
			{
				Bot.GetArmyAgent().SquadUpKeep++;
				UpdateTime = 0;
				Bot.GetArmyAgent().SquadUpKeep = Mathf.Clamp(Bot.GetArmyAgent().SquadUpKeep, 0, 50);
			}
		}
                                                
		public void BuildHeroes()
		{
			// No new hero is chosen while any hero training request is pending.
			if (Bot.GetRequests<TrainHeroRequest>().Any())
				return;
            
			var random = UnityEngine.Random.Range(0, Config.HeroPreferences.Sum(preference => preference.Preference));
            
			// Maintained heroes that are dead and producible are requeued at priority 3.
			foreach (var maintainedHero in Player.MaintainedHeroes)
			{
				if (!Player.LivingHeroes.Contains(maintainedHero) && maintainedHero.CanProduce(Player, null))
				{
					var heroRequest = new TrainHeroRequest(Bot, maintainedHero, 3)
					{
						NeedDependants = false
					};
					Bot.AddRequest(heroRequest);
				}
			}

			if (Player.MaintainedHeroes.Count > _maintainHeroes) return;
                        
			var weight = 0;

			foreach (var heroPreference in Config.HeroPreferences)
			{
				// If a preference reached before the pick is already alive, the whole selection is
				// abandoned for this call.
				if (Player.LivingHeroes.Contains(heroPreference.Product)) return;
                            
				weight += heroPreference.Preference;
				// Weighted pick: with weights 5 and 3, random is 0 to 7. A value of 5 picks the
				// first hero (5<=5), and 6 or 7 picks the second.
				if (random <= weight && heroPreference.Product.CanProduce(Player, null))
				{
					var priority = 2;
					var heroRequest = new TrainHeroRequest(Bot, heroPreference.Product, priority)
					{
						NeedDependants = false
					};
					Bot.AddRequest(heroRequest);
					break;
				}
			}
		}

		public void BuildSoldiers()
		{
			var trainRequest = Bot.GetProductionAgent().GetRequests(typeof(TrainSoldierRequest));
			foreach (var train in trainRequest)
			{
				// Priority falls as population grows: a used population of 10 gives 6-3=3.
				// Existing requests are updated too.
				train.SetPriority(6 - Mathf.FloorToInt(Player.GetUsedPopulation() / 3F));
			}

			// At most three soldier requests are kept pending.
			if (trainRequest.Count >= 3)
				return;

			if (Config == null)
				return;

			IEnumerable<Configuration.Product.Product> soldierProducts = Player.GetAvailableProducts();

			var preferences = Config.UnitPreferences.Where(
				(preference) =>
				{
					return soldierProducts.Contains(preference.Product);
				}).ToList();

			var random = UnityEngine.Random.Range(0, preferences.Sum(preference =>
			{
				return preference.Preference;
			}));
			var weight = 0;

			foreach (var unitPreference in preferences)
			{
				// Products that fail tech evaluation add no weight, so a draw can pass every entry
				// and train nothing.
				if (!Player.TechTree.EvaluateNode(unitPreference.Product, Player)) continue;

				weight += unitPreference.Preference;

				if (random <= weight)
				{
					var priority = 6 - Mathf.FloorToInt(Player.GetUsedPopulation() / 3F);
					var trainUnitRequest = new TrainSoldierRequest(Bot, unitPreference.Product, priority);
					trainUnitRequest.NeedDependants = false;
					Bot.AddRequest(trainUnitRequest);

					break;
				}
			}
		}

		public void BuildingsToBuild()
		{
			var buildRequests = Bot.GetRequests<BuildRequest>();
			var buildCount = buildRequests.Count();
            
			// No buildings are added while more than three build requests are pending.
			if(buildCount > 3)
				return;
            
			var buildings = Config.BuildingPreferences;
            
			var loyalBuildings = Player.GetLoyals<Building>();
			foreach (var preference in buildings)
			{
				var buildingPreference = preference;
				// Preference acts as a target count of buildings with the same ID.
				var count = loyalBuildings.Count(building => building.ID == buildingPreference.Product.ID);
                            
				if(count >= preference.Preference)
					continue;
                            
				if (!Player.TechTree.EvaluateNode(preference.Product, Player))
					continue;

				// Priority drops by 2 for each existing building: Priority 5 with one already
				// built gives 3.
				var productionRequest = new BuildRequest(Bot, preference.Product, preference.Priority - (count * 2));
				if (!Bot.GetProductionAgent().HasExistingRequest(productionRequest))
				{
					Bot.AddRequest(productionRequest);
				}
			}
		}

		public override void Clear()
		{
			
		}

		/// <summary>
		/// This agent accepts no units.
		/// </summary>
		public override bool Distribute(Loyal loyal)
		{
			return false;
		}

		public override bool Abandon(Loyal loyal)
		{
			return false;
		}

		/// <summary>
		/// Picks a random enemy that owns at least one building, or returns null if none does.
		/// </summary>
		protected Player ChoosePlayerToAttack()
		{
			List<Services.PlayerRelation> enemyParametersList = PlayerManager.Default.GetPlayersRelations(Player, Relation.Enemy);
			List<Player>                  enemies             = enemyParametersList.Select(relation => relation.PlayerB).ToList();

			enemies = enemies.Where(enemyParameters => enemyParameters.GetLoyals<Building>().Any()).ToList();
			if (enemies.Count == 0)
				return null;
			return enemies[UnityEngine.Random.Range(0, enemies.Count)];
		}
	}
}

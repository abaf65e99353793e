/*
 * Tracks the bot player's buildings, building placeholders, reserved population and defense
 * positions, and turns them into build, repair and defend requests on Bot. Start must run before
 * anything else. It creates the spiral placement search, collects the population products
 * (throwing if there are none), loads the placeholders, binds known buildings to them, finds the
 * base center and subscribes to "Entity.Attacked". Distribute and Abandon add and remove
 * buildings, and each addition rebinds every building to a placeholder by position. ManagingUpdate
 * resets the placement search, runs the base update, then runs the population, repair, defense and
 * placeholder checks in that order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AI.Bot.Utils.PlacementSearch;
using Configuration.Product;
using Dependencies;
using AI.Bot.Packets;
using AI.Bot.Packets.Bindings;
using AI.Bot.Packets.Requests.Army;
using AI.Bot.Packets.Requests;
using Entities;
using Entities.Buildings;
using Entities.Buildings.Neutral;
using Entities.Components;
using Entities.Components.Bars;
using Placeables;
using Services;
using UnityEngine;
using Utils;
using Maps;

namespace AI.Bot.Agents
{
    public class BaseAgent : Agent
    {
        /// <summary>
        /// Each defense position is wrapped so that its DefendRequest can be attached to it. A
        /// position closer than sqrt(12) to an existing one is merged into it, and a position whose
        /// severity drops to 0 is removed.
        /// </summary>
        private readonly List<RequestableResource<DefensePosition>>   _defensePositions  = new List<RequestableResource<DefensePosition>>();
        private readonly List<BuildingProduct>                        _populationProducts = new List<BuildingProduct>();
        /// <summary>
        /// Players in this list get their attacked buildings treated like the bot's own in
        /// UnderAttack. It is public, and nothing in this class adds to it.
        /// </summary>
        public           List<Player>                                 DefendAllies        = new List<Player>();
        private readonly ResourceCollection<BuildingUpKeepItem, BuildingPlaceholderResource> _placeholderCollection  = new ResourceCollection<BuildingUpKeepItem, BuildingPlaceholderResource>();
        private readonly ResourceCollection<Entities.Buildings.Building, BuildingResource>   _buildingCollection     = new ResourceCollection<Entities.Buildings.Building, BuildingResource>();
        /// <summary>
        /// Population reserved by BlockPopulation and not yet returned by ReleasePopulation.
        /// HasEnoughPopulation subtracts it from the available population, and Clear resets it to
        /// 0.
        /// </summary>
        private          int                                    _blockedPopulation;
        /// <summary>
        /// Set once in Start by _findBaseCenter. It is the default origin for placement searches
        /// and the distance reference for sorting placeholders.
        /// </summary>
        private          Vector2                                _baseCenter;
        private          IPlacementSearch                       _placementSearch;

        public Vector2 BaseCenter => _baseCenter;

        public void Start()
        {
            // GetBuildingPosition and the depository position lookups all use this field, so they
            // cannot run before Start.
            _placementSearch = new SpiralPlacementSearch(Player);
            _definePopulationProducts();

            foreach (var placeholder in Bot.Placeholders.BuildingUpKeepItems)
            {
                _placeholderCollection.AddResource(placeholder);
            }

            // The building collection is filled only by Distribute, so any building distributed
            // before Start had no placeholders to bind to. This loop binds those buildings now
            // that the placeholders are loaded.
            foreach (var buildingResource in _buildingCollection)
            {
                BindBuildingToPlaceholder(buildingResource);
            }

            // Runs after the buildings are bound because it searches the building collection. If
            // the collection is empty, the center falls back to Vector2.zero.
            _findBaseCenter();

            NotificationCenter.Default.AddObserver(UnderAttack, "Entity.Attacked");
        }

        private void OnDestroy()
        {
            NotificationCenter.Default.RemoveObserver(UnderAttack, null);
        }

        /// <summary>
        /// Throws if the tech tree has no MainBuilding node. Otherwise it prefers a building whose
        /// ID matches that node's product, then the building with the largest grid dimension, then
        /// the origin. Only the x and y of the transform are kept.
        /// </summary>
        private void _findBaseCenter()
        {
            var mainBuildingTechNode = Player.TechTree.GetNodes(DependencyTag.MainBuilding).FirstOrDefault();
            if (mainBuildingTechNode == null)
            {
                throw new Exception("TechTree has no MainBuilding defined!");
            }

            var building = _buildingCollection.FirstOrDefault(b => b.Value.ID == mainBuildingTechNode.Product.ID);
            if (building == null)
            {
                building = _buildingCollection.OrderByDescending(b => b.Value.GetComponent<GridConfined>().Size.MaxDimension).FirstOrDefault();
            }
            _baseCenter = building == null ?  Vector2.zero : new Vector2(building.Value.transform.position.x, building.Value.transform.position.y);
        }

        /// <summary>
        /// Runs on every ManagingUpdate, so the HasExistingRequest check is what stops open
        /// placeholders that name a product from queueing a new BuildRequest each cycle.
        /// </summary>
        private void BuildingToBuild()
        {
            foreach (var placeholder in _placeholderCollection.GetOpenResources().Where(resource => resource.Value.Product != null))
            {
                var request = new BuildRequest(Bot, placeholder.Value.Product, placeholder.Value.Priority);
                if (!Bot.GetProductionAgent().HasExistingRequest(request))
                {
                    Bot.AddRequest(request);
                }
            }
        }

        /// <summary>
        /// Only buildings whose Loyal has a player are handled. The own/DefendAllies branch and the
        /// ally branch can both fire for one attack. In that case the second call finds the first
        /// position at sqrMagnitude 0 and averages it with itself, so no second position or request
        /// is created.
        /// </summary>
        private void UnderAttack(Notification notification)
        {
            var entity   = ((EntityAttacked) notification.UserInfo).Entity;
            var attacker = ((EntityAttacked) notification.UserInfo).Attacker;
            if (entity.GetComponent<Building>() == null)
            {
                return;
            }

            var loyal = entity.GetComponent<Loyal>();
            if (loyal == null || loyal.Player == null)
            {
                return;
            }

            if (Player.IsOwned(loyal) || DefendAllies.Contains(loyal.Player))
            {
                AddDefensivePosition(attacker.transform.position);
            }

            var bot = GetComponent<SkirmishAgent>();
            if (bot.enabled && Player.IsAlly(loyal.Player))
            {
                AddDefensivePosition(attacker.transform.position, true);
            }
        }

        /// <summary>
        /// Picks the wood depository node with the lowest gold cost and asks the production agent
        /// for the matching request at priority 5. First() throws if the tech tree has no
        /// WoodDepository node.
        /// </summary>
        public BuildRequest GetBuildWoodDepositoryRequest()
        {
            var nodes = Player.TechTree.GetNodes(DependencyTag.WoodDepository);
            var node = nodes.OrderBy(techNode => techNode.Product.Cost.Gold).First();
            return Bot.GetProductionAgent().GetExistingRequest(new BuildWoodDepositoryRequest(Bot, node.Product as BuildingProduct, 5)) as BuildRequest;
        }

        /// <summary>
        /// Same selection as the wood depository, except the request is tied to the given mine.
        /// </summary>
        public BuildRequest GetBuildGoldDepositoryRequest(GoldMine mine)
        {
            var nodes = Player.TechTree.GetNodes(DependencyTag.GoldDepository);
            var node = nodes.OrderBy(techNode => techNode.Product.Cost.Gold).First();
            return Bot.GetProductionAgent().GetExistingRequest(new BuildGoldDepositoryRequest(Bot, node.Product as BuildingProduct, mine, 5)) as BuildRequest;
        }

        /// <summary>
        /// Attaching the request to the resource keeps each defense position linked to the
        /// DefendRequest created for it.
        /// </summary>
        private void CreateDefendRequest(RequestableResource<DefensePosition> resource)
        {
            var request = new DefendRequest(Bot, resource.Value);
            resource.SetRequest(request);
            Bot.AddRequest(request);
        }

        public bool CanProvideMorePopulation()
        {
            return !Player.HasReachedPopulationCap();
        }

        /// <summary>
        /// Example: with 10 available and 8 blocked, 2 &gt;= 3 is false, so a request for 3
        /// population fails.
        /// </summary>
        public bool HasEnoughPopulation(int population)
        {
            return (Player.GetAvailablePopulation() - _blockedPopulation) >= population;
        }

        /// <summary>
        /// Every reservation must be matched by ReleasePopulation or undone by Clear; otherwise
        /// HasEnoughPopulation keeps treating that population as taken.
        /// </summary>
        public void BlockPopulation(int population)
        {
            _blockedPopulation += population;
        }

        public void ReleasePopulation(int population)
        {
            _blockedPopulation -= population;
        }

        public override void Clear()
        {
            _blockedPopulation = 0;
        }

        /// <summary>
        /// Adds the product of each PopulationBuilding node in tech tree order. It throws when
        /// there are none, which makes Start fail for that tech tree.
        /// </summary>
        private void _definePopulationProducts()
        {
            foreach (var node in Player.TechTree.GetNodes(DependencyTag.PopulationBuilding))
            {
                _populationProducts.Add((node.Product as BuildingProduct));
            }

            if (_populationProducts.Count == 0)
            {
                throw new Exception("This bot does not have any population definitions");
            }
        }

        /// <summary>
        /// The first collected product is the one CheckPopulation always requests.
        /// </summary>
        private BuildingProduct _getDefaultPopulationProduct()
        {
            return (_populationProducts.First());
        }

        /// <summary>
        /// Accepts only loyals that have a Building component. Returning true claims the loyal.
        /// After adding, every tracked building is rebound, not just the new one.
        /// </summary>
        public sealed override bool Distribute(Loyal loyal)
        {
            var building = loyal.GetComponent<Building>();
            if (building == null)
            {
                return false;
            }
            _buildingCollection.AddResource(building);

            foreach(var buildingResource in _buildingCollection)
            {
                BindBuildingToPlaceholder(buildingResource);
            }
            return true;
        }

        /// <summary>
        /// The building is bound to the first placeholder whose bounds contain its position. If
        /// none matches, any earlier binding is left unchanged.
        /// </summary>
        private void BindBuildingToPlaceholder(BuildingResource buildingResource)
        {
            if (buildingResource == null)
            {
                return;
            }

            var placeholderResource = PlaceholderBoundingPosition(buildingResource.Value.transform.position);
            if (placeholderResource != null)
            {
                buildingResource.Placeholder = placeholderResource;
            }
        }

        /// <summary>
        /// Only the building is removed from the collection; this method does not change any
        /// placeholder.
        /// </summary>
        public override bool Abandon(Loyal loyal)
        {
            var building = loyal.GetComponent<Building>();
            if (building == null)
            {
                return false;
            }
            _buildingCollection.RemoveResource(building);
            return true;
        }

        /// <summary>
        /// Repair priority is (100 - health%) / 25 - 1 with integer division. At 99% it is 1/25 - 1
        /// = -1, at 40% it is 60/25 - 1 = 1, and at 10% it is 90/25 - 1 = 2. The exact-type check
        /// excludes BuildingConstruction itself but not types derived from it.
        /// </summary>
        public void CheckRepairs()
        {
            foreach (var  buildingResource in _buildingCollection)
            {
                var health = buildingResource.Value.GetComponent<Healthy>();
                if (health == null)
                {
                    continue;
                }

                if (health.GetCurrentPercentage() < 100 && buildingResource.Value.GetType() != typeof(BuildingConstruction))
                {
                    AddRepairRequest(buildingResource, (100 - health.GetCurrentPercentage()) / 25 - 1);
                }
            }
        }

        /// <summary>
        /// Raises the priority by the given amount on whatever request the worker agent returns for
        /// a new priority-0 repair request, then adds it to Bot.
        /// </summary>
        public void AddRepairRequest(BuildingResource building, int priority)
        {
           var request = Bot.GetWorkerAgent().GetExistingRequest(_createRepairRequest(building));
            request.IncreasePriority(priority);
              Bot.AddRequest(request);
        }

        private RepairRequest _createRepairRequest(BuildingResource building)
        {
            return new RepairRequest(Bot, building, 0);
        }

        /// <summary>
        /// Requests the default population building at base priority 3 whenever the cap is not
        /// reached and fewer than 3 unreserved population remain.
        /// </summary>
        public void CheckPopulation()
        {
            if (!Player.HasReachedPopulationCap() && !HasEnoughPopulation(3))
            {
                AddPopulationRequest(0);
            }
        }

        public void CheckDefense()
        {

        }

        /// <summary>
        /// Severities are recomputed before filtering. Removal uses a separate list because
        /// removing from a List&lt;T&gt; while enumerating it throws.
        /// </summary>
        public void CheckDefensePositions()
        {
            foreach (var resource in _defensePositions)
            {
                resource.Value.CalculateSeverity(Player);
            }

            var resourcesToRemove = _defensePositions.Where(resource => resource.Value.Severity == 0).ToList();
            foreach (var resource in resourcesToRemove)
            {
                _defensePositions.Remove(resource);
            }
        }

        /// <summary>
        /// New positions get their severity calculated, lowered by 7 when the attack was against an
        /// ally, and then a DefendRequest. A merged position only moves toward the new point: an
        /// existing (0,0) and a new (2,2) give sqrMagnitude 8, which is under 12, so the position
        /// becomes (1,1).
        /// </summary>
        public void AddDefensivePosition(Vector2 position, bool ally=false)
        {
            var resource = _defensePositions.FirstOrDefault(existing => (existing.Value.Position - position).sqrMagnitude < 12);
            if (resource != null)
            {
                resource.Value.Position = (resource.Value.Position + position) / 2;
            }
            else
            {
                resource = new RequestableResource<DefensePosition>(new DefensePosition(position));
                _defensePositions.Add(resource);
                resource.Value.CalculateSeverity(Player);
                if (ally)
                {
                    resource.Value.Severity -= 7;
                }
                CreateDefendRequest(resource);
            }
        }

        public void AddPopulationRequest(int priority)
        {
            var request = Bot.GetProductionAgent().GetExistingRequest(_createPopulationRequest());
            request.IncreasePriority(priority);
            Bot.AddRequest(request);
        }

        private BuildRequest _createPopulationRequest()
        {
            return new BuildRequest(Bot, _getDefaultPopulationProduct(), 3);
        }

        /// <summary>
        /// Returns the first placeholder whose bounds contain the position, or null.
        /// </summary>
        private BuildingPlaceholderResource PlaceholderBoundingPosition(Vector2 position)
        {
            var candidates = _placeholderCollection.Where(resource => resource.GetValue().Placeholder.Bounds.Contains(position)).ToList();
            if (candidates.Count == 0)
            {
                return null;
            }

            return candidates.First();
        }

        /// <summary>
        /// Returns the first candidate, in the caller's order, that has a map node, has no basemap
        /// conflicts and whose CircleBase fits. Callers sort by distance to the base center, so
        /// this returns the nearest usable placeholder.
        /// </summary>
        private BuildingPlaceholderResource FilterPlaceholderCandidates(IEnumerable<BuildingPlaceholderResource> candidates, BuildingProduct buildingProduct, Vector2 size)
        {
            foreach (var candidate in candidates)
            {
                // Check if there are any obstacles on any of the required baseMaps
                var node = Map.Default.GetNode(candidate.GetValue().Placeholder.Position);
                if (node == null)
                {
                    continue;
                }
                // Only size.x is passed as the footprint to the basemap conflict check.
                var hasConflicts = buildingProduct.BaseMaps.Any(x => x.CheckBasemapConflicts((int)size.x, node, Map.Default).Count > 0);
                if (hasConflicts)
                {
                    continue;
                }

                // Check placeability
                var position = candidate.GetValue().Placeholder.Position + buildingProduct.Prefab.GetComponent<GridConfined>().Size.GetSize() / 2f;
                var circleBase = buildingProduct.Prefab.GetComponent<CircleBase>();
                var hasFreePosition = circleBase.FitsOnPosition(position, global::Utils.Mask.GroundAny.GetMask(), 0f);
                if (!hasFreePosition)
                {
                    continue;
                }

                return candidate;
            }

            return null;
        }

        /// <summary>
        /// Wood depositories always use the depository search from the base center, whatever around
        /// is. For other buildings, an around within 0.5 of the origin, such as Vector2.zero, means
        /// no hint, and the search starts from the base center.
        /// </summary>
        public Node GetBuildingPosition(BuildingProduct buildingProduct, Vector2 around)
        {
            var node = Player.TechTree.GetNode(buildingProduct);
            if (node != null && node.Tags.Contains(DependencyTag.WoodDepository))
            {
                return GetWoodDepositoryPosition(buildingProduct);
            }

            if (around.magnitude > 0.5)
            {
                return _placementSearch.Search(around, buildingProduct);
            }
            else
            {
                return _placementSearch.Search(_baseCenter, buildingProduct);
            }
        }

        public Node GetGoldDepositoryPosition(GoldMine goldMine, BuildingProduct buildingProduct)
        {
            return _placementSearch.SearchGoldDepository(goldMine, buildingProduct);
        }

        public Node GetWoodDepositoryPosition(BuildingProduct buildingProduct)
        {
            return _placementSearch.SearchWoodDepository(_baseCenter, buildingProduct);
        }

        /// <summary>
        /// Tries three stages. First, an open placeholder that names this exact product, returned
        /// without placement checks. Second, same-size placeholders tagged Any or sharing a tag
        /// with the product's node. Third, any same-size placeholder. The last two are sorted by
        /// distance to the base center and filtered. Returns null if nothing passes.
        /// </summary>
        public BuildingPlaceholderResource GetBuildingPlaceholder(BuildingProduct buildingProduct)
        {
            var openResources = _placeholderCollection.GetOpenResources().ToArray();
            var directResource = openResources.FirstOrDefault(resource => resource.Value.Product == buildingProduct);
            if (directResource != null)
            {
                return directResource;
            }

            var preferredTag = Player.TechTree.GetNode(buildingProduct).Tags;
            var size = buildingProduct.Prefab.GetComponent<Entities.Buildings.Building>().GetComponent<GridConfined>().Size.GetSize();

            // Preferred quadratic placeholder
            var candidates = openResources.Where(x => x.GetValue().Placeholder.Size == size && (x.GetValue().Placeholder.Tags.Contains(DependencyTag.Any) || x.GetValue().Placeholder.Tags.Any(y => preferredTag.Contains(y)))).OrderBy(x => Vector2.Distance(x.GetValue().Placeholder.Position, _baseCenter)).ToList();
            directResource = FilterPlaceholderCandidates(candidates, buildingProduct, size);
            if (directResource != null)
            {
                return directResource;
            }

            // Fallback quadratic (the same size is sufficient)
            candidates = openResources.Where(x => x.GetValue().Placeholder.Size == size).OrderBy(x => Vector2.Distance(x.GetValue().Placeholder.Position, _baseCenter)).ToList();
            directResource = FilterPlaceholderCandidates(candidates, buildingProduct, size);

            return directResource;
        }

        /// <summary>
        /// The placement search is reset before anything else so that this cycle's checks and
        /// requests start from its reset state.
        /// </summary>
        public override void ManagingUpdate()
        {
            _placementSearch.Reset();
            base.ManagingUpdate();
            CheckPopulation();
            CheckRepairs();
            CheckDefense();
            CheckDefensePositions();
            BuildingToBuild();
        }
    }
}

/*
 * Keeps the bot's economy running by tracking gold mines near its main buildings and keeping
 * enough gold and wood collecting requests queued. Their priorities are reset from the player's
 * current stock. It also holds a running total of resources set aside, which HasEnoughResources
 * subtracts from the player's stock. Start must run before the collecting code, because it creates
 * the resource finder that wood lookups use. Each ManagingUpdate first tops up collecting
 * requests, then refreshes priorities, and only then scans for new mines, so a newly found mine
 * gets requests on the following update.
 */
using System.Linq;
using AI.Bot.Packets;
using AI.Bot.Packets.Bindings;
using AI.Bot.Packets.Requests;
using AI.Bot.Utils;
using Dependencies;
using Economy;
using Entities;
using Entities.Buildings;
using Entities.Buildings.Neutral;
using Entities.Components;
using Supplies;
using UnityEngine;
using Utils;
using BuildRequest = AI.Bot.Packets.Requests.BuildRequest;

namespace AI.Bot.Agents
{
    public class ResourceAgent : Agent
    {
        /// <summary>
        /// Running total of reserved amounts. BlockResources adds to it, ReleaseResources subtracts
        /// from it, and Clear zeroes it.
        /// </summary>
        private InGameResources _blockedResources = new InGameResources();

        private ResourceFinder _resourceFinder;
        public readonly ResourceCollection<GoldMine, GoldMineResource> GoldMineCollection = new ResourceCollection<GoldMine, GoldMineResource>();

        private const int CriticalGold = 1000;
        private const int CriticalWood = 400;
        private const int WorkersPerGold = 5;
        private const int WorkersPerWood = 5;


        public ResourceAgent()
        {
        }

        public void Start()
        {
            _resourceFinder = new ResourceFinder(GetComponent<Player>());

            // Initial mines update
            _updatePossesedGoldmines();
        }

        private void _updatePossesedGoldmines()
        {
            // Go through main bases, find mines around them and check if new mines
            foreach (TechNode mainBuildingNode in Player.TechTree.GetNodes(DependencyTag.MainBuilding))
            {
                foreach (Component mainBuilding in Player.GetLoyals(mainBuildingNode.Product))
                {
                    // Mines count as belonging to a main building when a building-layer collider
                    // lies within 10 units of it.
                    Collider2D[] colliders = Physics2D.OverlapCircleAll(mainBuilding.transform.position, 10f, global::Utils.MaskExtensions.GetMask(Mask.Building));
                    foreach (Collider2D col in colliders)
                    {
                        var goldMine = col.GetComponent<GoldMine>();
                        if (goldMine == null) continue;

                        // Check if not already resource in collection
                        if (GoldMineCollection.Any(mineResource => mineResource.Value == goldMine)) continue;

                        GoldMineResource resource = GoldMineCollection.AddResource(goldMine);
                        // The main building the mine was found near becomes its drop-off point.
                        resource.Depository = mainBuilding.GetComponent<Depository>();
                    }
                }
            }
        }

        public int AvailableGoldToMine()
        {
            // Sums the extractive capacity of every tracked mine.
            return GoldMineCollection.Sum(resource => resource.Value.GetComponent<Extractive>().Capacity);
        }

        public void BlockResources(InGameResources resources)
        {
            _blockedResources += resources;
        }

        public void ReleaseResources(InGameResources resources)
        {
            _blockedResources -= resources;
        }

        public void ClearResources()
        {
            _blockedResources.Clear();
        }

        public override void Clear()
        {
            ClearResources();
        }

        public InGameResources GetBlockedResources()
        {
            // The reported value is clamped to 0–600 gold and 0–250 wood, so 900 blocked gold
            // reports as 600. HasEnoughResources still subtracts the unclamped total.
            return new InGameResources(Mathf.Clamp(_blockedResources.Gold, 0, 600),
                Mathf.Clamp(_blockedResources.Wood, 0, 250));
        }

        public bool HasEnoughResources(InGameResources resources)
        {
            return Player.GetResources() - _blockedResources >= resources;
        }

        public override bool Distribute(Loyal loyal)
        {
            return false;
        }

        public override bool Abandon(Loyal loyal)
        {
            return false;
        }

        public override void ManagingUpdate()
        {
            base.ManagingUpdate();

            _updateResourceCollecting();
            _updatePriorityOnRequests();
            _updatePossesedGoldmines();
        }

        private void _updatePriorityOnRequests()
        {
            foreach (var request in GetRequests())
            {
                if (request is ResourceRequest)
                {
                    var resourceRequest = request as ResourceRequest;
                    resourceRequest.SetPriority(_getPriorityOnResource(resourceRequest.GetResourceType()));
                }
            }
        }

        private void _updateResourceCollecting()
        {
            // Request gold collecting
            foreach (GoldMineResource goldMine in GoldMineCollection.GetOpenResources())
            {
                // A mine whose object or depository is gone is reopened and marked for removal,
                // and Cleanup drops it below. The break ends this pass, so the remaining mines get
                // no new requests until the next update.
                if (goldMine.Value == null || goldMine.Depository == null)
                {
                    goldMine.Open();
                    GoldMineCollection.ToRemove.Add(goldMine);
                    break;
                }

                // Make sure there are 5 requests for collecting from this mine
                var bag = new ResourceGoldRequest(Bot, goldMine, _getPriorityOnResource(EResourceType.Gold));
                // Tops up to WorkersPerGold requests; with 2 already queued, the bound starts at
                // 3.
                for (int i = 0; i < WorkersPerGold - GetRequests(bag).Count; i++)
                {
                    Bot.AddRequest(new ResourceGoldRequest(Bot, goldMine, _getPriorityOnResource(EResourceType.Gold)));
                }
            }

            // Remove from collection
            GoldMineCollection.Cleanup();

            // Request wood collecting
            var woodResourceRequest = new ResourceWoodRequest(Bot, 0);
            // The wood quota grows with the open gold mines left after cleanup, with a floor of 1;
            // two mines give a target of 10 wood requests.
            int collectingSpots = GoldMineCollection.GetOpenResources().Count;
            if (collectingSpots == 0) collectingSpots = 1;

            Depository depository = FindDepository(EResourceType.Wood);
            // Without a wood depository, an existing build request for one is raised to priority
            // 5, or a new one is queued. Wood requests then wait until a later update.
            if (depository == null)
            {
                BuildRequest request = Bot.GetBaseAgent().GetBuildWoodDepositoryRequest();
                if (Bot.GetProductionAgent().HasExistingRequest(request))
                {
                    Bot.GetProductionAgent().GetExistingRequest(request).SetPriority(5);
                }
                else
                {
                    Bot.AddRequest(request);
                }

                return;
            }

            var wood = FindExtractive(EResourceType.Wood, depository);
            // The same fallback applies when no wood source is found near the depository.
            if (wood == null)
            {
                BuildRequest request = Bot.GetBaseAgent().GetBuildWoodDepositoryRequest();
                if (Bot.GetProductionAgent().HasExistingRequest(request))
                {
                    Bot.GetProductionAgent().GetExistingRequest(request).SetPriority(5);
                }
                else
                {
                    Bot.AddRequest(request);
                }

                return;
            }
            for (int i = 0; i < WorkersPerWood * collectingSpots - GetRequests(woodResourceRequest).Count; i++)
            {
                Bot.AddRequest(new ResourceWoodRequest(Bot, _getPriorityOnResource(EResourceType.Wood)));
            }
        }

        private int _getPriorityOnResource(EResourceType type)
        {
            if (type == EResourceType.Gold)
            {
                // Integer division: 200 gold gives 800/400 + 2 = 4, and 1000 gold gives 2. At 2000
                // gold, -1000/400 truncates to -2, giving 0.
                return (CriticalGold - Player.GetResourceStat(type)) / CriticalWood + 2;
            }
            else
            {
                // 100 wood gives 300/400 + 2 = 0 + 2 = 2, and 0 wood gives 1 + 2 = 3.
                return (CriticalWood - Player.GetResourceStat(type)) / CriticalWood + 2;
            }
        }

        public Extractive FindExtractive(EResourceType type, Depository depository)
        {
            // Searches for a source of the given type starting from the depository's position.
            return _resourceFinder.Search(type, depository.transform.position);
        }

        public Depository FindDepository(EResourceType type)
        {
            if (Player.GetDepositories(type).Count > 0)
            {
                // The first depository in the player's list is used.
                return Player.GetDepositories(type).First();
            }

            return null;
        }
    }
}

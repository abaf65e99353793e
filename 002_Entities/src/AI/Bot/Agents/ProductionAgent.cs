/*
 * Lets a bot pick production buildings and queue or trim requests for a given product.
 * GetProduction looks for an idle producer, preferring the one nearest a position. When the player
 * owns no producer at all, it queues a request for the building that makes the product. The other
 * methods turn a product into the matching request type and find queued requests for that product,
 * so duplicates can be avoided or cut back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AI.Bot.Packets;
using AI.Bot.Utils;
using Configuration.Product;
using Dependencies;
using Entities;
using Entities.Buildings.Order;
using Entities.Components;
using UI;
using UnityEngine;
using Utils;

namespace AI.Bot.Agents
{
    public class ProductionAgent : Agent
    {
        /// <summary>
        /// Reusable scratch list, filled and then emptied within each MaintainRequestCount call, so
        /// it is always empty between calls.
        /// </summary>
        private readonly List<Request> _requestsToRemove = new List<Request>();



        public ProductionAgent()
        {
        }

        public override void Clear()
        {
        }

        public override bool Distribute(Loyal loyal)
        {
            return false;
        }

        public override bool Abandon(Loyal loyal)
        {
            return false;
        }

        /// <summary>
        /// Keeps the first count requests for the product in GetRequests order and removes the
        /// rest; with count 2 and five matches, the matches at indices 2, 3 and 4 are removed.
        /// </summary>
        public void MaintainRequestCount(Configuration.Product.Product product, int count)
        {
            int i = 0;
            foreach (Request request in GetProductRequests(product))
            {
                if (i >= count)
                {
                    _requestsToRemove.Add(request);
                }

                i++;
            }


            // Removal happens after the scan, so the list being walked is not changed mid-loop.
            if (_requestsToRemove.Count > 0)
            {
                foreach (Request req in _requestsToRemove)
                {
                    Bot.RemoveRequest(req, false);
                }

                _requestsToRemove.Clear();
            }
        }

        public Production GetProduction(Configuration.Product.Product product, Vector2 position)
        {
            IEnumerable<Production> possibleProductions;

            // Heroes are looked up through their HeroProduction loyals rather than through the
            // general product-to-production lookup.
            if (product is HeroProduct)
            {
                possibleProductions = Player.GetLoyals<HeroProduction>().Select(production => production.GetComponent<Production>());
            }
            else
            {
                possibleProductions = Player.GetProductionsForProduct(product);
            }

            // When there is no producer at all, a request for the tech node's production building
            // is queued once, and the caller gets null for now.
            if (!possibleProductions.Any())
            {
                TechNode techNode = Player.TechTree.GetNode(product);
                if (techNode != null && techNode.Production != null)
                {
                    var request = GetRequestOnProduct(techNode.Production);
                    if (!HasExistingRequest(request))
                    {
                        Bot.AddRequest(request);
                    }
                }
                return null;
            }

            var possibleProductionsList = possibleProductions.Where(production => !production.IsProductionBusy()).ToList();

            // Vector2.zero means no preferred position, and the filtered order is then kept as it
            // is.
            if (position != Vector2.zero)
            {
                possibleProductionsList.Sort((prodA, prodB) => Vector2.Distance(prodA.transform.position, position).CompareTo(Vector2.Distance(prodB.transform.position, position)));
            }
            // Yields null when every producer is busy.
            return possibleProductionsList.FirstOrDefault(production => !production.IsProductionBusy());
        }

        /// <summary>
        /// Buildings map to BuildRequest and upgrades to ResearchRequest. Heroes, soldiers and
        /// workers all get TrainSoldierRequest, and any other unit throws. A product type outside
        /// these cases returns null.
        /// </summary>
        protected ProductionRequest CreateProduceRequest(Configuration.Product.Product product, int priority = 0, Request requestingRequest = null)
        {
            switch (product.GetProductType())
            {
                case ProductType.Building:
                    return new Packets.Requests.BuildRequest(Bot, product as BuildingProduct, priority);
                case ProductType.Unit:
                    if (product is HeroProduct)
                    {
                        return new Packets.Requests.TrainSoldierRequest(Bot, requestingRequest, product as UnitProduct, priority);
                    }

                    else if (Player.TechTree.GetNode(product).Tags.Contains(DependencyTag.Soldier))
                    {
                        return new Packets.Requests.TrainSoldierRequest(Bot, requestingRequest, product as UnitProduct, priority);
                    }
                    else if (Player.TechTree.GetNode(product).Tags.Contains(DependencyTag.Worker))
                    {
                        return new Packets.Requests.TrainSoldierRequest(Bot, requestingRequest, product as UnitProduct, priority);
                    }
                    else
                        throw new Exception("Provided unit product that is neither worker or soldier... Insanity!");
                case ProductType.Upgrade:
                    return new Packets.Requests.ResearchRequest(Bot, product as Configuration.Product.Upgrades.UpgradeProduct, priority);
            }

            return null;
        }

        public List<Request> GetProductRequests(Configuration.Product.Product product)
        {
            // A bag with only Product set is the match template, so each queued request whose
            // Compare accepts it is returned.
            var bag = new RequestBag()
            {
                Product = product
            };

            return GetRequests().Where(request => request.Compare(bag)).ToList();
        }

        /// <summary>
        /// Builds a temporary request only to look up a matching one already queued; with none, the
        /// temporary request itself is returned.
        /// </summary>
        public Request GetRequestOnProduct(Configuration.Product.Product product)
        {
            // The temporary request uses the default priority 0 and has no requesting request.
            return GetExistingRequest(CreateProduceRequest(product));
        }

        public override void ManagingUpdate()
        {
            foreach (var request in GetRequests())
            {
            }
        }
    }
}

/*
 * Base for requests that produce a Product and are handled by the bot's ProductionAgent. The
 * constructor that takes a product puts it in the bag, adds a dependency requirement and makes the
 * request uninterruptible. The constructor without a product sets none of these.
 */
using AI.Bot.Agents;
using AI.Bot.Requirements;
using Configuration.Product;
using UnityEngine;
namespace AI.Bot.Packets {
    public abstract class ProductionRequest : Request {
        protected Product Product;

        protected ProductionRequest(Bot bot, Product product, int priority = 0) : base(bot, priority) {
            Product = product;
            RequestBag.Product = product;

            Requirement.AddRequirement(new DependencyRequirement(product));

            Interrupt = RequestInterrupt.Never;
        }

        protected ProductionRequest(Bot bot, int priority = 0) : base(bot, priority) { }

        public override Agent GetAgent() {
            return Bot.GetComponent<ProductionAgent>();
        }

        public Product GetProduct() {
            return Product;
        }

        /// <summary>
        /// Always throws; the icon for these requests comes from the product instead.
        /// </summary>
        public override int GetIconIndex() {
            throw new System.Exception("User GetProduct.IconConfig for ProductionRequests");
        }


        /// <summary>
        /// Matches only when the other bag holds the same product; a bag without a product never
        /// matches.
        /// </summary>
        public override bool Compare(RequestBag requestBag) {
            return requestBag.Product != null && requestBag.Product == GetRequestBag().Product;
        }
    }
}

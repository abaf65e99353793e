using AI.Bot.Packets;
using Configuration.Product;
using Entities.Components;
using UnityEngine;

namespace AI.Bot.Requirements {
    /// <summary>
    /// Represents a requirement for production in the AI bot.
    /// </summary>
    public class ProductionRequirement : Requirement, IPositionRequirement {
        /// <summary>
        /// The production component.
        /// </summary>
        public Production Production;
        
        /// <summary>
        /// The product.
        /// </summary>
        public Product Product;
        
        /// <summary>
        /// The position requirement.
        /// </summary>
        private IPositionRequirement _positionMediator ;


        /// <summary>
        /// Constructor of the ProductionRequirement class.
        /// </summary>
        /// <param name="product">The product.</param>
        /// <param name="positionRequirement">The position requirement.</param>
        public ProductionRequirement(Product product, IPositionRequirement positionRequirement = null) : base() {
            Product = product;
            RequirementType = RequirementType.Production;
            // The position mediator may be null; GetPosition then falls back to the origin.
            _positionMediator = positionRequirement;
        }

        /// <summary>
        /// Gets the position of the requirement.
        /// </summary>
        /// <returns>The position of the requirement.</returns>
        public Vector2 GetPosition() {
            // Without a mediator, the production closest to or matching Vector2.zero is used, as
            // the production agent decides.
            return _positionMediator != null ? _positionMediator.GetPosition() : Vector2.zero;
        }

        /// <summary>
        /// Fills the request bag with the production component.
        /// </summary>
        /// <param name="bag">The request bag to be filled.</param>
        public override void FillBag(RequestBag bag) {
            bag.Production = Production;
        }

        /// <summary>
        /// Blocks the production requirement by finding a production at a given position and checking if it can produce the product.
        /// </summary>
        /// <param name="bot">The bot.</param>
        /// <param name="request">The request.</param>
        public override void Block(Bot bot, Request request) {
            // No reservation is made, so several requests can get the same production.
            Production production = bot.GetProductionAgent().GetProduction(Product, GetPosition());
            if (production == null) {
                // A missing production building can still appear later, so the request waits.
                SetStatus(RequirementStatus.Waiting);
                return;
            }

            // A building that exists but cannot make this product for the player declines the
            // request; waiting would not help.
            if (!Product.CanProduce(bot.GetPlayer(), production.GetEntity())) {
                SetStatus(RequirementStatus.Declined);
                return;
            }
            
            // The production is stored only after both checks pass, so a failed block leaves the
            // earlier value in place.
            Production = production;
            SetStatus(RequirementStatus.Satisfied);
        }

        /// <summary>
        /// Unblocks the production requirement.
        /// </summary>
        /// <param name="bot">The bot.</param>
        /// <param name="request">The request.</param>
        public override void Unblock(Bot bot, Request request) { }

        /// <summary>
        /// Consumes the specified request.
        /// </summary>
        /// <param name="bot">The bot.</param>
        /// <param name="request">The request to consume.</param>
        public override void Consume(Bot bot, Request request) { }

        /// <summary>
        /// Uses the specified bot and request to perform the requirement.
        /// </summary>
        /// <param name="bot">The bot performing the requirement.</param>
        /// <param name="request">The request containing the requirement.</param>
        public override void Use(Bot bot, Request request) { }

        /// <summary>
        /// Returns a request to the bot.
        /// </summary>
        /// <param name="bot">The bot receiving the request.</param>
        /// <param name="request">The request being returned.</param>
        public override void Return(Bot bot, Request request) { }

        /// <summary>
        /// Removes the specified request from the production requirement.
        /// </summary>
        /// <param name="bot">The bot.</param>
        /// <param name="request">The request to be removed.</param>
        public override void Remove(Bot bot, Request request) { }

        /// <summary>
        /// Determines whether this production requirement is required for the specified bot and request.
        /// </summary>
        /// <param name="bot">The bot.</param>
        /// <param name="request">The request.</param>
        /// <returns>True if the production requirement is required, false otherwise.</returns>
        public override bool Requires(Bot bot, Request request) {
            return false;
        }
    }
}

using AI.Bot.Packets;
using Configuration.Product;
using Entities.Components;

namespace AI.Bot.Requirements {
    /// <summary>
    /// Represents a requirement for a non-busy production.
    /// </summary>
    public class NonBusyProductionRequirement : Requirement {
        /// <summary>
        /// The production component associated with this requirement.
        /// </summary>
        public Production Production;

        /// <summary>
        /// Constructor of the NonBusyProductionRequirement class.
        /// </summary>
        /// <param name="product">The product configuration.</param>
        /// <param name="production">The production component.</param>
        public NonBusyProductionRequirement(Product product, Production production) : base() {
            // The product argument is ignored; only the production component is kept.
            Production = production;
        }

        /// <summary>
        /// Blocks the requirement if the production is busy.
        /// </summary>
        /// <param name="bot">The bot to block the requirement for.</param>
        /// <param name="request">The request to block the requirement with.</param>
        public override void Block(Bot bot, Request request) {
            // With no production building there is nothing to wait for, so the request is
            // declined.
            if (Production == null) {
                SetStatus(RequirementStatus.Declined);
                return;
            }

            // A busy building can become free later, so a busy production means waiting rather
            // than declining.
            if (Production.IsProductionBusy()) {
                SetStatus(RequirementStatus.Waiting);
                return;
            }

            // Nothing is reserved here, so another request can also see this production as free.
            SetStatus(RequirementStatus.Satisfied);
        }

        /// <summary>
        /// Unblocks the requirement, allowing the bot to start using it.
        /// </summary>
        /// <param name="bot">The bot to unblock the requirement for.</param>
        /// <param name="request">The request to unblock.</param>
        public override void Unblock(Bot bot, Request request) {
        }

        /// <summary>
        /// Consumes the specified request, performing the necessary actions.
        /// </summary>
        /// <param name="bot">The bot performing the consumption.</param>
        /// <param name="request">The request to be consumed.</param>
        public override void Consume(Bot bot, Request request) {
        }

        /// <summary>
        /// Fills the request bag with the specified information.
        /// </summary>
        /// <param name="bag">The request bag to be filled.</param>
        public override void FillBag(RequestBag bag) {
        }

        /// <summary>
        /// Performs an action using the specified bot and request.
        /// </summary>
        /// <param name="bot">The bot performing the action.</param>
        /// <param name="request">The request containing the action to be performed.</param>
        public override void Use(Bot bot, Request request) {
        }

        /// <summary>
        /// Returns a request to the bot.
        /// </summary>
        /// <param name="bot">The bot receiving the request.</param>
        /// <param name="request">The request being returned.</param>
        public override void Return(Bot bot, Request request) {
        }

        /// <summary>
        /// Removes the specified request from the <see cref="NonBusyProductionRequirement"/>.
        /// </summary>
        /// <param name="bot">The bot.</param>
        /// <param name="request">The request to be removed.</param>
        public override void Remove(Bot bot, Request request) {
        }

        /// <summary>
        /// Determines whether the requirement is required for the specified bot and request.
        /// </summary>
        /// <param name="bot">The bot.</param>
        /// <param name="request">The request.</param>
        /// <returns>True if the requirement is required, false otherwise.</returns>
        public override bool Requires(Bot bot, Request request) {
            // Returning false keeps this requirement from being swapped in as a producer for
            // another request.
            return false; // Do not swap me, I am just a requirement not a producer
        }
    }
}

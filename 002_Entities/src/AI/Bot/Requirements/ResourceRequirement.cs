using AI.Bot.Packets;
using Economy;

namespace AI.Bot.Requirements {
    /// <summary>
    /// Represents a requirement for resources.
    /// </summary>
    public class ResourceRequirement : Requirement, ICostRequirement {
        /// <summary>
        /// The cost of the requirement.
        /// </summary>
        public InGameResources Cost;

        /// <summary>
        /// Constructor of the ResourceRequirement class.
        /// </summary>
        /// <param name="cost">The cost of the requirement.</param>
        public ResourceRequirement(InGameResources cost) : base() {
            Cost = cost;
            RequirementType = RequirementType.Cost;
        }

        /// <summary>
        /// Fills the request bag with the specified information.
        /// </summary>
        /// <param name="bag">The request bag to be filled.</param>
        public override void FillBag(RequestBag bag) {
        }

        /// <summary>
        /// Blocks the resources required by the request if the bot has enough resources.
        /// </summary>
        /// <param name="bot">The bot.</param>
        /// <param name="request">The request.</param>
        public override void Block(Bot bot, Request request) {
            // Satisfied only if enough resources are available for the cost.
            if (bot.GetResourceAgent().HasEnoughResources(Cost)) {
                SetStatus(RequirementStatus.Satisfied);
            } else {
                SetStatus(RequirementStatus.Waiting);
            }

            // The cost is reserved even while waiting. Every Block adds a reservation, and only
            // Return releases one.
            bot.GetResourceAgent().BlockResources(Cost);
        }

        /// <summary>
        /// Unblocks the requirement, allowing the bot to start using it.
        /// </summary>
        /// <param name="bot">The bot to unblock the requirement for.</param>
        /// <param name="request">The request to unblock.</param>
        public override void Unblock(Bot bot, Request request) {
        }

        /// <summary>
        /// Consumes the specified request and performs the corresponding action.
        /// </summary>
        /// <param name="bot">The bot performing the request.</param>
        /// <param name="request">The request to be consumed.</param>
        public override void Consume(Bot bot, Request request) {
        }

        /// <summary>
        /// Uses the bot and request to perform an action.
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
            // Return is the only place the blocked cost is released.
            bot.GetResourceAgent().ReleaseResources(Cost);
        }

        /// <summary>
        /// Removes the specified request from the <see cref="ResourceRequirement"/>.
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
            return false;
        }

        /// <summary>
        /// Gets the cost of the requirement.
        /// </summary>
        /// <returns>The cost of the requirement.</returns>
        public InGameResources GetCost() {
            return Cost;
        }
    }
}

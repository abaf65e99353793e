using AI.Bot.Packets;
using Configuration.Product;

namespace AI.Bot.Requirements {
    /// <summary>
    /// Represents a general requirement that is always satisfied.
    /// </summary>
    public class GeneralRequirement : Requirement {
        /// <summary>
        /// Constructor of the GeneralRequirement.
        /// </summary>
        public GeneralRequirement() : base() {
        }

        /// <summary>
        /// Fills the request bag with the specified information.
        /// </summary>
        /// <param name="bag">The request bag to be filled.</param>
        public override void FillBag(RequestBag bag) {
        }

        /// <summary>
        /// Blocks the requirement, setting its status to satisfied.
        /// </summary>
        /// <param name="bot">The bot associated with the requirement.</param>
        /// <param name="request">The request associated with the requirement.</param>
        public override void Block(Bot bot, Request request) {
            // This requirement has no resource to check, so every block succeeds and nothing is
            // reserved or released.
            SetStatus(RequirementStatus.Satisfied);
        }

        /// <summary>
        /// Performs an action using the specified bot and request.
        /// </summary>
        /// <param name="bot">The bot performing the action.</param>
        /// <param name="request">The request containing the action to be performed.</param>
        public override void Use(Bot bot, Request request) {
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
        /// Returns a request to the bot.
        /// </summary>
        /// <param name="bot">The bot receiving the request.</param>
        /// <param name="request">The request being returned.</param>
        public override void Return(Bot bot, Request request) {
        }

        /// <summary>
        /// Removes the specified request from the general requirement.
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
            // Returning false means this requirement never subscribes itself to another request.
            return false; // No requirement for global stuff
        }
    }
}

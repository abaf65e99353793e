using AI.Bot.Packets;

namespace AI.Bot.Requirements {
    /// <summary>
    /// Represents a requirement for population in the AI bot.
    /// </summary>
    public class PopulationRequirement : Requirement {
        /// <summary>
        /// The population requirement.
        /// </summary>
        public int Population;

        /// <summary>
        /// Constructor of the PopulationRequirement class.
        /// </summary>
        /// <param name="population">The required population.</param>
        public PopulationRequirement(int population) : base() {
            // The population is counted once per block. Return and Remove release the same amount.
            Population = population;
            RequirementType = RequirementType.Population;
        }

        /// <summary>
        /// Fills the request bag with the specified information.
        /// </summary>
        /// <param name="bag">The request bag to be filled.</param>
        public override void FillBag(RequestBag bag) {
        }

        /// <summary>
        /// Blocks the population requirement if the base agent does not have enough population.
        /// </summary>
        /// <param name="bot">The bot.</param>
        /// <param name="request">The request.</param>
        public override void Block(Bot bot, Request request) {
            // Satisfied only when the base agent reports enough population for this amount.
            if (bot.GetBaseAgent().HasEnoughPopulation(Population)) {
                SetStatus(RequirementStatus.Satisfied);
            } else {
                // When population is short, more is asked for at this request's priority, but only
                // if the base can provide more.
                if (bot.GetBaseAgent().CanProvideMorePopulation()) {
                    bot.GetBaseAgent().AddPopulationRequest(request.GetPriority());
                }
                SetStatus(RequirementStatus.Waiting);
            }

            // The population is reserved even when the status is waiting. Every Block adds a
            // reservation, and Unblock, Return or Remove must balance it.
            bot.GetBaseAgent().BlockPopulation(Population);
        }

        /// <summary>
        /// Unblocks the requirement, allowing the bot to start using it.
        /// </summary>
        /// <param name="bot">The bot to unblock the requirement for.</param>
        /// <param name="request">The request to unblock.</param>
        public override void Unblock(Bot bot, Request request) {
            // This releases exactly what Block reserved. It must run once for each Block.
            bot.GetBaseAgent().ReleasePopulation(Population);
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
            // Return releases the same reservation as Unblock.
            bot.GetBaseAgent().ReleasePopulation(Population);
        }

        /// <summary>
        /// Removes the population requirement and releases the associated population.
        /// </summary>
        /// <param name="bot">The bot associated with the population requirement.</param>
        /// <param name="request">The request associated with the population requirement.</param>
        public override void Remove(Bot bot, Request request) {
            // Remove also releases population. RemoveAll calls Remove on this node and its direct
            // children only.
            bot.GetBaseAgent().ReleasePopulation(Population);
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
    }
}

using System.Linq;
using AI.Bot.Packets;
using AI.Bot.Packets.Bindings;
using Entities.Units;

namespace AI.Bot.Requirements {
    /// <summary>
    /// Represents a requirement for a squad to be used by the bot.
    /// </summary>
    public class SquadRequirement : Requirement {
        /// <summary>
        /// The squad resource.
        /// </summary>
        public SquadResource Squad;

        /// <summary>
        /// Constructor of the SquadRequirement class.
        /// </summary>
        public SquadRequirement() : base() {
            RequirementType = RequirementType.Squad;
        }

        /// <summary>
        /// Fills the request bag with the squad information.
        /// </summary>
        /// <param name="bag">The request bag to be filled.</param>
        public override void FillBag(RequestBag bag) {
            bag.Squad = Squad;
        }

        /// <summary>
        /// Blocks the squad requirement by finding the best squad candidate and setting its status to satisfied.
        /// If no squad candidates are available, sets the status to waiting.
        /// </summary>
        /// <param name="bot">The bot.</param>
        /// <param name="request">The request.</param>
        public override void Block(Bot bot, Request request) {
            // Candidates are chosen again on each block, so the squad may change from one block to
            // the next.
            var squads = bot.GetArmyAgent().GetSquadCandidates();
            if (squads.Count > 0) {
                // The squad with the most units is preferred. Ties keep the agent's order because
                // OrderByDescending is stable.
                squads = squads.OrderByDescending(resource => resource.GetUnits().Count).ToList();
                Squad = squads.First();
                // The chosen squad is filled before its state is reset and bound to this request.
                bot.GetArmyAgent().TryLastSquadFill(Squad);
                Squad.Value.Reset();
                // The squad is bound to this request until Unblock, Consume or Return resets it.
                Squad.SetRequest(request);
                SetStatus(RequirementStatus.Satisfied);
            } else {
                SetStatus(RequirementStatus.Waiting);
            }
        }

        /// <summary>
        /// Performs an action using the specified bot and request.
        /// </summary>
        /// <param name="bot">The bot performing the action.</param>
        /// <param name="request">The request containing the action to be performed.</param>
        public override void Use(Bot bot, Request request) {
        }

        /// <summary>
        /// Unblocks the squad requirement.
        /// </summary>
        /// <param name="bot">The bot.</param>
        /// <param name="request">The request.</param>
        public override void Unblock(Bot bot, Request request) {
            if (Squad != null) {
                Squad.ResetRequest();
            }
        }

        /// <summary>
        /// Consumes the resources used by the squad for the given request.
        /// </summary>
        /// <param name="bot">The bot performing the consumption.</param>
        /// <param name="request">The request for which resources are being consumed.</param>
        public override void Consume(Bot bot, Request request) {
            if (Squad != null) {
                Squad.ResetRequest();
            }
        }

        /// <summary>
        /// Returns a request to the bot.
        /// </summary>
        /// <param name="bot">The bot receiving the request.</param>
        /// <param name="request">The request being returned.</param>
        public override void Return(Bot bot, Request request) {
            if (Squad != null) {
                Squad.ResetRequest();
            }
            // The squad is queued for removal even when it is null. It is added again on each
            // Return.
            bot.GetArmyAgent().SquadCollection.ToRemove.Add(Squad);
        }

        /// <summary>
        /// Removes the specified request from the SquadRequirement.
        /// </summary>
        /// <param name="bot">The bot.</param>
        /// <param name="request">The request to be removed.</param>
        public override void Remove(Bot bot, Request request) {
        }

        /// <summary>
        /// Determines whether the squad requirement is required for the specified bot and request.
        /// </summary>
        /// <param name="bot">The bot.</param>
        /// <param name="request">The request.</param>
        /// <returns>True if the squad requirement is required; otherwise, false.</returns>
        public override bool Requires(Bot bot, Request request) {
            return false; // Do not swap me, I am just a requirement not a producer
        }
    }
}

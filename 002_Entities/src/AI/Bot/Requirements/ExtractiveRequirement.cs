using AI.Bot.Packets;
using Entities.Components;
using Economy;
using Supplies;

namespace AI.Bot.Requirements {
    /// <summary>
    /// Represents a requirement for extracting resources.
    /// </summary>
    public class ExtractiveRequirement : Requirement, IDepositoryRequirement {
        /// <summary>
        /// The resource extraction component.
        /// </summary>
        public Extractive Extractive;

        /// <summary>
        /// The type of resource to be extracted.
        /// </summary>
        public EResourceType ResourceType;

        /// <summary>
        /// The mediator for depository requirements.
        /// </summary>
        public IDepositoryRequirement _depositoryMediator;

        /// <summary>
        /// Constructor of the ExtractiveRequirement class.
        /// </summary>
        /// <param name="resourceType">The type of resource to be extracted.</param>
        /// <param name="depositoryMediator">The mediator for depository requirements.</param>
        public ExtractiveRequirement(EResourceType resourceType, IDepositoryRequirement depositoryMediator) : base() {
            // The resource type is fixed for the lifetime of this requirement; every Block
            // searches for that type only.
            ResourceType = resourceType;
            // The depository is not stored here. It is read through the mediator on every call, so
            // it can change between blocks.
            _depositoryMediator = depositoryMediator;
            RequirementType = RequirementType.Extractive;
        }

        /// <summary>
        /// Fills a request bag with the extractive and depository.
        /// </summary>
        /// <param name="bag">The request bag to be filled.</param>
        public override void FillBag(RequestBag bag) {
            // The extractive is whatever the last Block found. Before any Block, or after a Block
            // that found nothing, this is null.
            bag.Extractive = Extractive;
            // The depository is read fresh from the mediator, so it can differ from the one used
            // when the extractive was found.
            bag.Depository = GetDepository();
        }

        /// <summary>
        /// Blocks the extraction requirement by finding an extractive resource with the specified resource type and depository.
        /// </summary>
        /// <param name="bot">The bot.</param>
        /// <param name="request">The request.</param>
        public override void Block(Bot bot, Request request) {
            // Without a depository there is nothing to search against, so the request is declined
            // outright rather than left waiting.
            if (GetDepository() == null) {
                SetStatus(RequirementStatus.Declined);
                return;
            }

            // A failed search overwrites any earlier extractive with null. The status is then set
            // from this result alone.
            Extractive = bot.GetResourceAgent().FindExtractive(ResourceType, GetDepository());
            // A missing extractive means waiting, not declining, so a later block can still
            // succeed.
            SetStatus(Extractive == null ? RequirementStatus.Waiting : RequirementStatus.Satisfied);
        }

        /// <summary>
        /// Unblocks the extraction requirement.
        /// </summary>
        /// <param name="bot">The bot.</param>
        /// <param name="request">The request.</param>
        public override void Unblock(Bot bot, Request request) {
        }

        /// <summary>
        /// Consumes the specified request.
        /// </summary>
        /// <param name="bot">The bot.</param>
        /// <param name="request">The request to consume.</param>
        public override void Consume(Bot bot, Request request) {
        }

        /// <summary>
        /// Perform an action using the specified bot and request.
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
        /// Removes the specified request from the <see cref="ExtractiveRequirement"/>.
        /// </summary>
        /// <param name="bot">The bot.</param>
        /// <param name="request">The request to be removed.</param>
        public override void Remove(Bot bot, Request request) {
        }

        /// <summary>
        /// Determines whether the extraction requirement is required for the given bot and request.
        /// </summary>
        /// <param name="bot">The bot.</param>
        /// <param name="request">The request.</param>
        /// <returns>True if the extraction requirement is required; otherwise, false.</returns>
        public override bool Requires(Bot bot, Request request) {
            // Returning false keeps this requirement from being handed to another request as a
            // producer.
            return false; // Do not swap me, I am just a requirement not a producer
        }

        /// <summary>
        /// Gets the depository associated with the extraction requirement.
        /// </summary>
        /// <returns>The depository associated with the extraction requirement.</returns>
        public Depository GetDepository() {
            // This throws if the mediator passed to the constructor was null.
            return _depositoryMediator.GetDepository();
        }
    }
}

using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AI.Bot.Packets;
using UnityEngine;

namespace AI.Bot.Requirements {
    /// <summary>
    /// Represents a requirement with its status and methods to block, unblock, consume, and use the requirement.
    /// </summary>
    public abstract class Requirement : IEnumerable<Requirement> {
        /// <summary>
        /// The status of the requirement.
        /// </summary>
        protected RequirementStatus Status;

        /// <summary>
        /// The requirement type.
        /// </summary>
        protected RequirementType RequirementType;

        /// <summary>
        /// The dependent requirements.
        /// </summary>
        protected readonly List<Requirement> Requirements = new List<Requirement>();

        /// <summary>
        /// Constructor of the Requirement class.
        /// </summary>
        protected Requirement() {
        }

        /// <summary>
        /// Fills the request bag with the specified information.
        /// </summary>
        /// <param name="bag">The request bag to be filled.</param>
        public abstract void FillBag(RequestBag bag);

        /// <summary>
        /// Uses the bot and request to perform an action.
        /// </summary>
        /// <param name="bot">The bot performing the action.</param>
        /// <param name="request">The request containing the action to be performed.</param>
        public abstract void Use(Bot bot, Request request);

        /// <summary>
        /// Blocks a request.
        /// </summary>
        /// <param name="bot">The bot that is blocking the request.</param>
        /// <param name="request">The request to be blocked.</param>
        public abstract void Block(Bot bot, Request request);

        /// <summary>
        /// Unblocks a request.
        /// </summary>
        /// <param name="bot">The bot.</param>
        /// <param name="request">The request.</param>
        public abstract void Unblock(Bot bot, Request request);

        /// <summary>
        /// Consumes a request.
        /// </summary>
        /// <param name="bot">The bot that is consuming the request.</param>
        /// <param name="request">The request to be consumed.</param>
        public abstract void Consume(Bot bot, Request request);

        /// <summary>
        /// Returns a request to the bot.
        /// </summary>
        /// <param name="bot">The bot receiving the request.</param>
        /// <param name="request">The request being returned.</param>
        public abstract void Return(Bot bot, Request request);

        /// <summary>
        /// Removes the specified request from the requirement.
        /// </summary>
        /// <param name="bot">The bot to remove the requirement for.</param>
        /// <param name="request">The request to remove.</param>
        public abstract void Remove(Bot bot, Request request);

        /// <summary>
        /// Determines whether this requirement requires the specified bot and request.
        /// </summary>
        /// <param name="bot">The bot.</param>
        /// <param name="request">The request.</param>
        /// <returns>True if the requirement is required; otherwise, false.</returns>
        public abstract bool Requires(Bot bot, Request request);

        /// <summary>
        /// Triggered when the request is finished.
        /// </summary>
        /// <param name="request">The request that is finished.</param>
        public virtual void RequestFinished(Request request) {
            // Do nothing by default
        }
        
        /// <summary>
        /// Gets the requirement type.
        /// </summary>
        /// <returns>The requirement type.</returns>
        public RequirementType GetRequirementType() {
            return RequirementType;
        }

        /// <summary>
        /// Fills the request bag with the specified information.
        /// </summary>
        /// <param name="bag">The request bag to be filled.</param>
        public void FillBagAll(RequestBag bag) {
            // Bags are filled parent first and then depth-first, so a child that writes the same
            // bag field overwrites its parent.
            FillBag(bag);
            foreach (Requirement requirement in Requirements) {
                requirement.FillBagAll(bag);
            }
        }

        /// <summary>
        /// Adds a sub requirement to the bot's list of sub requirements.
        /// </summary>
        /// <param name="requirement">The requirement to be added.</param>
        public void AddRequirement(Requirement requirement) {
            Requirements.Add(requirement);
        }

        /// <summary>
        /// Performs the use action on all requirements.
        /// </summary>
        /// <param name="bot">The bot performing the action.</param>
        /// <param name="request">The request associated with the action.</param>
        public void UseAll(Bot bot, Request request) {
            // The parent is used before its children, depth-first.
            Use(bot, request);
            foreach (Requirement requirement in Requirements) {
                requirement.UseAll(bot, request);
            }
        }

        /// <summary>
        /// Blocks all requirements for the given bot and request.
        /// </summary>
        /// <param name="bot">The bot.</param>
        /// <param name="request">The request.</param>
        public void BlockAll(Bot bot, Request request) {
            // Children are only blocked when this node is satisfied. A waiting or declined parent
            // leaves its children with their earlier status and without new reservations.
            Block(bot, request);
            if (Status != RequirementStatus.Satisfied) {
                return;
            }

            foreach (Requirement requirement in Requirements) {
                requirement.BlockAll(bot, request);
            }
            // The node's status becomes the highest status among its subtree, so one waiting or
            // declined child outweighs a satisfied parent.
            SetStatus(EvaluateStatus());
        }

        /// <summary>
        /// Unblocks all requirements for the specified bot and request.
        /// </summary>
        /// <param name="bot">The bot.</param>
        /// <param name="request">The request.</param>
        public void UnblockAll(Bot bot, Request request) {
            // Every node is unblocked, including children that were never blocked because their
            // parent failed. Those children still release their reservations.
            Unblock(bot, request);
            foreach (Requirement requirement in Requirements) {
                requirement.UnblockAll(bot, request);
            }
        }

        /// <summary>
        /// Consumes all requirements for the specified bot and request.
        /// </summary>
        /// <param name="bot">The bot performing the consumption.</param>
        /// <param name="request">The request to be consumed.</param>
        public void ConsumeAll(Bot bot, Request request) {
            // The parent is consumed before its children.
            Consume(bot, request);
            foreach (Requirement requirement in Requirements) {
                requirement.ConsumeAll(bot, request);
            }
        }

        /// <summary>
        /// Returns the collection of all requirements by invoking the Return method on each requirement.
        /// </summary>
        /// <param name="bot">The bot for which to return the requirements.</param>
        /// <param name="request">The request that initiated the return of requirements.</param>
        public void ReturnAll(Bot bot, Request request) {
            // The parent returns before its children, recursively.
            Return(bot, request);
            foreach (Requirement requirement in Requirements) {
                requirement.ReturnAll(bot, request);
            }
        }

        /// <summary>
        /// Removes all requirements for the specified bot and request.
        /// </summary>
        /// <param name="bot">The bot for which to remove the requirements.</param>
        /// <param name="request">The request for which to remove the requirements.</param>
        public void RemoveAll(Bot bot, Request request) {
            // The parent is removed before its children, recursively.
            Remove(bot, request);
            foreach (Requirement requirement in Requirements) {
                requirement.RemoveAll(bot, request);
            }
        }

        /// <summary>
        /// Determines whether the bot requires all the requirements specified in the given request.
        /// </summary>
        /// <param name="bot">The bot to check.</param>
        /// <param name="request">The request containing the requirements.</param>
        /// <returns><c>true</c> if the bot requires all the requirements; otherwise, <c>false</c>.</returns>
        public bool RequiresAll(Bot bot, Request request) {
            // This checks this node and its direct children only, and stops at the first match.
            // Requires may subscribe the requirement, so the stop point decides which requirements
            // subscribe.
            if (Requires(bot, request)) {
                return true;
            }

            foreach (Requirement requirement in Requirements) {
                if (requirement.Requires(bot, request)) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Evaluates the overall status of the requirements by taking the highest status among all requirements.
        /// </summary>
        /// <returns>The highest status among all requirements.</returns>
        public RequirementStatus EvaluateStatus() {
            // The comparison depends on the numeric order of RequirementStatus. Each child is
            // evaluated twice, and the recursion writes into that child's status.
            foreach (Requirement requirement in Requirements) {
                if (Status < requirement.EvaluateStatus()) {
                    Status = requirement.EvaluateStatus();
                }
            }
            // The node's own status is raised to the maximum, never lowered.
            return Status;
        }

        /// <summary>
        /// Sets the status of the requirement.
        /// </summary>
        /// <param name="status">The status of the requirement.</param>
        public void SetStatus(RequirementStatus status) {
            // No checks are made; any status can replace any other.
            Status = status;
        }

        /// <summary>
        /// Gets the status of the requirement.
        /// </summary>
        /// <returns>The status of the requirement.</returns>
        public RequirementStatus GetStatus() {
            return Status;
        }

        /// <summary>
        /// Returns an enumerator that iterates through the requirements.
        /// </summary>
        /// <returns>An enumerator that can be used to iterate through the requirements.</returns>
        public IEnumerator<Requirement> GetEnumerator() {
            // Enumeration covers direct children only.
            return Requirements.GetEnumerator();
        }

        /// <summary>
        /// Returns an enumerator that iterates through the root object and its children.
        /// </summary>
        /// <returns>An enumerator that can be used to iterate through the root object and its children.</returns>
        IEnumerator IEnumerable.GetEnumerator() {
            return GetEnumerator();
        }
    }
}

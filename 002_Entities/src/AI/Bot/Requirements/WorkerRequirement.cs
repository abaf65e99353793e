using System.Linq;
using AI.Bot.Packets;
using AI.Bot.Packets.Bindings;
using AI.Bot.Packets.Requests;
using UnityEngine;

namespace AI.Bot.Requirements {
    /// <summary>
    /// Represents a requirement for a worker in the AI bot.
    /// </summary>
    public class WorkerRequirement : Requirement, IPositionRequirement {
        /// <summary>
        /// Indicates whether the worker was made.
        /// </summary>
        private bool _madeWorker = false;

        /// <summary>
        /// The worker resource.
        /// </summary>
        public WorkerResource Worker;

        /// <summary>
        /// The position requirement.
        /// </summary>
        private IPositionRequirement _positionMediator;

        /// <summary>
        /// The request.
        /// </summary>
        public Request Request;

        /// <summary>
        /// Constructor of the WorkerRequirement class.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <param name="positionMediator">The position mediator.</param>
        public WorkerRequirement(Request request, IPositionRequirement positionMediator) : base() {
            // The request is kept but Block, Use and Requires act on the request passed in
            // instead.
            Request = request;
            RequirementType = RequirementType.Worker;
            _positionMediator = positionMediator;
        }

        /// <summary>
        /// Gets the position of the worker requirement.
        /// </summary>
        /// <returns>The position of the worker requirement.</returns>
        public Vector2 GetPosition() {
            // This throws if the mediator given to the constructor was null.
            return _positionMediator.GetPosition();
        }

        /// <summary>
        /// Fills the request bag with the provided worker resource.
        /// </summary>
        /// <param name="bag">The request bag to be filled.</param>
        public override void FillBag(RequestBag bag) {
            bag.Worker = Worker;
        }

        /// <summary>
        /// Blocks the worker requirement if no available worker resource is found, and adds the requirement to the worker agent registry.
        /// </summary>
        /// <param name="bot">The bot performing the request.</param>
        /// <param name="request">The request to block.</param>
        public override void Block(Bot bot, Request request) {
            // Candidate workers are filtered by this request's priority in the worker agent.
            var workers = bot.GetWorkerAgent().GetWorkersCandidates(request.GetPriority());
            
            // Workers are sorted nearest first to the mediator's current position.
            workers = workers.OrderBy(worker => Vector2.Distance(worker.Value.transform.position, GetPosition())).ToList();
            
            if (workers.Any()) {
                // Nothing is reserved at block time; the worker is bound only in Use.
                Worker = workers.First();
                SetStatus(RequirementStatus.Satisfied);
            } else {
                // With no worker available, the requirement registers with the worker agent and
                // waits. Each failed block registers it again.
                bot.GetWorkerAgent().RegisterRequirement(this);
                SetStatus(RequirementStatus.Waiting);
            }
        }

        /// <summary>
        /// Unblocks the worker requirement.
        /// </summary>
        /// <param name="bot">The bot performing the unblock.</param>
        /// <param name="request">The request to unblock.</param>
        public override void Unblock(Bot bot, Request request) {
        }

        /// <summary>
        /// Performs an action using the specified bot and request.
        /// </summary>
        /// <param name="bot">The bot performing the action.</param>
        /// <param name="request">The request containing the action to be performed.</param>
        public override void Use(Bot bot, Request request) {
            // A worker already serving a request has that request failed before it is taken over.
            // This throws if Block found no worker.
            if (Worker.HasRequest()) {
                Worker.GetRequest().Fail();
            }
            Worker.SetRequest(request);
        }

        /// <summary>
        /// Returns a request to the bot.
        /// </summary>
        /// <param name="bot">The bot receiving the request.</param>
        /// <param name="request">The request being returned.</param>
        public override void Return(Bot bot, Request request) {
            _resetRequest(bot);
        }

        /// <summary>
        /// Removes the worker requirement from the provided bot and request.
        /// </summary>
        /// <param name="bot">The bot from which to remove the requirement.</param>
        /// <param name="request">The request from which to remove the requirement.</param>
        public override void Remove(Bot bot, Request request) {
        }

        /// <summary>
        /// Determines whether the requirement for a worker is required for the specified bot and request.
        /// </summary>
        /// <param name="bot">The bot.</param>
        /// <param name="request">The request.</param>
        /// <returns>True if the requirement for a worker is required; otherwise, false.</returns>
        public override bool Requires(Bot bot, Request request) {
            // Only exact TrainWorkerRequest instances subscribe; subclasses do not.
            if (request.GetType() == typeof(TrainWorkerRequest)) {
                request.SubscribeRequiree(this);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Consumes a worker unit, resetting the request and clearing the worker reference.
        /// </summary>
        /// <param name="bot">The bot performing the consumption.</param>
        /// <param name="request">The request for which the worker unit is being consumed.</param>
        public override void Consume(Bot bot, Request request) {
            _resetRequest(bot);
        }

        /// <summary>
        /// Resets the worker requirement, removes the current worker, and releases the request.
        /// </summary>
        /// <param name="bot">The bot associated with the worker requirement.</param>
        private void _resetRequest(Bot bot) {
            // This is safe to call repeatedly; once cleared, later calls do nothing.
            if (Worker == null) {
                return;
            }
            Worker.ResetRequest();
            // Clearing the reference stops FillBag from handing out a released worker.
            Worker = null;
        }
    }
}

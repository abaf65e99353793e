using System.Linq;
using AI.Bot.Packets;
using AI.Bot.Packets.Bindings;
using AI.Bot.Packets.Requests;
using Configuration.Product;
using Entities.Components.Control;
using UnityEngine;
using Random = UnityEngine.Random;

namespace AI.Bot.Requirements {
    /// <summary>
    /// Represents a requirement for units.
    /// </summary>
    public class UnitRequirement : Requirement, IPositionRequirement {
        /// <summary>
        /// The unit resource.
        /// </summary>
        public UnitResource UnitResource;

        /// <summary>
        /// The unit product.
        /// </summary>
        public UnitProduct UnitProduct;

        /// <summary>
        /// The bot request.
        /// </summary>
        public Request Request;

        /// <summary>
        /// Flag to indicate if the unit has been queued. This is done so the bot doesn't queue the same unit multiple times if this requirement is blocked multiple times.
        /// </summary>
        private bool _queued;

        /// <summary>
        /// Flag to indicate if the unit should be taken from an active squad or not.
        /// </summary>
        public bool Precedens;

        /// <summary>
        /// The position vector.
        /// </summary>
        private Vector2 _position;

        /// <summary>
        /// Constructor of the UnitRequirement class.
        /// </summary>
        /// <param name="request">The bot request.</param>
        /// <param name="product">The unit product.</param>
        /// <param name="position">The position vector.</param>
        public UnitRequirement(Request request, UnitProduct product, Vector2 position) : base() {
            Request = request;
            RequirementType = RequirementType.Unit;
            UnitProduct = product;
            _position = position;
        }

        /// <summary>
        /// Fills the request bag with the provided unit.
        /// </summary>
        /// <param name="bag">The request bag to be filled.</param>
        public override void FillBag(RequestBag bag) {
            bag.Unit = UnitResource;
        }

        /// <summary>
        /// Blocks the unit requirement if no available units are found, and adds a request to create a new unit if needed.
        /// </summary>
        /// <param name="bot">The bot performing the request.</param>
        /// <param name="request">The request to block.</param>
        public override void Block(Bot bot, Request request) {
            // Only open units are considered; Unblock and Return reopen the unit so others can
            // take it.
            var units = bot.GetArmyAgent().UnitCollection.GetOpenResources();
            if (UnitProduct != null) {
                // When a product is set, only units of that product ID count. A null product
                // allows any open unit.
                units = units.Where(resource => resource.Value.ID == UnitProduct.ID).ToList();
            }
            
            // Candidates are sorted nearest first from the fixed position given in the
            // constructor.
            units = units.OrderBy(unit => Vector2.Distance(unit.Value.transform.position, GetPosition())).ToList();

            // Taking a unit from another squad is tried only when precedence is set and no open
            // unit exists, at this request's priority.
            if (Precedens && units.Count == 0) {
                var freeUnit = bot.GetArmyAgent().FreeUnit(UnitProduct, GetPosition(), request.GetPriority());
                if (freeUnit != null) {
                    UnitResource = freeUnit;
                    SetStatus(RequirementStatus.Satisfied);
                    return;
                }
            }

            if (units.Count > 0) {
                UnitResource = units.First();
                SetStatus(RequirementStatus.Satisfied);
            } else {
                // The new soldier request runs at one priority level above this request. It is
                // built on every failed block, even when it is not queued.
                var newRequest = bot.GetArmyAgent().GetCreateSoldierRequest(Request, UnitProduct, request.GetPriority() + 1);
                // The soldier is queued only once per requirement, however often Block fails.
                if (!_queued) {
                    _queued = true;
                    bot.AddRequest(newRequest);
                }
                SetStatus(RequirementStatus.Waiting);
            }
        }

        /// <summary>
        /// Unblocks the unit requirement by opening the unit resource.
        /// </summary>
        /// <param name="bot">The bot performing the unblocking.</param>
        /// <param name="request">The request to unblock.</param>
        public override void Unblock(Bot bot, Request request) {
            // The unit is reopened but the reference is kept, so FillBag still hands it out.
            if (UnitResource != null) {
                UnitResource.Open();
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
        /// Consumes the specified request.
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
            if (UnitResource != null) {
                UnitResource.Open();
            }
        }

        /// <summary>
        /// Removes the unit requirement from the bot.
        /// </summary>
        /// <param name="bot">The bot.</param>
        /// <param name="request">The request to remove.</param>
        public override void Remove(Bot bot, Request request) {
        }

        /// <summary>
        /// Determines whether the requirement for a unit is required for the specified bot and request.
        /// </summary>
        /// <param name="bot">The bot.</param>
        /// <param name="request">The request.</param>
        /// <returns>True if the requirement for a unit is required; otherwise, false.</returns>
        public override bool Requires(Bot bot, Request request) {
            // Requires subscribes this requirement to any request that merges with the soldier
            // request it would create. That ties a produced unit back to this requirement.
            if (request.Mergable(bot.GetArmyAgent().GetCreateSoldierRequest(Request, UnitProduct, request.GetPriority() + 1))) {
                request.SubscribeRequiree(this);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Gets the position of the unit requirement.
        /// </summary>
        /// <returns>The position of the unit requirement.</returns>
        public Vector2 GetPosition() {
            return _position;
        }
    }
}

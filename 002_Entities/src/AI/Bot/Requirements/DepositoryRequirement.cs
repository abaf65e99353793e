/*
 * Picks a depository for a resource type. On Block it asks the resource agent for one and declines
 * if there is none. The depository is copied into the bag and, as a position, returned to
 * requirements nested under it. Unblock, Consume, Use and Return all drop it.
 */
using AI.Bot.Packets;
using AI.Bot.Packets.Bindings;
using Entities.Components;
using Supplies;
using UnityEngine;

namespace AI.Bot.Requirements
{
    public class DepositoryRequirement : Requirement, IPositionRequirement, IDepositoryRequirement
    {
        public EResourceType ResourceType;
        public Depository Depository;

        public DepositoryRequirement(EResourceType resourceType)
        {
            ResourceType = resourceType;
            RequirementType = RequirementType.Depository;
        }

        public override void FillBag(RequestBag bag)
        {
            // Copies the current choice as is, which is null before Block or after any release.
            bag.Depository = Depository;
        }

        public override void Block(Bot bot, Request request)
        {
            Depository = bot.GetResourceAgent().FindDepository(ResourceType);
            // A null result from the resource agent declines the requirement; any depository
            // satisfies it.
            SetStatus(Depository == null ? RequirementStatus.Declined : RequirementStatus.Satisfied);
        }

        public override void Unblock(Bot bot, Request request)
        {
            Depository = null;
        }

        public override void Consume(Bot bot, Request request)
        {
            Depository = null;
        }

        public override void Use(Bot bot, Request request)
        {
            Depository = null;
        }

        public override void Return(Bot bot, Request request)
        {
            Depository = null;
        }

        public override void Remove(Bot bot, Request request)
        {
        }

        public override bool Requires(Bot bot, Request request)
        {
            return false;
        }

        public Vector2 GetPosition()
        {
            // Returns the zero vector while no depository is chosen, so nested requirements get a
            // position even before Block.
            return Depository == null ? Vector2.zero : (Vector2) Depository.transform.position;
        }

        public Depository GetDepository()
        {
            return Depository;
        }
    }
}

/*
 * Makes a request wait until the tech tree allows its product. Block asks the player's tech tree
 * for unmet nodes. With none the requirement is satisfied; otherwise it waits and adds a
 * production request for each unmet node.
 */
using AI.Bot.Packets;
using Configuration.Product;

namespace AI.Bot.Requirements
{
	public class DependencyRequirement : Requirement
	{
		public Product Product;
		
		public DependencyRequirement(Product product)
		{
			Product = product;
			RequirementType = RequirementType.Dependency;
		}

		public override void FillBag(RequestBag bag)
		{
		}

		public override void Block(Bot bot, Request request)
		{
			// The list holds the nodes that still block the product for this player; an empty list
			// means the product is already available.
			var unmetNodes = bot.GetPlayer().TechTree.GetRequiredUnmetNodes(bot.GetPlayer(), Product);
			
			if (unmetNodes.Count == 0)
			{
				SetStatus(RequirementStatus.Satisfied);

				return;
			}
			
			SetStatus(RequirementStatus.Waiting);

			foreach (var node in unmetNodes)
			{
				// Each missing prerequisite gets its own production request, boosted by the
				// waiting request's priority, so for example a request with priority 5 raises
				// every such request by 5.
				var newRequest = bot.GetProductionAgent().GetRequestOnProduct(node.Product);
				newRequest.IncreasePriority(request.GetPriority());
				bot.AddRequest(newRequest);
			}
		}

		public override void Unblock(Bot bot, Request request)
		{
		}

		public override void Consume(Bot bot, Request request)
		{
		}

		public override void Use(Bot bot, Request request)
		{
		}

		public override void Return(Bot bot, Request request)
		{
		}

		public override void Remove(Bot bot, Request request)
		{
		}

		public override bool Requires(Bot bot, Request request)
		{
			return false;
		}
	}
}

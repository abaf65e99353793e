/*
 * Places a wood depository by asking the base agent for a wood depository spot instead of the
 * default search around a point.
 */
using AI.Bot.Packets;
using Configuration.Product;
using Entities.Buildings.Neutral;
using Maps;
using UnityEngine;

namespace AI.Bot.Requirements
{
	public class WoodDepositoryPlaceholderRequirement : BuildingPlaceholderRequirement
	{
		public WoodDepositoryPlaceholderRequirement(BuildingProduct buildingProduct) : base(buildingProduct)
		{
			RequirementType = RequirementType.Placement;
			BuildingProduct = buildingProduct;
		}

		protected override Node GetPlacementPosition(Bot bot)
		{
			// Only the product is passed, so Around plays no part in this search.
			return bot.GetBaseAgent().GetWoodDepositoryPosition(BuildingProduct);
		}
	}
}

/*
 * Places a gold depository by asking the base agent for a spot next to a given gold mine instead
 * of the default search around a point.
 */
using AI.Bot.Packets;
using Configuration.Product;
using Entities.Buildings.Neutral;
using Maps;
using UnityEngine;

namespace AI.Bot.Requirements
{
	public class GoldDepositoryPlaceholderRequirement : BuildingPlaceholderRequirement
	{
		public GoldMine GoldMine;
		
		public GoldDepositoryPlaceholderRequirement(BuildingProduct buildingProduct, GoldMine goldMine) : base(buildingProduct)
		{
			RequirementType = RequirementType.Placement;
			BuildingProduct = buildingProduct;
			GoldMine = goldMine;
		}

		protected override Node GetPlacementPosition(Bot bot)
		{
			// The gold mine passed at construction steers the search; the Around point is not
			// used.
			return bot.GetBaseAgent().GetGoldDepositoryPosition(GoldMine, BuildingProduct);
		}
	}
}

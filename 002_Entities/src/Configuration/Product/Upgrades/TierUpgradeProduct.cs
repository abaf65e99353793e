/*
 * Raises a tier. For a player it only sets the tier number. For an entity it starts and
 * immediately finishes the building's tier change, then updates the owner's tier.
 */
using Assemblies.Common.Enums;
using Entities;
using Entities.Components;
using Upgrades;
using Entities.Buildings;
using UnityEngine;

namespace Configuration.Product.Upgrades {
	[CreateAssetMenu (menuName = "Product/TierUpgrade")]
	public class TierUpgradeProduct : UpgradeProduct {

		public string Tier;
		public int Level;

		public override void Apply(Player player) {
			player.Tier = Level;
		}

		public override void Apply(Entity entity) {
			var building = entity.GetComponent<Building>();
			building.StartTier(Tier);
			building.FinishTier();
			if (entity.GetComponent<Loyal>() != null) {
				entity.GetComponent<Loyal>().Player.Tier = Level;
			}
		}
	}
}

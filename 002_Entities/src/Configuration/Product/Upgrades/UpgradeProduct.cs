/*
 * Base for upgrades researched through UpgradeManager components, recorded on the player and, for
 * local research, also on the producing entity.
 */
using System;
using Abilities.Spells;
using Entities;
using Entities.Components;
using Entities.Units;
using Modifiers;
using UnityEngine;

namespace Configuration.Product.Upgrades {
	public abstract class UpgradeProduct : Product {

		/// <summary>
		/// Research decides which UpgradeManager CanResearch consults: Local uses the entity's, and
		/// any other value uses the player's.
		/// </summary>
		public UpgradeResearch Research = UpgradeResearch.Global;
		public UpgradeApplication Application = UpgradeApplication.Global;

		public override ProductType GetProductType() {
			return ProductType.Upgrade;
		}

		protected global::Upgrades.UpgradeManager GetUpgradeManager(Player player, Entity entity) {
			return Research == UpgradeResearch.Local ? entity.GetComponent<global::Upgrades.UpgradeManager>() : player.GetComponent<global::Upgrades.UpgradeManager>();
		}

		protected virtual bool CanResearch(Player player, Entity entity) {
			// Research is blocked while the player is already producing this upgrade, or once it
			// has been researched.
			return !player.IsProductInProduction(this) && !GetUpgradeManager(player, entity).IsResearched(this);
		}

		public override Type GetTypeOfCreatedObjects() {
			return typeof (UpgradeProduct);
		}

		public override object Create(global::Entities.Components.Production production) {
			// The player's manager always records the research. Local research is also recorded on
			// the producing entity.
			production.GetComponent<Loyal>().Player.GetComponent<global::Upgrades.UpgradeManager>().ResearchUpgrade(this);
			if (Research == UpgradeResearch.Local) {
				production.GetComponent<global::Upgrades.UpgradeManager>().ResearchUpgrade(this);
			}
			return this;
		}

		public override bool IsProduced(Player player) {
			return player.GetComponent<global::Upgrades.UpgradeManager>().IsResearched(this);
		}

		public override bool IsProduced(Entity entity)
		{
			// A null entity counts as not produced instead of failing.
			if (entity == null) return false;
			return entity.GetComponent<global::Upgrades.UpgradeManager>().IsResearched(this);
		}

		public override bool CanProduce(Player player, Entity entity)
		{
			return CanResearch(player, entity);
		}

		public abstract void Apply(Entity entity);
		/// <summary>
		/// Does nothing by default; subclasses override it for player-wide effects.
		/// </summary>
		public virtual void Apply(Player player) {

		}

		public void OnValidate() {
			ID = name;
		}
	}

}

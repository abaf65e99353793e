/*
 * Describes a unit that can be bought or produced: it spawns a configured prefab for a player,
 * builds a prototype unit from its UnitConfig, and always reports itself as producible.
 * Production, Buy and Create(Player) all use the same spawning path, and the first two take the
 * player from the caller's Loyal component.
 */
using System;
using System.Linq;
using Assemblies.Common.Enums;
using System.Collections.Generic;
using Configuration.Entities;
using Entities;
using Entities.Buildings;
using Entities.Components;
using Entities.Components.Attack;
using Entities.Units;
using JetBrains.Annotations;
using UnityEngine;

namespace Configuration.Product {
	[CreateAssetMenu(menuName = "Product/Unit")]
	public class UnitProduct : Product, IBuyable, IProducable {
		public const string UnitCreatedNotification = "UnitProduct.UnitCreatedNotification";

		[SerializeField] public UnitConfig UnitConfig;

		[SerializeField] public GameObject Prefab;

		[SerializeField] private RenderedConfig _skin;

		/// <summary>
		/// Read from the prefab's Unit component, not from a spawned instance.
		/// </summary>
		public int Upkeep {
			get { return Prefab.GetComponent<Unit>().Upkeep; }
		}

		public override string Description {
			get {
				var rawDescription = base.Description;
				var attackTypes = UnitConfig.AttackMethods.SelectMany(m => m.AttackOn).ToList();
				// Attack types from every attack method are merged, de-duplicated, colored and
				// sorted, so methods attacking A and B plus one attacking A give "Can attack
				// <color=orange>A</color> and <color=orange>B</color> targets".
				var attentionTypes = attackTypes.Distinct().Select(l => string.Format("<color=orange>{0}</color>", l)).OrderBy(l => l).ToArray();
				if (!string.IsNullOrEmpty(rawDescription)) {
					rawDescription += "\n";
				}
				rawDescription += string.Format("Can attack {0} targets", string.Join(" and ", attentionTypes));
				return rawDescription;
			}
		}

		public override object Create(global::Entities.Components.Production production) {
			return Create(production.GetComponent<Loyal>().Player);
		}

		public object Buy(Entity entity) {
			return Create(entity.GetComponent<Loyal>().Player);
		}


		public Unit Create(Player player) {

			var unit = Instantiate(Prefab).GetComponent<Unit>();
			unit.gameObject.name = Label;
			// A null player leaves the prefab's own loyalty untouched.
			if (player != null) {
				unit.GetComponent<Loyal>().SetPlayer(player);
			}

			var movable = unit.GetComponent<Movable>();
			if (movable != null) {
				movable.SetDiscreteMask();
			}

			var animated = unit.GetComponent<Animated>();
			// The Spawn clip plays once, and only when the animation set defines it.
			if (animated != null && animated.GetClip("Spawn") != null) {
				animated.SetClip("Spawn", repeat: false);
			}

			return unit;
		}

		public override ProductType GetProductType() {
			return ProductType.Unit;
		}

		public override Type GetTypeOfCreatedObjects() {
			return typeof (Unit);
		}

		public override bool IsProduced(Player player) {
			return true;
		}

		public override bool IsProduced(Entity entity) {
			return true;
		}

		public override bool CanProduce(Player player, Entity entity) {
			return true;
		}

		/// <summary>
		/// Builds a unit from UnitConfig with no owner and copies this product's ID, label, icon
		/// and cost onto it, with the cost also used as the repair cost.
		/// </summary>
		public virtual Unit CreatePrefabPrototype(AssetData data) {
			Debug.Log(base.name);
			var prototype = UnitConfig.Create(null, data).GetComponent<Unit>();
			prototype.ID = ID;
			prototype.name = Label;
			prototype.Name = Label;
			prototype.Icon = IconConfig;
			prototype.RepairCost = Cost;
			if (_skin != null) {
				prototype.GetComponent<Animated>().SetRenderedConfig(_skin);
			}
			return prototype;
		}

		public override bool CanProduceMore() {
			return true;
		}

		/// <summary>
		/// Unity calls this when it validates the asset in the editor, which keeps ID equal to the
		/// asset name.
		/// </summary>
		public virtual void OnValidate() {
			ID = name;
		}
	}
}

/*
 * Applies permanent stat modifiers and ability activations to units and buildings that pass an
 * optional evaluator filter. Apply(Player) fans out to every entity loyal to the player.
 * Apply(Entity) activates the listed abilities and then dispatches by entity type to the unit or
 * building routine. Each routine checks every modifier field, applies the nonzero ones permanently
 * to the matching attribute, and sends a per-attribute message to the GameObject. A final
 * AttributeModified message follows when anything was flagged as modified, and DontRequireReceiver
 * means objects without handlers raise no error.
 */
using System.Collections.Generic;
using System.Linq;
using Abilities;
using Abilities.Spells;
using Entities;
using Entities.Attributes;
using Entities.Buildings;
using Entities.Components;
using Entities.Components.Attack;
using Entities.Components.Bars;
using Entities.Units;
using Fow;
using Modifiers;
using UnityEngine;

namespace Configuration.Product.Upgrades {
	[CreateAssetMenu(menuName = "Product/Generic Upgrade Product")]
	public class GenericUpgradeProduct : UpgradeProduct {

		/// <summary>
		/// When null, the upgrade applies to every entity it is given. Its Products list also feeds
		/// Description.
		/// </summary>
		public UpgradeEvaluator Evaluator;
		/// <summary>
		/// Only entries that implement IAbility are activated; other objects in the list are
		/// ignored.
		/// </summary>
		public List<Object> ActivateAbilities;

		/// <summary>
		/// Each modifier has an absolute and a relative part and is applied only when IsNonZero.
		/// </summary>
		[SerializeField] private AbsoluteRelativeFloat _armor;
		[SerializeField] private AbsoluteRelativeFloat _health;
		[SerializeField] private AbsoluteRelativeFloat _naturalHealthRegenPerMinue;
		[SerializeField] private AbsoluteRelativeFloat _energy;
		[SerializeField] private AbsoluteRelativeFloat _naturalEnergyRegenPerMinue;
		[SerializeField] private AbsoluteRelativeFloat _sight;
		[SerializeField] private AbsoluteRelativeFloat _movementSpeed;
		/// <summary>
		/// Each entry targets the attack methods its FilterMethods selects and can change attack
		/// speed, damage and scatter radius independently.
		/// </summary>
		[SerializeField] private List<AttackModifierFloat> _attack;

		public override string Description {
			get {
				if (Evaluator == null || Evaluator.Products.Count == 0) {
					return base.Description;
				}
				var rawDescription = base.Description;
				// Lists the affected product labels in alphabetical order, so products labelled
				// Knight and Archer give "Affects <color=orange>Archer</color>,
				// <color=orange>Knight</color>".
				var affectedEntities = Evaluator.Products.Select(p => string.Format("<color=orange>{0}</color>", p.Label)).OrderBy(l => l).ToArray();
				if (!string.IsNullOrEmpty(rawDescription)) {
					rawDescription += "\n";
				}
				rawDescription += string.Format("Affects {0}", string.Join(", ", affectedEntities));
				return rawDescription;
			}
		}

		public override void Apply(Entity entity) {
			// A missing evaluator means no filtering. Otherwise, entities rejected by Evaluate get
			// nothing, not even the ability activation.
			if (Evaluator == null || Evaluator.Evaluate(entity)) {

				foreach (var ability in ActivateAbilities) {
					if (ability is IAbility) {
						entity.GetComponent<AbilityCollector>().ActivateAbility(ability as IAbility);
					}
				}


				// The two type checks are independent, so an entity that is neither a Unit nor a
				// Building only receives the abilities.
				var unit = entity as Unit;
				if (unit != null) {
					ApplyModifierToUnit(unit);
				}
				var building = entity as Building;
				if (building != null) {
					ApplyModifierToBuilding(building);
				}
			}
		}

		public override void Apply(Player player) {
			// Delegates per entity, so the evaluator filter still applies to each loyal entity.
			foreach (var loyal in player.GetLoyals()) {
				Apply(loyal.GetEntity());
			}
		}

		private void ApplyModifierToUnit(Unit unit) {
			var modified = false;
			if (_armor.IsNonZero) {
				modified = true;
				unit.Armor.ApplyModifierPermanently(_armor);
				unit.gameObject.SendMessage("ArmorModified", this, SendMessageOptions.DontRequireReceiver);
			}
			if (_health.IsNonZero) {
				modified = true;
				unit.GetComponent<Healthy>().HealthAttribute.ApplyModifierPermanently(_health);
				var healthy = unit.GetComponent<Healthy>();
				// Besides the permanent modifier, current hitpoints change by the unmodified max
				// times Relative plus Absolute. For example, max 200, Relative 0.1 and Absolute 5
				// pass 25 to ChangeHitpoints. A zero or negative result changes nothing.
				var newValue = healthy.HealthAttribute.GetUnmodifiedMax() * _health.Relative + _health.Absolute;
				if (newValue > 0) healthy.ChangeHitpoints(Mathf.RoundToInt(newValue));
				unit.gameObject.SendMessage("HealthModified", this, SendMessageOptions.DontRequireReceiver);
			}
			if (_naturalHealthRegenPerMinue.IsNonZero) {
				modified = true;
				unit.GetComponent<Healthy>().SelfhealPerMinute.ApplyModifierPermanently(_naturalHealthRegenPerMinue);
				unit.gameObject.SendMessage("HealthModified", this, SendMessageOptions.DontRequireReceiver);
			}
			// Energy changes require a Magical component, and units without one skip both energy
			// blocks.
			if (_energy.IsNonZero && unit.GetComponent<Magical>() != null)
			{
				modified = true;
				unit.GetComponent<Magical>().EnergyAttribute.ApplyModifierPermanently(_energy);
				var energized = unit.GetComponent<Energized>();
				// Same rule as health: an unmodified max of 80 with Relative 0.25 and Absolute 0
				// passes 20 to ChangeValue.
				var newValue = energized.EnergyAttribute.GetUnmodifiedMax() * _energy.Relative + _energy.Absolute;
				if (newValue > 0) energized.EnergyAttribute.ChangeValue(Mathf.RoundToInt(newValue));
				unit.gameObject.SendMessage("EnergyModified", this, SendMessageOptions.DontRequireReceiver);
			}
			if (_naturalEnergyRegenPerMinue.IsNonZero && unit.GetComponent<Magical>() != null)
			{
				modified = true;
				unit.GetComponent<Magical>().ReplenishPerMinute.ApplyModifierPermanently(_naturalEnergyRegenPerMinue);
				unit.gameObject.SendMessage("EnergyModified", this, SendMessageOptions.DontRequireReceiver);
			}
			if (_sight.IsNonZero) {
				unit.GetComponent<FogOfWarUnit>().Sight.ApplyModifierPermanently(_sight);
				unit.gameObject.SendMessage("SightModified", this, SendMessageOptions.DontRequireReceiver);
			}
			if (_movementSpeed.IsNonZero) {
				modified = true;
				unit.GetComponent<Movable>().SpeedAttribute.ApplyModifierPermanently(_movementSpeed);
				unit.gameObject.SendMessage("SpeedModified", this, SendMessageOptions.DontRequireReceiver);
			}
			var attacker = unit.GetComponent<Attacker>();
			if (attacker != null) {
				foreach (var attackModifier in _attack) {
					if (attackModifier.AttackSpeed.IsNonZero) {
						// Active and inactive methods are fetched and filtered again for each
						// stat, so inactive methods receive the change too.
						var methods = attackModifier.FilterMethods(attacker.GetActiveAndInactiveAttackMethods().ToList());
						foreach (var attackMethod in methods) {
							modified = true;
							attackMethod.AttackSpeed.ApplyModifierPermanently(attackModifier.AttackSpeed);
							// The message goes out once for each affected method, not once per
							// modifier.
							unit.gameObject.SendMessage("AttackSpeedModified", this, SendMessageOptions.DontRequireReceiver);
						}
					}
					if (attackModifier.Damage.IsNonZero) {
						var methods = attackModifier.FilterMethods(attacker.GetActiveAndInactiveAttackMethods().ToList());
						foreach (var attackMethod in methods)
						{
							modified = true;
							attackMethod.Damage.ApplyModifierPermanently(attackModifier.Damage);
							unit.gameObject.SendMessage("DamageModified", this, SendMessageOptions.DontRequireReceiver);
						}
					}
					if (attackModifier.ScatterRadius.IsNonZero) {
						var methods = attackModifier.FilterMethods(attacker.GetActiveAndInactiveAttackMethods().ToList());
						foreach (var attackMethod in methods) {
							// Scatter only applies to methods that implement
							// IScatteringAttackMethod. Other filtered methods are left unchanged
							// and do not set the modified flag.
							var scatteringAttackMethod = attackMethod as IScatteringAttackMethod;
							if (scatteringAttackMethod != null) {
								modified = true;
								scatteringAttackMethod.GetScatterRange().ApplyModifierPermanently(attackModifier.ScatterRadius);
								unit.gameObject.SendMessage("ScatterRadiusModified", this, SendMessageOptions.DontRequireReceiver);
							}
						}
					}
				}
			}
			// AttributeModified is a summary message sent once, after all the per-attribute
			// messages.
			if (!modified) return;
			unit.gameObject.SendMessage("AttributeModified", this, SendMessageOptions.DontRequireReceiver);
		}

		private void ApplyModifierToBuilding(Building building) {
			// Buildings that are still under construction are skipped entirely.
			if (building is BuildingConstruction) {
				return;
			}
			var modified = false;
			// Mirrors the unit routine, but buildings receive no energy or movement speed changes.
			if (_armor.IsNonZero) {
				modified = true;
				building.Armor.ApplyModifierPermanently(_armor);
				building.gameObject.SendMessage("ArmorModified", this, SendMessageOptions.DontRequireReceiver);
			}
			if (_health.IsNonZero) {
				modified = true;
				building.GetComponent<Healthy>().HealthAttribute.ApplyModifierPermanently(_health);
				var healthy = building.GetComponent<Healthy>();
				var newValue = healthy.HealthAttribute.GetUnmodifiedMax() * _health.Relative + _health.Absolute;
				if (newValue > 0) healthy.ChangeHitpoints(Mathf.RoundToInt(newValue));
				building.gameObject.SendMessage("HealthModified", this, SendMessageOptions.DontRequireReceiver);
			}
			if (_naturalHealthRegenPerMinue.IsNonZero) {
				modified = true;
				building.GetComponent<Healthy>().SelfhealPerMinute.ApplyModifierPermanently(_naturalHealthRegenPerMinue);
				building.gameObject.SendMessage("HealthModified", this, SendMessageOptions.DontRequireReceiver);
			}
			if (_sight.IsNonZero) {
				building.GetComponent<FogOfWarUnit>().Sight.ApplyModifierPermanently(_sight);
				building.gameObject.SendMessage("SightModified", this, SendMessageOptions.DontRequireReceiver);
			}
			var attacker = building.GetComponent<Attacker>();
			// Buildings with an Attacker component get the same per-method attack modifiers as
			// units.
			if (attacker != null) {
				foreach (var attackModifier in _attack) {
					if (attackModifier.AttackSpeed.IsNonZero) {
						var methods = attackModifier.FilterMethods(attacker.GetActiveAndInactiveAttackMethods().ToList());
						foreach (var attackMethod in methods) {
							modified = true;
							attackMethod.AttackSpeed.ApplyModifierPermanently(attackModifier.AttackSpeed);
							building.gameObject.SendMessage("AttackSpeedModified", this, SendMessageOptions.DontRequireReceiver);
						}
					}
					if (attackModifier.Damage.IsNonZero) {
						var methods = attackModifier.FilterMethods(attacker.GetActiveAndInactiveAttackMethods().ToList());
						foreach (var attackMethod in methods)
						{
							modified = true;
							attackMethod.Damage.ApplyModifierPermanently(attackModifier.Damage);
							building.gameObject.SendMessage("DamageModified", this, SendMessageOptions.DontRequireReceiver);
						}
					}
					if (attackModifier.ScatterRadius.IsNonZero) {
						var methods = attackModifier.FilterMethods(attacker.GetActiveAndInactiveAttackMethods().ToList());
						foreach (var attackMethod in methods) {
							var scatteringAttackMethod = attackMethod as IScatteringAttackMethod;
							if (scatteringAttackMethod != null) {
								modified = true;
								scatteringAttackMethod.GetScatterRange().ApplyModifierPermanently(attackModifier.ScatterRadius);
								building.gameObject.SendMessage("ScatterRadiusModified", this, SendMessageOptions.DontRequireReceiver);
							}
						}
					}
				}
			}
			if (!modified) return;
			building.gameObject.SendMessage("AttributeModified", this, SendMessageOptions.DontRequireReceiver);
		}
	}
}

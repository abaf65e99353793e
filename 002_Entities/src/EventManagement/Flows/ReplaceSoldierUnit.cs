/*
 * Swaps one unit for another in place as an instant flow step. The old unit's owner and position
 * are read, and then the old unit is destroyed. Either a prepared ReplaceWith unit is activated at
 * that spot, or a new unit is built from Product and placed on the map, optionally forced up to
 * Level.
 */
using Entities.Components;
using Entities.Units;
using EventManagement.Data;
using UnityEngine;

namespace EventManagement.Flows {
	public class ReplaceSoldierUnit : FlowUnit {
		public Unit Unit;
		public UnitFlowData UnitData;
		public Configuration.Product.UnitProduct Product;
		public Unit ReplaceWith;
		public Player Player;
		public int Level;


		protected override void OnExecute() {
			// An explicit Player wins. Otherwise the owner is read from the Unit field as
			// assigned, before UnitData replaces it below, or from UnitData's unit when it is unset.
			Player player = this.Player;
			if (player == null) {
				player = (Unit != null ? Unit : UnitData.GetUnit()).GetComponent<Loyal>().Player;
			}

			if (UnitData != null) {
				Unit = UnitData.GetUnit();
			}

			// The position is captured before Destroy so that the replacement can take the same
			// spot.
			var position = Unit.transform.position;
			UnityEngine.Object.Destroy(Unit.gameObject);

			Unit unit;
			if (ReplaceWith != null) {
				unit = ReplaceWith;
				ReplaceWith.gameObject.SetActive(true);
				ReplaceWith.GetComponent<Movable>().Position = position;
				ReplaceWith.GetComponent<Loyal>().SetPlayer(player);
			} else {
				unit = (Unit)Product.Create(player);
				Maps.Map.Default.Place(unit, position);
			}

			// A Level of 0 or below, or a unit without Experienced, skips the level-up.
			if (unit != null && Level > 0 && unit.GetComponent<Experienced>() != null) {
				unit.GetComponent<Experienced>().ForceLevelUp(Level);
			}

			Started();
			Ended();
		}


		public override void Cleanup() {
		}


		public override bool IsDone() {
			return State == FlowUnitState.Done;
		}


		public override bool IsValid() {
			if (Unit == null && UnitData == null) {
				return false;
			}
			return base.IsValid() && ((UnitData != null || Unit != null) && (ReplaceWith != null || Product != null));
		}
	}
}

/*
 * Refers to one unit, either directly or through a product and a player. GetUnit resolves it
 * lazily. It returns the set unit first; failing that, the player's first loyal unit with the
 * product ID, which is then cached. With forceCreate it builds and places a new unit, and
 * otherwise it returns the product prefab's Unit. In the editor, OnValidate fills in the player,
 * and for heroes the product, from the set unit. Start hands TriggerControlEvent to the unit's
 * TriggerControl.
 */
using System.Linq;

using Configuration.Product;

using Entities.Components;
using Entities.Components.Control;
using Entities.Units;

using Maps;

using UnityEngine;

namespace EventManagement.Data
{
	public class UnitFlowData : MonoBehaviour
	{
		[SerializeField]
		private Unit _unit;

		[SerializeField]
		[HideInInspector]
		private Unit _unitPrefab;

		[SerializeField]
		private UnitProduct _unitProduct;

		[SerializeField]
		private Player _player;

		[SerializeField]
		public TriggerControlEvent TriggerControlEvent;

		public string UnitIdentifier
		{
			get { return _unit != null ? _unit.Uid : null; }
		}

		public UnitProduct UnitProduct
		{ 
			get
			{
				return _unitProduct;
			}
		}

		public Player Player
		{
			get { return _player; }
		}


		private void Start()
		{
			if (TriggerControlEvent != null)
			{
				// GetUnitOrNull does no lookup, so this wiring only happens for a unit set
				// directly or resolved before Start.
				var unit = GetUnitOrNull();
				var triggerControl = unit != null ? unit.GetComponent<TriggerControl>() : null;
				if (triggerControl != null)
				{
					triggerControl.OnTriggered = TriggerControlEvent;
				}
			}
		}

		private void OnValidate()
		{
			if (_unit == null)
				return;

			// The set unit must carry a Loyal component, or this line throws.
			_player = _unit.GetComponent<Loyal>().Player;

			if (_unit.GetComponent<Heroic>() && _player != null && _player.AllowdHeroes.Count > 0)
				_unitProduct = _player.AllowdHeroes.FirstOrDefault(hp => hp.ID == _unit.ID);
		}

		public Unit GetUnit(bool forceCreate = false)
		{
			if (_unit != null)
				return _unit;

			if (_unitProduct == null || _player == null)
				return null;

			// A match is stored in _unit, so later calls return it without searching.
			_unit = _player.GetLoyals<Unit>().FirstOrDefault(u => u.ID == _unitProduct.ID);
			if (_unit != null)
				return _unit;

			if (_unit == null && forceCreate)
			{
				_unit = _unitProduct.Create(_player);
				// The new unit is placed at the map origin.
				Map.Default.Place(_unit, Vector2.zero, true);
				return _unit;
			}

			// This prefab Unit is not a scene instance; callers such as BelowHpEvent compare
			// against the prefab to tell the two apart.
			return _unitProduct.Prefab.GetComponent<Unit>();
		}

		public void SetUnit(Unit unit)
		{
			_unit = unit;
		}
		
		public void SetUnitProduct(UnitProduct unitProduct)
		{
			_unitProduct = unitProduct;
		}

		public Unit GetUnitOrNull()
		{
			return _unit;
		}

		public void SetPlayer(Player newPlayer)
		{
			_player = newPlayer;
		}
	}
}

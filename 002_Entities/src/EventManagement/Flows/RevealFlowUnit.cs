/*
 * Uncovers fog around a point by creating a temporary object that carries a FogOfWarUnit with a
 * Sight of Radius. When Expires is zero or less, the step ends at once and the sight stays until
 * Cleanup. Otherwise a coroutine removes the sight after Expires seconds and then ends the step.
 */
using System.Collections;
using Entities.Attributes;
using Entities.Units;
using EventManagement.Data;
using Fow;
using UnityEngine;

namespace EventManagement.Flows {
	public class RevealFlowUnit : FlowUnit {

		[SerializeField]
		public int Radius;

		[SerializeField]
		public float Expires;
		[SerializeField]
		public FlowPlaceholder Placeholder;
		[SerializeField]
		public UnitFlowData UnitData;
		[SerializeField]
		public GameObject GameObject;


		private GameObject _sightObject;

		protected override void OnExecute() {
			_sightObject = new GameObject() { name = "FlowUnitSight" };

			// Later checks overwrite earlier ones, so a found unit beats GameObject, which beats
			// Placeholder; with none of them set, the object stays at the world origin.
			if (Placeholder != null) {
				_sightObject.transform.position = Placeholder.transform.position;
			}
			if (GameObject != null) {
				_sightObject.transform.position = GameObject.transform.position;
			}

			if (UnitData != null) {
				Unit unit = UnitData.GetUnitOrNull();
				if (unit != null) {
					_sightObject.transform.position = unit.transform.position;
				}
			}

			var fowUnit = FogOfWarUnit.AddTo(_sightObject, Maps.Layer.Ground, new Sight(Radius));
			fowUnit.Register();



			Started();

			if (Expires > 0)
				StartCoroutine(RemoveAfterExpires());
			else {
				Ended();
			}
		}


		private IEnumerator RemoveAfterExpires() {
			yield return new WaitForSeconds(Expires);

			if (_sightObject != null) {
				UnityEngine.Object.Destroy(_sightObject);
				_sightObject = null;
			}
			Ended();
		}


		public override void Cleanup() {
			if (_sightObject != null) {
				UnityEngine.Object.Destroy(_sightObject);
				_sightObject = null;
			}
		}


		/// <summary>
		/// This is true as soon as State leaves None, so it does not wait for the expiry coroutine.
		/// </summary>
		public override bool IsDone() {
			return State != FlowUnitState.None;
		}
	}
}

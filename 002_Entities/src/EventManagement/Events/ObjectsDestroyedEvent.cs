/*
 * Once a second, fires when every unit from UnitCollectionFlowData is null or dead. A filled
 * Objects list only logs an error on Awake.
 */
using System.Collections.Generic;
using System.Linq;

using EventManagement.Data;

using Entities;

using JetBrains.Annotations;

using UnityEngine;

namespace EventManagement.Events
{
	public class ObjectsDestroyedEvent : Event
	{
		public List<GameObject> Objects;
		public UnitCollectionFlowData UnitCollectionFlowData;

		private float _nextCheckTimestamp;

		private void Awake()
		{
			if (Objects != null && Objects.Count > 0)
				Debug.LogError("ObjectsDestroyedEvent - deprecated usage od Objects list. This will not work.");
		}

		private void Update()
		{
			if (Triggered)
				return;

			if (Time.time < _nextCheckTimestamp)
				return;

			_nextCheckTimestamp = Time.time + 1;

			if (UnitCollectionFlowData != null)
			{
                // All returns true on an empty list, so a collection with no units fires on the
                // first check.
                if(UnitCollectionFlowData.GetUnits().All(u => u == null || !u.IsAlive))
					TriggerUnityEvent();
			}
		}
	}
}

/*
 * Kills each listed entity that is non-null, alive and active by applying a large negative HP
 * change, then ends at once.
 */
using System.Collections.Generic;
using Assemblies.Common.Enums;
using Entities;
using Entities.Components;
using Services;
using UI;
using UnityEngine;
using UnityEngine.Serialization;
using Utils;

namespace EventManagement.Flows.Management
{
	public class KillEntityFlowUnit : FlowUnit
	{
		[SerializeField, FormerlySerializedAs("Entities")] private List<Entity> _entities = new  List<Entity>();

		protected override void OnExecute()
		{
			foreach (var entity in _entities)
			{
				if (entity != null && entity.IsAlive && entity.Active)
				{
					entity.ChangeHp(-100000);
				}	
			}

			Started();
			Ended();
		}

		public override void Cleanup()
		{
		}

		public override bool IsDone()
		{
			// Reports done in every state except Processing, including before it runs.
			return State != FlowUnitState.Processing;
		}

		public override bool IsValid()
		{
			// Valid once at least one entry exists; null entries are allowed and are skipped at
			// run time.
			if (_entities == null || _entities.Count == 0)
			{
				return false;
			}
			
			return _entities.Count > 0;
		}
	}
}

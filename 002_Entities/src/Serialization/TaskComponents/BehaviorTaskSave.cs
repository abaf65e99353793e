using System.Collections.Generic;
using Abilities.Response;
using AI;
using AI.Behaviors;
using Entities.Buildings;
using Entities.Components.Control;
using JetBrains.Annotations;
using Maps;
using UnityEngine;

namespace Serialization.TaskComponents
{
	/// <summary>
	///   <para>Save for a behaviortask containing the identifier of the used behavior as a string as well as the parameterbag.</para>
	/// </summary>
	public class BehaviorTaskSave : IStorable
	{
		/// <summary>
		///   <para>The unique identifier of the command.</para>
		/// </summary>
		[Store]
		[UsedImplicitly]
		public string Identifier;

		/// <summary>
		///   <para>The behavior of the command as a string identifier of the behavior.</para>
		/// </summary>
		[Store]
		[UsedImplicitly]
		public string BehaviorIdentifier;

		/// <summary>
		///   <para>The parameter bag of the command, containing information about behavior related objects.</para>
		/// </summary>
		[Store]
		[UsedImplicitly]
		public ParameterBagSave ParameterBag;

		/// <summary>
		///   <para>Initializes a new instance of the BehaviorTaskSave for json deserialization.</para>
		/// </summary>
		public BehaviorTaskSave()
		{
		}

		/// <summary>
		///   <para>Initializes a new instance of the BehaviorTask with the specified behavior task.</para>
		/// </summary>
		/// <param name="behaviorTask"><para>The behavior task to initalize the new instance of BehaviorTask with.</para></param>
		public BehaviorTaskSave(BehaviorTask behaviorTask)
		{
			// The behavior is saved by name and resolved again through the commanded component on
			// load, so renaming a behavior leaves older saves unable to restore the task.
			Identifier = behaviorTask.Uid;
			BehaviorIdentifier = behaviorTask.Behavior.Name;
			// A task without a parameter bag saves null here, and restoring it gives a task with a
			// null bag.
			ParameterBag = behaviorTask.ParameterBag != null ? new ParameterBagSave(behaviorTask.ParameterBag) : null;
		}

		/// <summary>
		///   <para>Called on entity load, creates a behavior task and set its parameter bag.</para>
		/// </summary>
		/// <returns>
		///   <para>The invocation.</para>
		/// </returns>
		/// <param name="commanded">The commanded component of the commanded on which this task will be performed.</param>
		/// <param name="map">The map to be used while creating a shadow builing, if a base is to be built.</param>
		/// <param name="otherEntities">Additional entities to be used while initializing the behavior task</param>
		public BehaviorTask OnAwakeRecreateTask(Commanded commanded, Map map, IEnumerable<Entities.Entity> otherEntities)
		{
			// A missing behavior drops just this task with a warning and returns null, so callers
			// have to skip null results.
			ABehavior behavior = commanded.GetBehavior(BehaviorIdentifier);
			if (behavior == null)
			{
				Debug.LogWarningFormat("BehaviorTaskSave - behavior '{0}' not found, will not restore to commanded '{1}'.", new object[]
				{
					BehaviorIdentifier,
					commanded
				});
				return null;
			}
			ParameterBag parameterBag = (this.ParameterBag != null) ? this.ParameterBag.OnAwakeRecreateParameterBag(map, otherEntities) : null;
			// A shadow is rebuilt only when the bag has a shadow id and also resolves to a
			// building product; a product id that no longer loads leaves no shadow.
			if (parameterBag != null && !string.IsNullOrEmpty(parameterBag.BuildingShadowId) && parameterBag.GetProduct<Configuration.Product.BuildingProduct>() != null)
			{
				BuildingShadow buildingShadow = BuildingShadow.Create(parameterBag.GetProduct<Configuration.Product.BuildingProduct>(), parameterBag.Direction);
				buildingShadow.transform.position = (Vector3)parameterBag.Position;
				// The shadow gets back its saved uid so whatever refers to it by BuildingShadowId
				// still finds it after loading.
				buildingShadow.Uid = parameterBag.BuildingShadowId;
			}
			BehaviorTask behaviorTask = new BehaviorTask(this.Identifier, behavior, parameterBag);
			return behaviorTask;
		}

		/// <summary>
		/// Deserialization callback.
		/// </summary>
		public void OnDeserialized()
		{
		}
	}
}

using Abilities.Response;
using Entities.Components;
using JetBrains.Annotations;
using Services;
using UnityEngine;


namespace Serialization.TaskComponents
{
	/// <summary>
	///   <para>Save for a productiontask.</para>
	/// </summary>
	public class ProductionTaskSave : IStorable
	{
		/// <summary>
		///   <para>The unique identifier of the command.</para>
		/// </summary>
		[Store]
		[UsedImplicitly]
		public string Identifier;

		/// <summary>
		///   <para>The product uid as a string.</para>
		/// </summary>
		[Store]
		[UsedImplicitly]
		public string ProductIdentifier;

		/// <summary>
		///   <para>The production progress (between 0 and 1).</para>
		/// </summary>
		[Store]
		[UsedImplicitly]
		public float ProductionProgress;

		/// <summary>
		///   <para>Initializes a new instance of the ProductionTaskSave for json deserialization.</para>
		/// </summary>
		public ProductionTaskSave()
		{
		}

		/// <summary>
		///   <para>Initializes a new instance of the ProductionTaskSave with the specified productiontask.</para>
		/// </summary>
		/// <param name="productionTask">The productiontask to initialize the new instance with.</param>
		public ProductionTaskSave(ProductionTask productionTask)
		{
			Identifier = productionTask.Uid;
			// Only the product id and the progress are saved, and the product is loaded again by
			// id.
			ProductIdentifier = productionTask.Product.ID;
			ProductionProgress = productionTask.Progress;
		}

		/// <summary>
		///   <para>Creates a new ProductionTask for the production queue, or output a warning if the product is not loadable.</para>
		/// </summary>
		/// <param name="production">The production component of the actor on which this should be performed.</param>
		public void OnAwakeQueueTask(Production production)
		{
			// An id that does not load skips this one entry with an error log; the rest of the
			// queue is still restored.
			var product = ZallaraGameAssetProvider.Default.GetProductWithIdentifier(ProductIdentifier);
			if (product == null) {
				Debug.LogErrorFormat(
					"ProductionTaskSave - product '{0}' not found, will not restore to production.", 
					ProductIdentifier);
				return;
			}
			var productionTask = new ProductionTask(
				this.Identifier, 
				product, 
				ProductionProgress);
			// The saved uid and progress are passed back in, so a half-finished job continues
			// where it stopped instead of starting over.
			production.QueueTask(productionTask, false);
		}

		/// <summary>
		/// Deserialization callback.
		/// </summary>
		public void OnDeserialized()
		{
		}
	}
}

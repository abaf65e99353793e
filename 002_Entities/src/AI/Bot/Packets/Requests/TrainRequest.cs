/*
 * Base for unit training. The constructor asks for a production able to make the unit, for its
 * cost and for population equal to the prefab's Unit upkeep. OnPerform needs a production in the
 * bag, queues a ProductionTask for the unit and keeps its Uid. When the matching task ends, its
 * Finished flag picks Finish or Fail.
 */
using System;
using AI.Bot.Requirements;
using Abilities.Response;
using Configuration.Product;
using Entities.Units;
using Services;

namespace AI.Bot.Packets.Requests
{
	public abstract class TrainRequest : ProductionRequest
	{
		private readonly UnitProduct _unitProduct;
		private string _taskUid;

		public TrainRequest(Bot bot, UnitProduct unitProduct, int priority = 0) : base(bot, unitProduct, priority)
		{
			_unitProduct = unitProduct;
			
			Requirement.AddRequirement(new ProductionRequirement(_unitProduct));
			Requirement.AddRequirement(new ResourceRequirement(_unitProduct.Cost));
			// The population need is read from the Unit component on the product's prefab, so the
			// prefab must carry one.
			Requirement.AddRequirement(new PopulationRequirement(unitProduct.Prefab.GetComponent<Unit>().Upkeep));
		}

		~TrainRequest()
		{
			NotificationCenter.Default.RemoveObserver(OnTaskEnded, "Task.EndedNotification");
		}

		private void OnTaskEnded(Notification notification)
		{
			// Ignores every notification except the one for the production task queued by this
			// request.
			if (!(notification.Sender is ProductionTask task) || task.Uid != _taskUid) return;

			NotificationCenter.Default.RemoveObserver(OnTaskEnded, "Task.EndedNotification");

			if (task.Finished)
			{
				Finish();
			}
			else
			{
				Fail();
			}
		}

		public override void OnPerform()
		{
			// Without a production from the ProductionRequirement the request throws rather than
			// queueing.
			if (RequestBag.Production == null)
			{
				throw new Exception("Production needs to be provided.");
			}
			
			// Subscribes before queueing so the task's end notification is caught.
			NotificationCenter.Default.AddObserver(OnTaskEnded, "Task.EndedNotification");

			var task = new ProductionTask(_unitProduct);
			_taskUid = task.Uid;

			RequestBag.Production.QueueTask(task, false);
		}

		public override void Update()
		{
		}

		protected override void OnFinish()
		{
		}

		protected override void OnFail()
		{
		}
	}
}

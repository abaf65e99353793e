/*
 * Researches an upgrade at a production building. The constructor asks for a production that can
 * make the upgrade and for its cost. OnPerform takes the production from the bag, queues a
 * ProductionTask for the product and records the task's Uid. When the matching task ends, its
 * Finished flag decides between Finish and Fail.
 */
using System;
using AI.Bot.Requirements;
using Abilities.Response;
using Configuration.Product.Upgrades;
using Services;

namespace AI.Bot.Packets.Requests
{
	public class ResearchRequest : ProductionRequest
	{
		private string _taskUid;

		public ResearchRequest(Bot bot, UpgradeProduct upgradeProduct, int priority = 0) : base(bot, upgradeProduct, priority)
		{
			Requirement.AddRequirement(new ProductionRequirement(upgradeProduct));
			Requirement.AddRequirement(new ResourceRequirement(upgradeProduct.Cost));
		}

		~ResearchRequest()
		{
			NotificationCenter.Default.RemoveObserver(OnTaskEnded, "Task.EndedNotification");
		}

		private void OnTaskEnded(Notification notification)
		{
			// Only production tasks are considered here, and only the one whose Uid was stored in
			// OnPerform.
			if (!(notification.Sender is ProductionTask task) || task.Uid != _taskUid) return;

			NotificationCenter.Default.RemoveObserver(OnTaskEnded, "Task.EndedNotification");

			// A task that ended without being marked finished fails the request.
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
			// The ProductionRequirement is expected to have put a production in the bag; without
			// it the request throws before subscribing.
			if (RequestBag.Production == null)
			{
				throw new Exception("Production needs to be provided.");
			}

			NotificationCenter.Default.AddObserver(OnTaskEnded, "Task.EndedNotification");

			var task = new ProductionTask(GetProduct());
			_taskUid = task.Uid;

			RequestBag.Production.QueueTask(task, false);
		}

		public override void Update()
		{
		}

		public override bool NeedRequirees()
		{
			return false;
		}

		protected override void OnFinish()
		{
		}

		protected override void OnFail()
		{
		}
	}
}

/*
 * Queues an upgrade on a production building chosen by the caller rather than taken from the bag.
 * The constructor asks for the upgrade's cost and for that production to be free. OnPerform queues
 * a ProductionTask for the product there and keeps its Uid. When the matching task ends, Finished
 * decides between Finish and Fail.
 */
using AI.Bot.Requirements;
using Abilities.Response;
using Configuration.Product.Upgrades;
using Entities.Components;
using Services;

namespace AI.Bot.Packets.Requests
{
	public class UpgradeTierRequest : ProductionRequest
	{
		private string _taskUid;
		/// <summary>
		/// The production fixed at construction; both the non-busy check and the queued task use
		/// it.
		/// </summary>
		private Production _production;

		public UpgradeTierRequest(Bot bot, Production production, UpgradeProduct upgradeProduct, int priority = 0) : base(bot, upgradeProduct, priority)
		{
			_production = production;
			
			Requirement.AddRequirement(new ResourceRequirement(upgradeProduct.Cost));
			// Ties the request to this one production being free instead of searching for any
			// production.
			Requirement.AddRequirement(new NonBusyProductionRequirement(Product, _production));
		}

		~UpgradeTierRequest()
		{
			NotificationCenter.Default.RemoveObserver(OnTaskEnded, "Task.EndedNotification");
		}

		private void OnTaskEnded(Notification notification)
		{
			// Handles only the end of the production task queued by this request.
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
			// Subscribes before queueing; unlike the other production requests, nothing here
			// checks the bag because the production was supplied up front.
			NotificationCenter.Default.AddObserver(OnTaskEnded, "Task.EndedNotification");

			var task = new ProductionTask(GetProduct());
			_taskUid = task.Uid;
			
			_production.QueueTask(task, false);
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

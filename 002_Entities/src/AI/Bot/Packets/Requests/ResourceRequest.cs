/*
 * Shared base for resource-gathering requests, marked cyclic in its constructor. Each subclass
 * prepares ResourceRequestTask and names the component that receives it. OnPerform then subscribes
 * to task-ended notifications, stores the task's Uid and queues the task. When that task ends, a
 * Success reason finishes the request and any other reason fails it.
 */
using AI.Bot.Agents;
using AI.Bot.Requirements;
using AI.Behaviors;
using Abilities.Response;
using Services;
using Supplies;

namespace AI.Bot.Packets.Requests
{
	public abstract class ResourceRequest : Request
	{
		/// <summary>
		/// Must be set by the subclass before base OnPerform is called; it is dereferenced there
		/// for its Uid.
		/// </summary>
		protected BehaviorTask ResourceRequestTask;
		private string _taskUid;

		/// <summary>
		/// Drives the icon index choice in GetIconIndex.
		/// </summary>
		public abstract EResourceType GetResourceType();

		/// <summary>
		/// Returns the component the extraction task is queued on.
		/// </summary>
		protected abstract ITasked<BehaviorTask> GetTasked();

		public ResourceRequest(Bot bot, int priority = 0) : base(bot, priority)
		{
			Finitness = RequestFinitness.Cyclic;
		}

		~ResourceRequest()
		{
			NotificationCenter.Default.RemoveObserver(OnTaskEnded, "Task.EndedNotification");
		}

		private void OnTaskEnded(Notification notification)
		{
			if (!(notification.Sender is BehaviorTask task) || task.Uid != _taskUid) return;

			NotificationCenter.Default.RemoveObserver(OnTaskEnded, "Task.EndedNotification");

			if (task.Behavior.DeactivationReason == AI.Control.DeactivationReason.Success)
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
			NotificationCenter.Default.AddObserver(OnTaskEnded, "Task.EndedNotification");
			// Reads ResourceRequestTask, which the subclass built just before calling this method.
			_taskUid = ResourceRequestTask.Uid;
			GetTasked().QueueTask(ResourceRequestTask, true);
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

		public override int GetIconIndex()
		{
			// Gold maps to 2, wood to 1, and population as well as any other type to 0.
			switch (GetResourceType())
			{
				case EResourceType.Gold:
					return 2;
				case EResourceType.Wood:
					return 1;
				case EResourceType.Population:
					return 0;
				default:
					return 0;
			}
		}

		public override Agent GetAgent()
		{
			return Bot.GetComponent<ResourceAgent>();
		}

		public override bool Compare(RequestBag bag)
		{
			// By default any bag with the same resource type matches; subclasses can narrow this.
			return bag.ResourceType == GetRequestBag().ResourceType;
		}
	}
}

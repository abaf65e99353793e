/*
 * Sends a worker to repair a building. The building goes into the request bag. The constructor
 * asks for a fixed InGameResources(50, 50) and, under that, a worker near the building's position.
 * OnPerform queues a repair behavior on the worker aimed at the building and waits for the
 * task-ended notification. A Success reason finishes the request; any other reason fails it.
 */
using System;
using Abilities.Response;
using AI.Bot.Agents;
using AI.Bot.Packets.Bindings;
using AI.Bot.Requirements;
using AI.Behaviors;
using Economy;
using Entities.Components.Control;
using Services;
using UnityEngine;

namespace AI.Bot.Packets.Requests
{
	public class RepairRequest : Request
	{
		private string _taskUid;

		public RepairRequest(Bot bot, BuildingResource building, int priority = 0) : base(bot, priority)
		{
			RequestBag.Building = building;
			
			// The worker requirement is nested under the resource requirement, so a worker is only
			// sought once the resources are covered.
			var resources = new ResourceRequirement(new InGameResources(50, 50));
			Requirement.AddRequirement(resources);
			// The position is read from the building's transform once, here, so the worker search
			// uses where the building stood when the request was made.
			resources.AddRequirement(new WorkerRequirement(this, new PositionMediator(RequestBag.Building.Value.transform.position)));
		}

		private void OnTaskEnded(Notification notification)
		{
			// Every task's end is broadcast; only the repair task queued by this request, matched
			// by Uid, is handled.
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

		/// <summary>
		/// Needs a worker in the bag from the WorkerRequirement; the observer is added before
		/// queueing so the end of the task cannot slip past.
		/// </summary>
		public override void OnPerform()
		{
			if (RequestBag.Worker == null)
			{
				throw new Exception("Worker needs to be provided.");
			}
			
			NotificationCenter.Default.AddObserver(OnTaskEnded, "Task.EndedNotification");
			
			var repairBehavior = new BehaviorTask(RequestBag.Worker.Value.GetComponent<Commanded>().GetBehavior(typeof(RepairBehavior)), GetParameterBag());
			_taskUid = repairBehavior.Uid;

			RequestBag.Worker.Value.GetComponent<Commanded>().QueueTask(repairBehavior, true);
		}

		public override void Update()
		{
		}

		public ParameterBag GetParameterBag()
		{
			return new ParameterBag
			{
				TargetObject = RequestBag.Building.Value
			};
		}

		public override int GetIconIndex()
		{
			return 6;
		}

		public override bool NeedRequirees()
		{
			return false;
		}

		public override Agent GetAgent()
		{
			return Bot.GetComponent<WorkerAgent>();
		}

		public override bool Compare(RequestBag bag)
		{
			// Matches only when the bag names a building and it is the same one as this request's,
			// so a bag with no building never matches.
			return bag.Building != null && bag.Building == GetRequestBag().Building;
		}

		protected override void OnFinish()
		{
		}

		protected override void OnFail()
		{
		}
	}
}

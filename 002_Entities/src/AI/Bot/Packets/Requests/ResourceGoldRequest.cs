/*
 * Gets a worker to mine a specific gold mine. The mine's Extractive component goes into the bag. A
 * worker is required near the mine's position. OnPerform builds the gold extraction task and
 * passes it to ResourceRequest, which queues it and tracks its end.
 */
using Abilities.Response;
using AI.Bot.Packets.Bindings;
using AI.Bot.Requirements;
using AI.Behaviors;
using AI.Behaviors.ExtractResource;
using Entities.Components.Control;
using Supplies;

namespace AI.Bot.Packets.Requests
{
	public class ResourceGoldRequest : ResourceRequest
	{
		public ResourceGoldRequest(Bot bot, GoldMineResource goldMine, int priority = 0) : base(bot, priority)
		{
			// Stored before any requirement runs, so OnPerform and Compare can both read it.
			RequestBag.Extractive = goldMine.Value.GetComponent<Extractive>();
			Requirement.AddRequirement(new WorkerRequirement(this, new PositionMediator(goldMine.Value.transform.position)));
		}

		public override EResourceType GetResourceType()
		{
			return EResourceType.Gold;
		}

		public override void OnPerform()
		{
			// The task must be built before base.OnPerform runs, because the base class reads
			// ResourceRequestTask to queue it and to take its Uid.
			var extractBehavior = RequestBag.Worker.Value.GetComponent<Commanded>().GetBehavior(typeof(ExtractGoldBehavior));
			ResourceRequestTask = new BehaviorTask(extractBehavior, new ParameterBag {Extractive = RequestBag.Extractive});
			base.OnPerform();
		}

		protected override ITasked<BehaviorTask> GetTasked()
		{
			return RequestBag.Worker.Value.GetComponent<Commanded>();
		}

		public override bool NeedRequirees()
		{
			return false;
		}

		public override bool Compare(RequestBag bag)
		{
			// Gold requests match on both resource type and mine, so workers on different mines
			// stay separate requests.
			return bag.ResourceType == GetRequestBag().ResourceType && bag.Extractive == GetRequestBag().Extractive;
		}
	}
}

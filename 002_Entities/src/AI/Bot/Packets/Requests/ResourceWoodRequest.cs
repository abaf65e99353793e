/*
 * Gets a worker to gather wood. The constructor marks the bag as wood and builds a tree rooted at
 * a wood depository requirement. Under that root it nests a worker and an extractive source, both
 * handed the depository. OnPerform builds the wood extraction task from the chosen extractive and
 * lets ResourceRequest queue and track it.
 */
using Abilities.Response;
using AI.Bot.Requirements;
using AI.Behaviors;
using AI.Behaviors.ExtractResource;
using Entities.Components.Control;
using Supplies;

namespace AI.Bot.Packets.Requests
{
	public class ResourceWoodRequest : ResourceRequest
	{
		public ResourceWoodRequest(Bot bot, int priority = 0) : base(bot, priority)
		{
			RequestBag.ResourceType = EResourceType.Wood;

			// The depository is the root, so the worker and extractive requirements beneath it are
			// only tried after a depository is found.
			var depository = new DepositoryRequirement(EResourceType.Wood);
			Requirement.AddRequirement(depository);
			depository.AddRequirement(new WorkerRequirement(this, depository));
			depository.AddRequirement(new ExtractiveRequirement(EResourceType.Wood, depository));
		}

		public override EResourceType GetResourceType()
		{
			return EResourceType.Wood;
		}

		public override bool NeedRequirees()
		{
			return false;
		}

		public override void OnPerform()
		{
			// The bag's Extractive comes from the ExtractiveRequirement; the task has to exist
			// before base.OnPerform reads it.
			var extractBehavior = RequestBag.Worker.Value.GetComponent<Commanded>().GetBehavior(typeof(ExtractWoodBehavior));
			ResourceRequestTask = new BehaviorTask(extractBehavior, new ParameterBag {Extractive = RequestBag.Extractive});
			base.OnPerform();
		}

		protected override ITasked<BehaviorTask> GetTasked()
		{
			return RequestBag.Worker.Value.GetComponent<Commanded>();
		}
	}
}

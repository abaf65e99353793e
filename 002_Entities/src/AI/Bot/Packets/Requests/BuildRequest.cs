/*
 * Turns a bot's wish for a building into a build order for a worker. Each constructor builds a
 * requirement tree: a placement requirement with a worker requirement nested under it, plus a
 * resource requirement for the product's cost. Once those requirements have filled the request bag
 * with a worker and a position, OnPerform queues a build behavior on that worker. It then listens
 * for task-ended notifications and calls Finish or Fail. The two depository subclasses swap in
 * placement requirements tied to a gold mine or to wood, add a tech-tree dependency and set
 * Interrupt to Never.
 */
using System;
using System.Linq;
using Abilities.Response;
using AI.Bot.Packets.Bindings;
using AI.Bot.Requirements;
using AI.Behaviors;
using Configuration.Product;
using Configuration.Product.Upgrades;
using Entities.Buildings.Neutral;
using Entities.Components;
using Entities.Components.Control;
using Entities.Units;
using Maps;
using Placeables;
using Services;
using UnityEngine;

namespace AI.Bot.Packets.Requests
{
	public class BuildRequest : ProductionRequest
	{
		/// <summary>
		/// Copied from the bag's Position when the request performs. It is then projected onto the
		/// map in GetParameterBag, so it is only meaningful after OnPerform.
		/// </summary>
		public Vector2 Destination;
		public BuildingProduct BuildingProduct;
		/// <summary>
		/// Uid of the queued build task; OnTaskEnded uses it to ignore notifications from every
		/// other task.
		/// </summary>
		private string _taskUid;

		public BuildRequest(Bot bot, BuildingProduct buildingProduct, int priority = 0) : base(bot, buildingProduct, priority)
		{
			BuildingProduct = buildingProduct;

			// The worker requirement hangs under the placeholder and receives it as its position
			// source, so a worker is only sought once a placement exists.
			var placeholder = new BuildingPlaceholderRequirement(BuildingProduct);
			this.Requirement.AddRequirement(placeholder);
			this.Requirement.AddRequirement(new ResourceRequirement(buildingProduct.Cost));
			placeholder.AddRequirement(new WorkerRequirement(this, placeholder));
		}

		/// <summary>
		/// Same tree as the other constructor, except the placement search is centred on the given
		/// point instead of the default zero vector.
		/// </summary>
		public BuildRequest(Bot bot, BuildingProduct buildingProduct, Vector2 around, int priority = 0) : base(bot, buildingProduct, priority)
		{
			BuildingProduct = buildingProduct;

			var placeholder = new BuildingPlaceholderRequirement(BuildingProduct, around);
			this.Requirement.AddRequirement(placeholder);
			this.Requirement.AddRequirement(new ResourceRequirement(buildingProduct.Cost));
			placeholder.AddRequirement(new WorkerRequirement(this, placeholder));
		}

		/// <summary>
		/// Adds no requirements and sets no product; each subclass calling this must build its own
		/// tree and set BuildingProduct.
		/// </summary>
		protected BuildRequest(Bot bot, int priority = 0) : base(bot, priority)
		{
		}

		~BuildRequest()
		{
			NotificationCenter.Default.RemoveObserver(OnTaskEnded, "Task.EndedNotification");
		}

		/// <summary>
		/// Expects the requirements to have already put a worker and a position in the bag; without
		/// a worker it throws instead of queueing.
		/// </summary>
		public override void OnPerform()
		{
			if (RequestBag.Worker == null)
			{
				throw new Exception("Worker needs to be provided.");
			}

			Destination = RequestBag.Position;

			// The observer is registered before the task is queued, so an end notification raised
			// while queueing is not missed.
			NotificationCenter.Default.AddObserver(OnTaskEnded, "Task.EndedNotification");

			var task = new BehaviorTask(RequestBag.Worker.Value.GetComponent<Commanded>().GetBehavior(typeof(BuildBehavior)), GetParameterBag());
			_taskUid = task.Uid;

			RequestBag.Worker.Value.GetComponent<Commanded>().QueueTask(task, true);
		}

		public override void Update()
		{
		}

		private void OnTaskEnded(Notification notification)
		{
			// Task-ended notifications are broadcast for every task, so only the BehaviorTask
			// whose Uid matches the stored one is handled.
			if (!(notification.Sender is BehaviorTask task) || task.Uid != _taskUid) return;

			NotificationCenter.Default.RemoveObserver(OnTaskEnded, "Task.EndedNotification");

			// The task's behavior records why it stopped; only a Success reason finishes the
			// request, and any other reason fails it.
			if (task.Behavior.DeactivationReason == AI.Control.DeactivationReason.Success)
			{
				Finish();
			}
			else
			{
				Fail();
			}
		}

		public ParameterBag GetParameterBag()
		{
			// Random.Range with int bounds excludes the upper bound, so any index from 0 to
			// Length-1 can be picked; the prefab must support at least one direction.
			var directions = BuildingProduct.Prefab.GetComponent<Animated>().RenderedConfig.SupportedDirections.ToArray();
			return new ParameterBag
			{
				Position = Map.Default.ProjectConfinedPosition(Destination, BuildingProduct.Prefab.GetComponent<GridConfined>().Size.GetSize()),
				Product = BuildingProduct,
				Direction = directions[UnityEngine.Random.Range(0, directions.Length)],
			};
		}

		/// <summary>
		/// Two build requests match when they build the same BuildingProduct. Because `as` also
		/// accepts subclasses, a wood depository request matches a plain build request for the same
		/// product.
		/// </summary>
		public override bool Compare(Request request)
		{
			var buildRequest = request as BuildRequest;
			return buildRequest != null && buildRequest.BuildingProduct == BuildingProduct;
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

	public class BuildGoldDepositoryRequest : BuildRequest
	{
		public GoldMine GoldMine;

		/// <summary>
		/// Uses the product-less base constructor, so Product, the bag's product and
		/// BuildingProduct are set here by hand before the tree is built.
		/// </summary>
		public BuildGoldDepositoryRequest(Bot bot, BuildingProduct product, GoldMine goldMine, int priority = 0) : base(bot, priority)
		{
			GoldMine = goldMine;
			Product = product;
			RequestBag.Product = product;

			Requirement.AddRequirement(new DependencyRequirement(product));

			Interrupt = RequestInterrupt.Never;

			BuildingProduct = product;

			var placeholder = new GoldDepositoryPlaceholderRequirement(BuildingProduct, goldMine);
			this.Requirement.AddRequirement(placeholder);
			this.Requirement.AddRequirement(new ResourceRequirement(product.Cost));
			placeholder.AddRequirement(new WorkerRequirement(this, placeholder));
		}

		/// <summary>
		/// Gold depository requests match by gold mine only, so a second request for the same mine
		/// counts as a duplicate even for another product.
		/// </summary>
		public override bool Compare(Request request)
		{
			var buildRequest = request as BuildGoldDepositoryRequest;
			return buildRequest != null && buildRequest.GoldMine == GoldMine;
		}
	}

	public class BuildWoodDepositoryRequest : BuildRequest
	{
		/// <summary>
		/// Same setup as the gold variant, but placement comes from the wood-depository search, and
		/// Compare is inherited from BuildRequest.
		/// </summary>
		public BuildWoodDepositoryRequest(Bot bot, BuildingProduct product, int priority = 0) : base(bot, priority)
		{
			Product = product;
			RequestBag.Product = product;

			Requirement.AddRequirement(new DependencyRequirement(product));

			Interrupt = RequestInterrupt.Never;

			BuildingProduct = product;

			var placeholder = new WoodDepositoryPlaceholderRequirement(BuildingProduct);
			this.Requirement.AddRequirement(placeholder);
			this.Requirement.AddRequirement(new ResourceRequirement(product.Cost));
			placeholder.AddRequirement(new WorkerRequirement(this, placeholder));
		}
	}
}

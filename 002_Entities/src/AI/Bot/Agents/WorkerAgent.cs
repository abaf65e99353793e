/*
 * Tracks the bot's workers and trains more to meet the worker requirements registered since the
 * last managing update. Distribute and Abandon add Worker components to WorkerCollection and
 * remove them. RegisterRequirement collects demands, and ManagingUpdate compares them with finite
 * workers and pending train requests, then clears them. Start must run first, because the default
 * worker product comes from the list it fills.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AI.Bot.Packets;
using AI.Bot.Packets.Bindings;
using AI.Bot.Packets.Requests;
using AI.Bot.Requirements;
using Configuration.Product;
using Entities.Components;
using UnityEngine;

namespace AI.Bot.Agents
{
	public class WorkerAgent : Agent
	{
		public readonly RequestableResourceCollection<Worker, WorkerResource> WorkerCollection =
			new RequestableResourceCollection<Worker, WorkerResource>();

		private readonly List<Configuration.Product.Product> _workerProducts      = new List<Configuration.Product.Product>();
		private readonly List<WorkerRequirement>              _workerRequirements = new List<WorkerRequirement>();

		public void Start()
		{
			_defineWorkerProducts();
		}

		/// <summary>
		/// Throws if the tech tree has no worker nodes, so a bot can never run without a worker
		/// product.
		/// </summary>
		private void _defineWorkerProducts()
		{
			foreach (var ID in Player.TechTree.GetNodes(Dependencies.DependencyTag.Worker))
			{
				_workerProducts.Add(ID.Product);
			}

			if (_workerProducts.Count == 0)
			{
				throw new Exception("This bot does not have any worker definitions");
			}
		}

		private UnitProduct _getDefaultWorkerProduct()
		{
			// The first worker node's product, cast with as, so a product that is not a
			// UnitProduct yields null.
			return _workerProducts.First() as UnitProduct;
		}

		public bool HasLazyPeasants()
		{
			return WorkerCollection.GetOpenForRequest().Any();
		}

		public bool AllowMoreWorkers()
		{
			// Stays true up to 20 workers, so a 21st can still be added.
			return WorkerCollection.Count(resource => true) <= 20;
		}

		public override void Clear()
		{
		}

		public void RegisterRequirement(WorkerRequirement requirement)
		{
			_workerRequirements.Add(requirement);
		}

		public override void ManagingUpdate()
		{
			// A priority-0 template used to look up matching pending requests.
			var nextWorkers = new TrainWorkerRequest(Bot, _getDefaultWorkerProduct(), 0);
			if (AllowMoreWorkers() && Bot.GetProductionAgent().GetRequests(nextWorkers).Count < 2)
			{
				var totalWorkersRequested =
					WorkerCollection.Count(resource => resource.IsFinite()) +
					Bot.GetProductionAgent().GetRequests(nextWorkers).Count;

				// With 5 requirements, 2 finite workers and 1 pending request, this gives 2. It is
				// clamped to at most 2 per update.
				var workersToTrain = Mathf.Clamp(_workerRequirements.Count - totalWorkersRequested, 0, 2);
				for (var o = 0; o < workersToTrain; o++)
				{
					Bot.AddRequest(new TrainWorkerRequest(Bot, _getDefaultWorkerProduct()));
				}
			}

			// Requirements must be registered again every cycle.
			_workerRequirements.Clear();
		}

		public List<WorkerResource> GetWorkersCandidates(int priority)
		{
			var suitable = WorkerCollection.GetOpenForRequest();
			if (suitable.Count() == 0)
			{
				// With no idle workers, falls back to interruptible ones whose task is less
				// important than priority minus 2.
				suitable = WorkerCollection.Where(workerRequest => workerRequest.CanBeInterrupted() && workerRequest.LessImportantThan(priority - 2)).ToList();
			}

			return suitable.ToList();
		}

		sealed public override bool Distribute(Loyal loyal)
		{
			var worker = loyal.GetComponent<Worker>();
			if (worker == null)
				return false;

			WorkerCollection.AddResource(worker);
			return true;
		}

		public override bool Abandon(Loyal loyal)
		{
			// Removes the worker but still reports false.
			WorkerCollection.RemoveResource(loyal.GetComponent<Worker>());
			return false;
		}
	}
}

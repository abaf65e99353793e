/*
 * Sends an army unit to hold a placeholder position. The constructor asks for a unit of the
 * placeholder's product at the placeholder's position. OnPerform queues an attack-move to that
 * position and finishes at once, without waiting for the task to end. It then tags the unit with
 * the placeholder and this request's priority. Matching against bags and other requests goes by
 * that placeholder.
 */
using System;
using Abilities.Response;
using AI.Bot.Agents;
using AI.Bot.Packets.Bindings;
using AI.Bot.Requirements;
using AI.Behaviors.Attack;
using Entities.Components.Control;

namespace AI.Bot.Packets.Requests
{
	public class GuardRequest : Request
	{
		public UnitPlaceholderResource UnitPlaceholder;

		public GuardRequest(Bot bot, UnitPlaceholderResource unitPlaceholder, int priority = 0) : base(bot, priority)
		{
			UnitPlaceholder = unitPlaceholder;

			// The unit requirement is given the request together with the product and position
			// read from the placeholder, so the placeholder must already hold a value.
			Requirement.AddRequirement(new UnitRequirement(this, UnitPlaceholder.Value.UnitProduct, UnitPlaceholder.Value.Position));
		}

		public override void OnPerform()
		{
			// The UnitRequirement is expected to have filled the bag's Unit; without one the
			// request throws.
			if (RequestBag.Unit == null)
			{
				throw new Exception("There is no unit provided.");
			}

			var task = new BehaviorTask(RequestBag.Unit.Value.GetComponent<Commanded>().GetBehavior(typeof(AttackMoveBehavior)), GetParameterBag());
			RequestBag.Unit.Value.GetComponent<Commanded>().QueueTask(task, true);

			// Finish is called right after queueing, so the request does not track whether the
			// attack-move succeeds.
			Finish();

			RequestBag.Unit.Placeholder = UnitPlaceholder;
			RequestBag.Unit.Priority = Priority;
		}

		public override void Update()
		{
		}

		public ParameterBag GetParameterBag()
		{
			return new ParameterBag
			{
				Position = UnitPlaceholder.Value.Position,
			};
		}

		public override int GetIconIndex()
		{
			return 3;
		}

		public override bool NeedRequirees()
		{
			return false;
		}

		public override Agent GetAgent()
		{
			return Bot.GetComponent<ArmyAgent>();
		}

		public override bool Compare(RequestBag bag)
		{
			// A bag matches when its placeholder is the very value held by this request's
			// placeholder resource.
			return bag.Placeholder == UnitPlaceholder.Value;
		}

		public override bool Compare(Request request)
		{
			if (request is GuardRequest gr)
			{
				// Two guard requests match only when they share the same placeholder resource
				// object.
				return gr.UnitPlaceholder == UnitPlaceholder;
			}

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

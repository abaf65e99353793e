/*
 * Groups selected units that received a move or attack-move order into formations, with one anchor
 * per movement-agent type and every anchor sent to one shared destination. Process filters the
 * batch of waiting tasks and fetches an anchor from the shared pool the first time each agent type
 * appears. It adds each unit's Movable to that anchor and writes the anchor's id into the task's
 * parameter bag. Once all tasks have been seen, each anchor is initialised as a square formation.
 */
using System;
using System.Collections.Generic;
using Abilities.Response;
using AI.Behaviors.Attack;
using AI.Behaviors.Move;
using Entities.Components;
using Pathfinding.Agents;
using Pathfinding.Formation;
using Pathfinding.Formation.FormationComposition;
using UnityEngine;

namespace Control
{
	internal class FormationProcessor : TaskProcessor<BehaviorTask>
	{
		private Dictionary<Type, FormationAnchor> _anchors = new Dictionary<Type, FormationAnchor>();


		public FormationProcessor()
		{
		}

		public override void Process(List<WaitingTask<BehaviorTask>> tasks)
		{
			// A lone order needs no formation, so batches of zero or one task are left untouched.
			if (tasks == null || tasks.Count <= 1)
			{
				return;
			}

			// The dictionary holds only this batch's anchors.
			_anchors.Clear();
			var destination = Vector2.zero;
			foreach (var waitingTask in tasks)
			{
				var task = waitingTask.Task;
				var tasked = waitingTask.Tasked;

				if (task == null || tasked == null)
				{
					continue;
				}

				if (task.Behavior.GetType() != typeof(MoveBehavior) &&
				    task.Behavior.GetType() != typeof(AttackMoveBehavior))
				{
					continue;
				}

				// The destination is the first non-zero target position seen. It is taken before
				// the unit filters below, so a task that is skipped later can still supply it.
				if (destination == Vector2.zero)
				{
					destination = task.ParameterBag.Position;
				}

				if (task.Behavior.GetCommanded().GetComponent<MovementAgent>() == null)
				{
					continue;
				}

				var selectable = task.Behavior.GetCommanded().GetComponent<Selectable>();
				if (selectable == null)
				{
					continue;
				}

				if (selectable.GetComponent<Loyal>() != null && !selectable.GetComponent<Loyal>().Player.Active)
				{
					continue;
				}

				if (!selectable.IsSelected())
				{
					continue;
				}

				var commandedType = task.Behavior.GetCommanded().GetComponent<MovementAgent>().GetType();
				if (!_anchors.ContainsKey(commandedType))
				{
					var anchor = FormationAnchorPool.Default.GetAnchor();
					_anchors.Add(commandedType, anchor);
					anchor.Destination = destination;
				}

				_anchors[commandedType].AddMovable(task.Behavior.GetCommanded().GetComponent<Movable>());
				task.ParameterBag.FormationAnchorUid = _anchors[commandedType].Uid;
			}

			foreach (var keyValuePair in _anchors)
			{
				keyValuePair.Value.Init<SquareFormation>(destination);
			}
		}
	}
}

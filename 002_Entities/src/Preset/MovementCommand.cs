/*
 * When the object starts, builds a move task aimed at the public Position and queues it on the
 * object's Commanded component.
 */
using AI;
using AI.Behaviors.Move;

namespace Preset {
using UnityEngine;

public class MovementCommand : MonoBehaviour {
	public Vector2 Position;

	public void Start() {
		var task = new Abilities.Response.BehaviorTask(GetComponent<Entities.Components.Control.Commanded>().GetBehavior<MoveBehavior>(), new ParameterBag { Position = this.Position });
		GetComponent<Entities.Components.Control.Commanded>().QueueTask(task, true);
	}
}
}

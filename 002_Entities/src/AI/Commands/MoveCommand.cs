/*
 * Drives an entity's MovementAgent either along a Route built from a MoveConfig or through a
 * FormationAnchor, and turns the agent's finish report into the command's deactivation. OnStart
 * prepares or obtains the agent and subscribes Finished to MovementFinished. OnDeactivated drops
 * that subscription, takes the movable out of the anchor's Purpose on Success or Fail, and stops
 * an agent still running.
 */
using UnityEngine;
using AI.Control;
using Assemblies.Common.Enums;
using Placeables.Components;
using Placeables;
using AI.Move;
using Linq = System.Linq.Enumerable;
using Maps;
using Control;
using Entities.Components;
using Map = Maps.Map;
using System.Collections.Generic;
using Entities;
using Entities.Buildings;
using AI.Behaviors;
using Lines = System.Linq.Enumerable;
using Pathfinding.Agents;
using Pathfinding;
using Assets.Scripts.AI.Move;
using Pathfinding.Formation;

namespace AI.Commands
{
    /// <summary>
    /// Moves an entity.
    /// </summary>
    public class MoveCommand : ACommand
    {
        public MovementAgent Agent;
        public MoveConfig MoveConfig;
        public Route Route;
        protected FormationAnchor Anchor;

        /// <summary>
        /// Route mode: the Route is built here, so OnStart takes the route branch and Anchor stays
        /// null.
        /// </summary>
        public MoveCommand(ABehavior behavior, MoveConfig config) : base(behavior)
        {
            MoveConfig = config;
            Route = new Route(config);
        }

        /// <summary>
        /// Anchor mode: Route stays null, so OnStart gets its agent from the anchor instead.
        /// </summary>
        public MoveCommand(ABehavior behavior, FormationAnchor anchor) : base(behavior)
        {
            Anchor = anchor;
        }

        //a helper propery to get a moveable component of whatever going on
        protected Movable Movable
        {
            // Looked up on every access rather than cached.
            get { return GetEntity().GetComponent<Movable>(); }
        }

        /// <summary>
        /// Handler for MovementFinished that maps the agent's success flag onto a Success or Fail
        /// deactivation.
        /// </summary>
        public void Finished(MovementAgent agent, bool success)
        {
            if (success) {
                Deactivate(DeactivationReason.Success);
            } else {
                Deactivate(DeactivationReason.Fail);
            }
        }

        protected override void OnStart()
        {
            if (Route != null) {
                Agent = Movable.GetComponent<MovementAgent>();

                // A config the entity's Base cannot satisfy fails the command before the agent is
                // initialised or activated.
                if (Route.MoveConfig.IsSatisfiable(Movable.GetComponent<Base>())) {
                    ((IRouteMovementAgent) Agent).Init(Route);
                    Agent.Activate();
                } else {
                    // The command ends without subscribing to the agent, which must not be
                    // null here.
                    Deactivate(DeactivationReason.Fail);
                    return;
                }
            }

            if (Anchor != null) {
                Agent = Anchor.Activate(Movable);
            }

            Agent.MovementFinished += Finished;
        }

        /// <summary>
        /// Avoid that behaviors cancel the move before units reach their final destination
        /// </summary>
        public override bool DelayDeactivation()
        {
            return false;
        }

        public override void Suspend()
        {
            if (Anchor != null) {
                // Registers the movable with the anchor's Purpose again; a later Success or Fail
                // deactivation removes it.
                Anchor.Purpose.Add(Movable);
            }
        }

        protected override void OnDeactivated(DeactivationReason reason)
        {
            Agent.MovementFinished -= Finished;

            // A forced stop halts the agent and returns early, so the movable is not removed from
            // the anchor's Purpose.
            if (reason == DeactivationReason.Forced) {
                Agent.Finish(false);
                return;
            }

            if (reason == DeactivationReason.Success || reason == DeactivationReason.Fail) {
                if (Anchor != null) {
                    Anchor.Purpose.Remove(Movable);
                }
            }

            // Every reason other than Forced reaches here, stopping the agent as failed unless it
            // already reports itself finished.
            if (!Agent.IsFinished()) {
                Agent.Finish(false);
            }
        }
    }
}

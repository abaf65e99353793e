using Entities.Components;
using System.Collections.Generic;
using UnityEngine;
using AI.Behaviors;


namespace AI.Commands
{
    /// <summary>
    /// Deposits collected Resources from Commanded (Component) to
    /// a Depository (Component) with help of a ResourceCollector (Component).
    /// </summary>
    public class DepositCommand : ACommand
    {
        /// <summary>
        /// Component to be targeted to be able to deposit
        /// the resources from commanded Collector
        /// </summary>
        private readonly Depository _depository;

        /// <summary>
        /// Component of the unit that was commanded to
        /// holding Resources we collected / should collect
        /// </summary>
        private readonly ResourceCollector _collector;

        /// <summary>
        /// Never read or written here.
        /// </summary>
        private float _time;

        /// <summary>
        /// The extractive position is ignored.
        /// </summary>
        public DepositCommand(ABehavior behavior, Vector3 extractivePosition, Depository depository) : base(behavior)
        {
            _depository = depository;
            _collector = RequireComponent<ResourceCollector>();
        }

        protected override void OnStart()
        {
            // Fetches the Depository from the same object that is already stored.
            var depository = _depository.GetComponent<Depository>();
            depository.Deposit(_collector);

            Deactivate(AI.Control.DeactivationReason.Success);
        }
    }
}

/*
 * Runs one AI player's decision loop: a priority-sorted list of requests whose requirements are
 * checked and claimed on each managing tick, with agent components doing the actual work.
 * ManagingUpdate recomputes Active, runs ProcessRequests, then updates each enabled agent.
 * ProcessRequests first drops requests that no longer have requirees, then blocks requirements for
 * the rest and uses, returns or releases them by status, handing satisfied requests to their
 * agent. While _processing is set, adds and removes are queued in side lists so the list being
 * enumerated is not changed, and they are applied when the pass ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AI.Bot.Agents;
using AI.Bot.Packets;
using AI.Bot.Requirements;
using Configuration.Product.Upgrades;
using Entities.Components;
using JetBrains.Annotations;
using UnityEngine;
using Services;

namespace AI.Bot {
	[RequireComponent( typeof(ProductionAgent), typeof(WorkerAgent), typeof(ResourceAgent) )]
	[RequireComponent( typeof(BaseAgent), typeof(HeroAgent), typeof(ArmyAgent) )]
	[RequireComponent( typeof(EvolutionAgent), typeof(SkirmishAgent) )]
	public class Bot : MonoBehaviour {
		/// <summary>
		/// Switches AddRequest and InternalRemoveRequest from editing _requests to queueing into
		/// _addRequests and _removeRequests.
		/// </summary>
		private bool _processing;

		public bool Active = true;

		public Action<Bot> initAction;

		public BotPlaceholders Placeholders = new BotPlaceholders();

		public List<UpgradeProduct> AllowdUpgrades = new List<UpgradeProduct>();

		private readonly List<Request> _requests = new List<Request>();

		private readonly List<Request> _removeRequests = new List<Request>();

		private readonly List<Request> _addRequests = new List<Request>();

		/// <summary>
		/// A fresh array on each access, in component order, which is also the order in which
		/// agents update and are offered loyals.
		/// </summary>
		public IEnumerable<Agent> Agents
		{
			get { return GetComponents<Agent>(); }
		}

		public void Start() {
			gameObject.SendMessage( "BotInitialized", SendMessageOptions.DontRequireReceiver );
			if( initAction != null ) {
				initAction( this );
			}
		}

		/// <summary>
		/// Editor hook: adds whichever agents are missing and turns SkirmishAgent off again on
		/// every validation.
		/// </summary>
		public void OnValidate() {
			_initializeAgents();
		}

		private void _initializeAgents() {
			if( GetComponent<ProductionAgent>() == null ) {
				gameObject.AddComponent<ProductionAgent>();
			}

			if( GetComponent<WorkerAgent>() == null ) {
				gameObject.AddComponent<WorkerAgent>();
			}

			if( GetComponent<ResourceAgent>() == null ) {
				gameObject.AddComponent<ResourceAgent>();
			}

			if( GetComponent<BaseAgent>() == null ) {
				gameObject.AddComponent<BaseAgent>();
			}

			if( GetComponent<HeroAgent>() == null ) {
				gameObject.AddComponent<HeroAgent>();
			}

			if( GetComponent<ArmyAgent>() == null ) {
				gameObject.AddComponent<ArmyAgent>();
			}

			if( GetComponent<EvolutionAgent>() == null ) {
				gameObject.AddComponent<EvolutionAgent>();
			}

			if( GetComponent<SkirmishAgent>() == null ) {
				gameObject.AddComponent<SkirmishAgent>();
			}

			gameObject.GetComponent<SkirmishAgent>().enabled = false;
		}

		public Player GetPlayer() {
			return GetComponent<Player>();
		}

		/// <summary>
		/// Requests already in Processing status are ignored, and duplicates are kept out of the
		/// bot's lists.
		/// </summary>
		public void AddRequest(Request request) {
			if( request.GetRequestStatus() == RequestStatus.Processing ) {
				return;
			}

			if( !_processing ) {
				if( !_requests.Contains( request ) ) {
					_requests.Add( request );
				}
			} else {
				if( !_addRequests.Contains( request ) ) {
					_addRequests.Add( request );
				}
			}

			request.GetAgent().AddRequest( request );

			if( !_processing ) {
				_sortRequests();
			}
		}

		public void RemoveRequest(Request request, bool keepInAgent = false) {
			InternalRemoveRequest( request );
			request.Remove();
		}

		/// <summary>
		/// keepInAgent leaves the agent's copy alone, which Perform and the deferred removal pass
		/// rely on.
		/// </summary>
		protected void InternalRemoveRequest(Request request, bool keepInAgent = false) {
			if( !_processing ) {
				_requests.Remove( request );
			} else {
				_removeRequests.Add( request );
			}

			if( !keepInAgent ) {
				request.GetAgent().RemoveRequest( request );
			}

			if( !_processing ) {
				_sortRequests();
			}
		}

		public IEnumerable<Request> GetRequests() {
			return _requests;
		}

		public IEnumerable<Request> GetRequests(string requestType) {
			return GetRequests().Where( request => request.GetRequestType() == requestType ).ToList();
		}

		/// <summary>
		/// Compares exact runtime types, so subclasses of T are excluded.
		/// </summary>
		public IEnumerable<Request> GetRequests<T>() {
			return GetRequests().Where( request => request.GetType() == typeof( T ) ).ToList();
		}

		/// <summary>
		/// Descending order: priorities 1, 5, 3 become 5, 3, 1. List.Sort is unstable, so requests
		/// of equal priority may swap places.
		/// </summary>
		private void _sortRequests() {
			_requests.Sort( ( x, y ) => y.GetPriority().CompareTo( x.GetPriority() ) );
		}

		public void RealtimeUpdate() {
			foreach( var agent in Agents ) {
				if( agent.enabled ) {
					agent.RealtimeUpdate();
				}
			}
		}

		/// <summary>
		/// Zero loyals make the bot inactive and skip both request processing and agent updates.
		/// </summary>
		public void ManagingUpdate() {
			Active = GetPlayer().GetLoyals().Count() > 0;
			if( !Active ) {
				return;
			}

			ProcessRequests();

			foreach( var agent in Agents ) {
				if( agent.enabled ) {
					agent.ManagingUpdate();
				}
			}
		}

		protected void ProcessRequests() {
			if( !Active ) {
				return;
			}

			ClearResources();

			_processing = true;
			int processedRequestsCount = 0;
			// The break fires once the count passes 25, so at most 26 requests are checked.
			int maximumProcessingLimit = 25;

			foreach( var request in _requests ) {
				CheckIfRequestRequired( request );
				processedRequestsCount++;

				if( processedRequestsCount > maximumProcessingLimit ) {
					break;
				}
			}

			// Removals from the first pass are applied with _processing off, so they leave
			// _requests before the second pass starts.
			int requestsToBeRemovedCount = _removeRequests.Count;
			_processing = false;
			_requestsToBeRemoved();
			_processing = true;

			processedRequestsCount = 0;
			foreach( var request in _requests ) {
				if( _removeRequests.Contains( request ) ) {
					continue;
				}

				ProcessRequest( request );
				processedRequestsCount++;

				// The budget shrinks by those removals: with 3 of them, the loop stops after 23
				// processed requests.
				if( processedRequestsCount > maximumProcessingLimit - requestsToBeRemovedCount ) {
					break;
				}
			}

			// Removals made by Perform are applied first, then additions deferred during either
			// pass.
			_processing = false;
			_requestsToBeRemoved();
			_requestsToBeAdded();
		}

		/// <summary>
		/// _processing is false here, so each call edits _requests rather than the list being
		/// enumerated. keepInAgent is true because each removal already dealt with the agent when
		/// it was queued.
		/// </summary>
		private void _requestsToBeRemoved() {
			foreach( var request in _removeRequests ) {
				InternalRemoveRequest( request, true );
			}

			_removeRequests.Clear();
		}

		private void _requestsToBeAdded() {
			foreach( var request in _addRequests ) {
				AddRequest( request );
			}

			_addRequests.Clear();
		}

		/// <summary>
		/// Rebuilds the requirees from every queued request's requirement, including its own. If
		/// none are found, the request is removed, and that removal is deferred during a pass.
		/// </summary>
		public void CheckIfRequestRequired(Request requiredRequest) {
			if( !requiredRequest.NeedRequirees() ) {
				return;
			}

			requiredRequest.ClearRequirees();
			foreach( var request in _requests ) {
				request.Requirement.RequiresAll( this, requiredRequest );
			}

			if( !requiredRequest.HasRequirees() ) {
				InternalRemoveRequest( requiredRequest );
			}
		}

		/// <summary>
		/// Satisfied requests use their requirements and are performed, declined ones return them,
		/// and waiting ones release the block and stay queued.
		/// </summary>
		public void ProcessRequest(Request request) {
			BlockRequirements( request );

			switch( request.Requirement.GetStatus() ) {
				case RequirementStatus.Satisfied:
					UseRequirements( request );
					Perform( request );
					break;
				case RequirementStatus.Declined:
					RequestFailed( request );
					break;
				case RequirementStatus.Waiting:
					UnblockRequirements( request );
					break;
			}
		}

		public WorkerAgent GetWorkerAgent() {
			return GetComponent<WorkerAgent>();
		}

		public ResourceAgent GetResourceAgent() {
			return GetComponent<ResourceAgent>();
		}

		public BaseAgent GetBaseAgent() {
			return GetComponent<BaseAgent>();
		}

		public ArmyAgent GetArmyAgent() {
			return GetComponent<ArmyAgent>();
		}

		public ProductionAgent GetProductionAgent() {
			return GetComponent<ProductionAgent>();
		}

		public SkirmishAgent GetSkirmishAgent() {
			return GetComponent<SkirmishAgent>();
		}

		public void BlockRequirements(Request request) {
			request.Requirement.BlockAll( this, request );
		}

		public void UseRequirements(Request request) {
			request.Requirement.UseAll( this, request );
		}

		public void UnblockRequirements(Request request) {
			request.Requirement.UnblockAll( this, request );
		}

		public void ConsumeRequirements(Request request) {
			request.Requirement.ConsumeAll( this, request );
		}

		public void ReturnRequirements(Request request) {
			request.Requirement.ReturnAll( this, request );
		}

		public void RequestFinished(Request request) {
			ConsumeRequirements( request );
		}

		public void RequestFailed(Request request) {
			ReturnRequirements( request );
		}

		public void ClearResources() {
			foreach( var agent in Agents ) {
				agent.Clear();
			}
		}

		/// <summary>
		/// The request leaves the bot's list but stays with its agent, which then performs it.
		/// </summary>
		public void Perform(Request request) {
			InternalRemoveRequest( request, true );
			request.GetAgent().Perform( request );
		}

		/// <summary>
		/// Only the first agent whose Distribute returns true gets the loyal. LoyalRemove does the
		/// same with Abandon.
		/// </summary>
		public void LoyalAdd(Loyal loyal) {
			foreach( var agent in Agents ) {
				if( agent.Distribute( loyal ) ) {
					break;
				}
			}
		}

		[UsedImplicitly]
		public void LoyalRemove(Loyal loyal) {
			foreach( var agent in Agents ) {
				if( agent.Abandon( loyal ) ) {
					break;
				}
			}
		}

		void OnDrawGizmosSelected() {
			Placeholders.OnDrawGizmosSelected();
		}

		void OnGUI() {}
	}
}

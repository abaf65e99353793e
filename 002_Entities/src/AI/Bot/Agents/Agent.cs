/*
 * Base class for a bot's agents, sitting on the same GameObject as its Player and Bot. An agent
 * keeps its own list of requests and subscribes to each request's Finished and Failed events when
 * it is added. On either event the agent drops the request and reports it to the Bot. Subclasses
 * decide which Loyal objects they take through Distribute and Abandon, ManagingUpdate advances
 * requests that are processing, and lookups find existing requests by status, by type or by the
 * new request's Mergable test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AI.Bot.Packets;
using Assemblies.Common.Enums;
using Configuration.Product;
using Entities;
using Entities.Components;
using Entities.Units;
using UnityEngine;
using UnityEngine.UI;

namespace AI.Bot.Agents {
  public abstract class Agent : MonoBehaviour, IAgent {
    private Player _player;
    private Bot _bot;

    private readonly List<Request> _requests = new List<Request>();
    
    /// <summary>
    /// Resolved lazily from the same GameObject and cached once found.
    /// </summary>
    public Player Player {
      get {
        if (_player == null) {
          _player = GetComponent<Player>();
        }

        return _player;
      }
    }

    public Bot Bot {
      get {
        if (_bot == null) {
          _bot = GetComponent<Bot>();
        }

        return _bot;
      }
    }

        
    public Bot GetBot() {
      return Bot;
    }
        

    public abstract void Clear();

    public abstract bool Distribute(Loyal loyal);
    public abstract bool Abandon(Loyal loyal);

    public void AddRequest(Request request) {
      // A request meant for another agent only logs a warning; it is still added.
      if (request.GetAgent() != this) {
        Debug.LogWarning("You are trying to push request to agent that cannot handle it!");
      }
      
      // The Contains check keeps a request from being subscribed twice, which would report its
      // events twice.
      if (!_requests.Contains(request)) {
        _requests.Add(request);
        request.Finished += RequestFinished;
        request.Failed += RequestFailed;
      }
    }

    public void RemoveRequest(Request request) {
      request.Finished -= RequestFinished;
      request.Failed -= RequestFailed;
      _requests.Remove(request);
    }
    
    /// <summary>
    /// Returns the live list; the other overloads return copies.
    /// </summary>
    public List<Request> GetRequests() {
      return _requests;
    }

    public ICollection<Request> GetRequests(RequestStatus status) {
      return GetRequests().Where(request => request.GetRequestStatus() == status).ToList();
    }

    protected ICollection<Request> GetRequests(string requestType, RequestBag bag) {
      return GetRequests().Where(request => request.GetRequestType() == requestType && request.Compare(bag)).ToList();
    }

    public ICollection<Request> GetRequests(Request newRequest) {
      return _getAllMergableRequests(GetRequests(), newRequest);
    }
    
    public ICollection<Request> GetRequests(Type type) {
      return GetRequests().Where(request => request.GetType() == type).ToList();
    }

    /// <summary>
    /// Never returns null: with no mergeable request in that status it hands back newRequest, so
    /// callers compare references to learn whether one existed.
    /// </summary>
    public Request GetExistingRequest(Request newRequest, RequestStatus status) {
      var request = _getFirstMergableRequest(GetRequests(status), newRequest);
      
      return request ?? newRequest;
    }
    
    public Request GetExistingRequest(Request newRequest) {
      if (newRequest.GetAgent() != this) {
        Debug.LogWarning("This agent cannot have request that is prompted!");
      }
      
      var request = _getFirstMergableRequest(GetRequests(), newRequest);
      
      return request ?? newRequest;
    }

    public bool HasExistingRequest(Request newRequest) {
      if (newRequest.GetAgent() != this) {
        Debug.LogWarning("This agent cannot have request that is prompted!");
      }
      
      return _getFirstMergableRequest(GetRequests(), newRequest) != null;
    }

    /// <summary>
    /// Mergable is called on the new request with each existing one as its argument.
    /// </summary>
    private ICollection<Request> _getAllMergableRequests(IEnumerable<Request> requests, Request newRequest) {
      return requests.Where(newRequest.Mergable).ToList();
    }
    
    private Request _getFirstMergableRequest(IEnumerable<Request> requests, Request newRequest) {
      return requests.FirstOrDefault(newRequest.Mergable);
    }

    public void RequestFinished(Request request) {
      RemoveRequest(request);
      Bot.RequestFinished(request);
    }

    public void RequestFailed(Request request) {
      RemoveRequest(request);
      Bot.RequestFailed(request);
    }

    public virtual void ManagingUpdate() {
      // GetRequests(status) returns a snapshot, so a request removed by its own Finished or Failed
      // event during Update does not break this loop.
      foreach (var request in GetRequests(RequestStatus.Processing)) {
        request.Update();
      }
    }

    public virtual void RealtimeUpdate() { }
    
    public void Perform(Request request) {
      request.Perform();
    }
  }
}

/*
 * Manages a bot's soldiers: units that can move and are not workers go into a unit collection, and
 * the bot's placeholders seed the unit and squad placeholder collections. Each managing update
 * recounts the units wanted per product and posts guard requests for open unit placeholders. It
 * then gives each reopened squad placeholder a new squad and fills squads from templates or from
 * open units. Finally it passes the counts to the production agent while the SkirmishAgent is
 * disabled. RealtimeUpdate updates every squad and then runs the squad collection's cleanup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AI.Bot.Configs;
using AI.Bot.Packets;
using AI.Bot.Packets.Bindings;
using AI.Bot.Packets.Requests;
using AI.Bot.Packets.Requests.Army;
using AI.Bot.Squads;
using Configuration.Product;
using Dependencies;
using Entities;
using Entities.Buildings;
using Entities.Components;
using Entities.Units;
using Maps;
using Maps.Components;
using UnityEngine;

namespace AI.Bot.Agents {
  public class ArmyAgent : Agent {
    public List<SquadTemplate> SquadTemplates = new List<SquadTemplate>();
    public int SquadSize;
    /// <summary>
    /// Up keep a template-less squad may reach before it is sealed; with 16, assigning stops at the
    /// unit that takes the squad above 16.
    /// </summary>
    public int SquadUpKeep = 16;

    public readonly ResourceCollection<Unit, UnitResource> UnitCollection = new ResourceCollection<Unit, UnitResource>();
    public readonly ResourceCollection<UnitPlaceholder, UnitPlaceholderResource> UnitPlaceholderCollection = new ResourceCollection<UnitPlaceholder, UnitPlaceholderResource>();
    
    public readonly RequestableResourceCollection<Squad, SquadResource> SquadCollection = new RequestableResourceCollection<Squad, SquadResource>();
    public readonly ResourceCollection<GeneralPlaceholder, SquadPlaceholderResource> SquadPlaceholderCollection = new ResourceCollection<GeneralPlaceholder, SquadPlaceholderResource>();

    /// <summary>
    /// Units wanted per product for the current managing update, reset to zero at its start and
    /// rebuilt from guard placeholders and squad templates.
    /// </summary>
    private readonly Dictionary<Product, int> _unitRequests = new Dictionary<Product, int>();

    public bool MergeSquads = true;

    public void Start() {
      foreach (var item in Bot.Placeholders.UnitPlaceholders) {
        UnitPlaceholderCollection.AddResource(item.Placeholder);
      }
      
      foreach (var item in Bot.Placeholders.GeneralPlaceholders) {
        SquadPlaceholderCollection.AddResource(item.Placeholder);
      }
      
      if (Bot.Placeholders.GeneralPlaceholders.Count(x => x.Placeholder.Purpose == GeneralPlaceholder.PurposeType.SquadPosition ) > 1) {
        Debug.LogWarning("There is more than one squad collection placeholder.");
      }
      
      // Seeds every soldier product at zero so it is still reported to the production agent, with
      // a count of zero, when nothing needs it.
      foreach (var technology in Player.TechTree.GetNodes(DependencyTag.Soldier)) {
        _ensureUnitRequest(technology.Product);
      }
    }

    public override void Clear() { }

    /// <summary>
    /// Returns false for non-soldiers so the caller knows this agent did not take them.
    /// </summary>
    public override bool Distribute(Loyal loyal) {
      if (!_isSoldierResource(loyal)) {
        return false;
      }

      UnitCollection.AddResource(loyal.GetComponent<Unit>());
      
      return true;
    }

    public override bool Abandon(Loyal loyal) {
      if (!_isSoldierResource(loyal)) {
        return false;
      }

      var unit = loyal.GetComponent<Unit>();
      
      UnitCollection.RemoveResource(unit);

      return true;
    }
    
    
    /// <summary>
    /// Checks whether component is movable, unit and not worker.
    /// 
    /// Worker is a special kind of unit.
    /// </summary>
    
    private bool _isSoldierResource(Loyal loyal) {
      return loyal.GetComponent<Movable>() != null && loyal.GetComponent<Unit>() != null && loyal.GetComponent<Worker>() == null;
    }

    public override void RealtimeUpdate() {
      foreach (var squadResource in SquadCollection) {
        squadResource.Value.Update();
      }
      
      SquadCollection.Cleanup();
    }

    public bool CanProduceSoldier() {
      return Player.TechTree.GetMetTechNodes(Player, DependencyTag.Soldier).Any();
    }

    public override void ManagingUpdate() {
      _resetUnitRequest();
      // create unit collection with position
      foreach (var unitPlaceholderResource in UnitPlaceholderCollection.GetOpenResources()) {
        // Each open unit placeholder counts one unit of its product whether or not a matching
        // guard request already exists; a new request at priority -2 is posted only when no
        // mergeable one is held.
        var request = new GuardRequest(Bot, unitPlaceholderResource, -2);
        
        _addUnitRequest(request.UnitPlaceholder.Value.UnitProduct);
        
        if (!HasExistingRequest(request)) {
          Bot.AddRequest(request);
        }
      }

      // A squad placeholder is reopened when no squad's placeholder value equals it, so a
      // placeholder whose squad was removed gets a fresh one below.
      foreach (var squadPlaceholderResource in SquadPlaceholderCollection) {
        var resource = true;
        
        foreach (var squadResource in SquadCollection) {
          if (squadPlaceholderResource.Value == null || squadResource.Placeholder == null) {
            continue;
          }
          
          if (squadPlaceholderResource.Value.Equals(squadResource.Placeholder.Value)) {
            resource = false;

            break;
          }
        }
        
        if (resource) {
          squadPlaceholderResource.Open();
        }
      }
      
      foreach (var squadPlaceholderResource in SquadPlaceholderCollection.GetOpenResources()) {
        // Each open placeholder gets a new squad at its position and, when templates exist, a
        // randomly chosen template whose index is kept with the resource.
        var resource = new SquadResource(new Squad(Player, squadPlaceholderResource.Value.Position));
        
        if (SquadTemplates.Count > 0) {
          resource.SquadTemplateIndex = UnityEngine.Random.Range(0, SquadTemplates.Count);
          resource.SquadTemplate = SquadTemplates[resource.SquadTemplateIndex];
        }

        SquadCollection.AddResource(resource);
        squadPlaceholderResource.Squad = resource;
      }
      
      FillSquads();
      
      base.ManagingUpdate();

      // Counts go to production only while the SkirmishAgent on this object is disabled.
      if (!GetComponent<SkirmishAgent>().enabled) {
        foreach (var request in _unitRequests) {
          Bot.GetProductionAgent().MaintainRequestCount(request.Key, request.Value);
        }
      }
    }

    public TrainSoldierRequest GetCreateSoldierRequest(Request requestingRequest, UnitProduct product, int priority = 0) {
      return new TrainSoldierRequest(Bot, requestingRequest, product, priority);
    }

    public List<SquadResource> GetSquadCandidates() {
      return SquadCollection.GetOpenForRequest().ToList();
    }
    
    /// <summary>
    /// Does nothing until the player meets at least one soldier tech node.
    /// </summary>
    public void FillSquads() {
      if (!CanProduceSoldier()) {
        return;
      }
      
      // With more than one squad open for requests, the one with the fewest members is queued for
      // removal; ties keep the earliest, so counts 4, 2, 2 remove the first squad of 2.
      if (MergeSquads && SquadCollection.GetOpenForRequest().Count() > 1) {
        var mergableSquad = SquadCollection.GetOpenForRequest().First();
        foreach (var candidate in SquadCollection.GetOpenForRequest()) {
          if (candidate.Count() < mergableSquad.Count()) {
            mergableSquad = candidate;
          }
        }

        SquadCollection.ToRemove.Add(mergableSquad);
        SquadCollection.Cleanup();
      }

      foreach (var squadResource in SquadCollection.GetOpenForRequest()) {
        if (squadResource.SquadTemplate != null) {
          // create squad population request
          // and create UnitsCollection resources of needed type with position
          foreach (var member in squadResource.FillTemplate) {
            if (member.Count <= 0) {
              continue;
            }
            // The probe request is never added; it only finds existing populate requests this
            // agent holds that it can merge with.
            var existingRequests = GetRequests(new PopulateSquadRequest(Bot, squadResource, member.UnitProduct, -3));
            // Existing requests count toward the product's total and only the shortfall is
            // created: a member of 3 with 1 existing adds 1, then 2 more, and posts 2 requests.
            _addUnitRequest(member.UnitProduct, existingRequests.Count);
            
            var count = member.Count - existingRequests.Count;
            
            if (count <= 0) {
              continue;
            }
            
            _addUnitRequest(member.UnitProduct, count);

            for (var i = 0; i < count; i++) {
              _createPopulateSquadRequest(squadResource, member.UnitProduct);
            }
          }
        } else {
          // no template: squad takes open units until its up keep exceeds SquadUpKeep
          foreach (var unitResource in UnitCollection.GetOpenResources()) {
            unitResource.Squad = squadResource;
            unitResource.Priority = 5;
            // The unit is still assigned when it triggers sealing; no further open units are
            // assigned to this squad.
            if ((squadResource.Value as Squad).UpKeep > SquadUpKeep) {
              squadResource.Value.Seal();
              break;
            }
          }
        }
        
        // An idle squad with no request regroups when its regroup position is more than 8 units
        // from its position.
        if ((!squadResource.HasRequest()) && (!squadResource.Value.IsBusy())
          && (Vector2.Distance(squadResource.Value.RegroupPosition, squadResource.Value.Position) > 8f)) {
          squadResource.Value.Regroup();
        }
      }
      
      // cleanup
      foreach (var squadResource in SquadCollection.GetWithRequest()) {
        // Squads that have a request stop being filled: every PopulateSquadRequest the Bot holds
        // for them is removed.
        CleanupSquadFill(squadResource);
      }
    }

    private void _resetUnitRequest() {
      // Keys are copied first so values can be written without changing the dictionary during its
      // own enumeration.
      var products = new List<Product>(_unitRequests.Keys);

      foreach (var product in products) {
        _unitRequests[product] = 0;
      }
    }
    
    private void _ensureUnitRequest(Product product) {
      if (!_unitRequests.ContainsKey(product)) {
        _unitRequests.Add(product, 0);
      }
    }
    
    private void _addUnitRequest(Product product, int count = 1) {
      _ensureUnitRequest(product);
      
      _unitRequests[product] += count;
    }

    /// <summary>
    /// Picks the tied unit with that product's ID that is nearest to position, opens it and returns
    /// it; returns null when none is tied.
    /// </summary>
    public UnitResource FreeUnit(UnitProduct product, Vector2 position, int priority) {
      var tieResources = UnitCollection.GetTiedResources().Where(resource => resource.Value.ID == product.ID);
      var byDistance = tieResources.OrderBy(resource => Vector2.Distance(resource.Value.transform.position, position)).ToList();
      
      if (byDistance.Any()) {
        var first = byDistance.First();
        first.Open();

        return first;
      }

      return null;
    }
    
    /// <summary>
    /// Refills squads, then at once processes every populate request of this agent that targets the
    /// squad.
    /// </summary>
    public void TryLastSquadFill(SquadResource squadResource) {
      FillSquads();
      foreach (var request in GetRequests(typeof(PopulateSquadRequest))) {
        if (((PopulateSquadRequest)request).Squad == squadResource) {
          Bot.ProcessRequest(request);
        }
      }
    }

    public void CleanupSquadFill(SquadResource squadResource) {
      foreach (var request in Bot.GetRequests<PopulateSquadRequest>()) {
        if (((PopulateSquadRequest)request).Squad == squadResource) {
          Bot.RemoveRequest(request, false);
        }
      }
    }

    public void PopulateSquadPrecedens() {
      // Raises every populate request to priority 1 and lets it include guards.
      foreach (var populateSquadRequest in GetRequests(typeof(PopulateSquadRequest))) {
        populateSquadRequest.SetPriority(1);
        ((PopulateSquadRequest)populateSquadRequest).IncludeGuards();
      }
    }

    private void _createPopulateSquadRequest(SquadResource squad, UnitProduct product) {
      Bot.AddRequest(new PopulateSquadRequest(Bot, squad, product, -3));
    }
  }
}

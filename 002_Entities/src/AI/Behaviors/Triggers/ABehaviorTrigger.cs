/*
 * Base for behavior triggers: CheckTrigger runs the subclass's OnCheckTrigger only when the entity
 * is not stunned and no activating response came in the last second. Subclasses build answers with
 * CreateResponse and filter candidates with the hostile and allied checks. They share target
 * claims through a static table keyed by concrete trigger type, so all instances of one trigger
 * class, on every entity, see the same claims.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assemblies.Common.Enums;
using Entities;
using Entities.Buildings;
using Entities.Components;
using Entities.Components.Bars;
using Entities.Components.Control;
using Entities.Units;
using Fow;
using Placeables.Components;
using UnityEngine;
using Utils;

namespace AI.Behaviors.Triggers {
  public abstract class ABehaviorTrigger : IBehaviorTrigger {
    /// <summary>
    /// Seconds after an activation during which CheckTrigger answers false without consulting the
    /// subclass.
    /// </summary>
    private const float CooldownDuration = 1f;
    /// <summary>
    /// Seconds a claim lasts: a claim made at Time.time 3 is dropped once Time.time passes 8.
    /// </summary>
    private const int ClaimDuration = 5;
    private static readonly Dictionary<Type, List<TriggerTarget>> TriggerTargetClaims = new Dictionary<Type, List<TriggerTarget>>();

    protected readonly ABehavior Behavior;
    protected readonly Commanded Commanded;
    private float _cooldownTimestamp;
    private readonly object _localLock = new object();

    protected ABehaviorTrigger(Commanded commanded, ABehavior behavior) {
      Commanded = commanded;
      Behavior = behavior;
    }

    public static void ClearTriggerTargetClaims() {
      TriggerTargetClaims.Clear();
    }

    /// <summary>
    /// Throws, naming this trigger's type and T, when the commanded object lacks T; otherwise
    /// returns it.
    /// </summary>
    protected T RequireComponent <T>() {
      if (Commanded.GetComponent<T>() == null) {
        throw new Exception($"{GetType()} requires {typeof(T).Name} component");
      }
      
      return Commanded.GetComponent<T>();
    }

    public ABehavior GetBehavior() {
      return Behavior;
    }

    protected abstract TriggerResponse OnCheckTrigger();
    
    public TriggerResponse CheckTrigger() {
      // Stunned entities and those still cooling down get a non-activating response without
      // running OnCheckTrigger.
      if (Time.time < _cooldownTimestamp || Commanded.IsStunned) {
        return CreateResponse(false);
      }
            
      lock (_localLock) {
        var response = OnCheckTrigger();

        if (response.Activate) {
          _cooldownTimestamp = Time.time + CooldownDuration;
        }
              
        return response;
      }
    }

    protected TriggerResponse CreateResponse(bool activate, ParameterBag bag = null) {
      return new TriggerResponse {
        Activate = activate,
        ParameterBag = bag
      };
    }

    /// <summary>
    /// A target without HideAble counts as visible; one with it must not be hidden from this unit's
    /// fog group.
    /// </summary>
    protected static bool IsValidHostile(Loyal meLoyal, FogOfWarUnit meFowUnit, Loyal hitLoyal, HideAble hitHideable) {
      return hitLoyal != null && 
             hitLoyal.IsHostile(meLoyal) && 
             hitLoyal.GetEntity().Active && 
             hitLoyal.GetEntity().IsAlive && 
             (hitHideable == null || !hitHideable.IsHidden(meFowUnit.FogGroup));
    }
    
    protected static bool IsValidAllied(Loyal meLoyal, Loyal hitLoyal) {
      return hitLoyal != null && 
        hitLoyal.IsOwnedOrAlly(meLoyal) && 
        hitLoyal.GetEntity().Active && 
        hitLoyal.GetEntity().IsAlive;
    }
    
    public override bool Equals(object o) {
      if (o == null || o.GetType() != GetType()) {
        return false;
      }

      if (!(o is IBehaviorTrigger trigger)) {
        return false;
      }

      return GetBehavior().GetType() == trigger.GetBehavior().GetType();
    }

    /// <summary>
    /// Prunes expired claims for this trigger type before testing, so a stale claim never blocks a
    /// target.
    /// </summary>
    protected bool IsTargetClaimed(Entity targetEntity) {
      if (!TriggerTargetClaims.ContainsKey(GetType())) {
        return false;
      }
      
      var claims = TriggerTargetClaims[GetType()];
      
      claims.RemoveAll(tt => (tt.Timestamp + ClaimDuration < Time.time));

      return claims.Any(tt => (tt.Target == targetEntity));
    }

    protected void ClaimTarget(Entity targetEntity) {
      if (!TriggerTargetClaims.ContainsKey(GetType())) {
        TriggerTargetClaims[GetType()] = new List<TriggerTarget>();
      }

      // A target already claimed keeps its first timestamp; claiming it again does not extend its
      // five seconds.
      if (TriggerTargetClaims[GetType()].Any(tt => tt.Target == targetEntity)) {
        return;
      }
      
      TriggerTargetClaims[GetType()].Add(new TriggerTarget {
        Timestamp = Time.time,
        Target = targetEntity
      });
    }

    public override int GetHashCode() {
      return Behavior != null ? Behavior.GetHashCode() : 0;
    }
  }
}

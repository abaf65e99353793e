/*
 * Runs a tree of nested workflows for one commanded unit, where each workflow holds at most one
 * child and updates that child before running its own update. Starting a workflow runs its start
 * hook, reports the start to the parent and then updates once. Deactivation goes child first; each
 * workflow then marks itself, runs its hook and reports to its parent. A marked workflow completes
 * only when it has no child and its subclass no longer delays; the parent then drops its child
 * link and deactivate subscribers are called. Commanded and component lookups walk up to the root.
 */
using System;
using AI.Behaviors;
using Entities;
using Entities.Components.Control;
using Pathfinding.Util;
using UnityEngine;

namespace AI.Control
{
    public abstract class Workflow
    {
        /// <summary>
        /// Lookups through GetCommanded use the root's value, so this field only matters for a
        /// workflow without a parent.
        /// </summary>
        protected readonly Commanded Commanded;
        /// <summary>
        /// Per-instance identity used by Equals and GetHashCode.
        /// </summary>
        private readonly string _uid = Pathfinding.Util.Guid.NewGuid().ToString();
        protected Workflow ChildFlow;
        /// <summary>
        /// Set by Deactivate and cleared by Start. While it is set, SetChild refuses new children
        /// and further Deactivate calls return at once.
        /// </summary>
        protected bool MarkToDeactivate;
        protected Workflow ParentFlow;

        protected DeactivateDelegate DeactivateDelegates;

        protected StartDelegate StartDelegates;

        protected Workflow(Commanded commanded)
        {
            Commanded = commanded;
        }

        public DeactivationReason DeactivationReason { get; private set; }

        /// <summary>
        /// Walks up the parent chain to the root and fetches T from the root's Commanded. It throws
        /// if there is no Commanded or if that Commanded has no T, and the message names this
        /// workflow rather than the root.
        /// </summary>
        protected T RequireComponent<T>()
        {
            if (HasParent())
            {
                return GetParent().RequireComponent<T>();
            }
            var commanded = GetCommanded();
            if (commanded == null || commanded.GetComponent<T>() == null)
            {
                throw new Exception(string.Format("{0} requires {1} component, Commanded: {2}",
                    GetName(), typeof(T).Name, Commanded));
            }
            return GetCommanded().GetComponent<T>();
        }

        public string GetName()
        {
            return GetType().Name;
        }

        public Commanded GetCommanded()
        {
            if (HasParent())
            {
                return GetParent().GetCommanded();
            }
            return Commanded;
        }

        public Entity GetEntity()
        {
            var commanded = GetCommanded();
            return commanded != null ? commanded.GetEntity() : null;
        }

        public void SetParent(Workflow flow)
        {
            ParentFlow = flow;
        }

        public bool HasParent()
        {
            return !(ParentFlow == null);
        }

        public Workflow GetParent()
        {
            return ParentFlow;
        }

        /// <summary>
        /// Adding a child starts it at once, and that start also runs the child's first Update. A
        /// workflow already marked for deactivation only logs an error and keeps its current child.
        /// </summary>
        public void SetChild(Workflow flow)
        {
            if (!ToBeDeactivated())
            {
                ChildFlow = flow;
                ChildFlow.SetParent(this);
                ChildFlow.Start();
            }
            else
            {
                Debug.LogError(string.Format("Trying to add child {0} to deactivated behavior {1}", flow.GetName(),
                    GetName()));
            }
        }

        public Workflow GetChild()
        {
            return ChildFlow;
        }

        public bool HasChild()
        {
            return !(ChildFlow == null);
        }

        public void ResetChild()
        {
            ChildFlow = null;
        }

        public bool ToBeDeactivated()
        {
            return MarkToDeactivate;
        }

        /// <summary>
        /// Pending completion is checked before the child is updated, so a flow whose child
        /// finished on an earlier update can complete now. OnUpdate still runs after
        /// CheckDeactivation, even on the update where the flow completed.
        /// </summary>
        public void Update()
        {
            CheckDeactivation();
            if (HasChild())
            {
                GetChild().Update();
            }
            OnUpdate();
        }

        public void Start()
        {
            MarkToDeactivate = false;
            // An exception from OnStart ends the workflow with Immediate. The parent is then told
            // of the deactivation but never of the start, and no Update runs.
            try
            {
                OnStart();
            }
            catch (Exception e)
            {
                Debug.Log(e);
                Deactivate(DeactivationReason.Immediate);
                return;
            }
            if (HasParent())
            {
                GetParent().ChildStart(this);
            }
            Update();
        }

        /// <summary>
        /// The child is deactivated first, so the deepest flow is marked before its ancestors. With
        /// Immediate, each flow also completes at once, and the child's completion clears this
        /// flow's ChildFlow before this flow marks itself. Other reasons leave completion to
        /// CheckDeactivation on later updates.
        /// </summary>
        public void Deactivate(DeactivationReason reason)
        {
            if (MarkToDeactivate)
            {
                return;
            }
            if (HasChild())
            {
                GetChild().Deactivate(reason);
            }
            MarkToDeactivate = true;
            DeactivationReason = reason;
            // Exceptions from the subclass hook are swallowed, so the parent is still told and
            // Immediate completion still happens.
            try
            {
                OnDeactivate(DeactivationReason);
            }
            catch (Exception) { }
            if (HasParent())
            {
                GetParent().ChildDeactivate(this, reason);
            }
            if (reason == DeactivationReason.Immediate)
            {
                Deactivated();
            }
        }

        /// <summary>
        /// Last step of the lifecycle: runs OnDeactivated, lets the parent clear its child link
        /// through ChildDeactivated, then notifies subscribers with the stored reason.
        /// </summary>
        protected void Deactivated()
        {
            try
            {
                OnDeactivated(DeactivationReason);
            }
            catch (Exception) { }
            if (HasParent())
            {
                GetParent().ChildDeactivated(this, DeactivationReason);
            }
            if (DeactivateDelegates != null)
            {
                DeactivateDelegates(this, DeactivationReason);
            }
        }

        /// <summary>
        /// Completes a marked flow only once it has no child and DelayDeactivation returns false;
        /// otherwise the check repeats on the next Update. For example, a flow marked with a
        /// non-Immediate reason waits until its child completes and ResetChild has run.
        /// </summary>
        protected void CheckDeactivation()
        {
            if (!MarkToDeactivate || HasChild())
            {
                return;
            }
            if (!DelayDeactivation())
            {
                Deactivated();
            }
        }

        protected virtual void OnStart() { }
        protected virtual void OnUpdate() { }
        protected virtual void OnDeactivate(DeactivationReason reason) { }
        protected virtual void OnDeactivated(DeactivationReason reason) { }

        public void ChildStart(Workflow workflow)
        {
            OnChildStart(workflow);
        }

        public void ChildDeactivate(Workflow workflow, DeactivationReason reason)
        {
            OnChildDeactivate(workflow, reason);
        }

        /// <summary>
        /// The child link is cleared before the hook, so OnChildDeactivated sees HasChild as false
        /// and may call SetChild to start a replacement.
        /// </summary>
        public void ChildDeactivated(Workflow workflow, DeactivationReason reason)
        {
            ResetChild();
            OnChildDeactivated(workflow, reason);
        }

        protected virtual void OnChildStart(Workflow step) { }
        protected virtual void OnChildDeactivate(Workflow step, DeactivationReason reason) { }
        protected virtual void OnChildDeactivated(Workflow step, DeactivationReason reason) { }

        public virtual void Suspend() { }

        public virtual bool DelayDeactivation()
        {
            return false;
        }

        public virtual bool IsCyclic()
        {
            return false;
        }

        /// <summary>
        /// True only for a flow that is marked with Suspended and whose subclass still reports
        /// RequestingControl.
        /// </summary>
        public bool EncoresActivation()
        {
            if (MarkToDeactivate && DeactivationReason == DeactivationReason.Suspended)
            {
                return RequestingControl();
            }
            return false;
        }

        /// <summary>
        /// A flow already marked for deactivation can never be suspended; otherwise the subclass
        /// decides, and the default is no.
        /// </summary>
        public bool CanSuspend()
        {
            if (MarkToDeactivate)
            {
                return false;
            }
            return AllowSuspension();
        }

        protected virtual bool AllowSuspension()
        {
            return false;
        }

        protected virtual bool RequestingControl()
        {
            return false;
        }

        public void AddStartDelegate(StartDelegate subscriber)
        {
            StartDelegates += subscriber;
        }

        public void RemoveStartDelegate(StartDelegate subscriber)
        {
            StartDelegates -= subscriber;
        }

        public void AddDeactivateDelegate(DeactivateDelegate subscriber)
        {
            DeactivateDelegates += subscriber;
        }

        public void RemoveDeactivateDelegate(DeactivateDelegate subscriber)
        {
            DeactivateDelegates -= subscriber;
        }

        public delegate void StartDelegate(ABehavior behavior);

        public delegate void DeactivateDelegate(Workflow workflow, DeactivationReason reason);

        /// <summary>
        /// Equality is by the per-instance identifier, and only an ABehavior argument can compare
        /// equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as Behaviors.ABehavior;
            if (other == null)
            {
                return false;
            }
            return _uid.Equals(other._uid);
        }

        public override int GetHashCode()
        {
            return _uid.GetHashCode();
        }

        public virtual bool CanBeInterrupted()
        {
            return true;
        }
    }
}

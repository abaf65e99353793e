/*
 * Base for a bot request, which carries a priority, a status, interrupt and finiteness flags, a
 * RequestBag and a GeneralRequirement that fills the bag. A request starts as Pending. Perform
 * marks it Processing, lets the requirements fill the bag and then calls OnPerform. Finish and
 * Fail both mark it Done, run their hook and raise their event. Requirees holds requirements
 * subscribed to this request, and Mergable uses the request type and Compare to find equivalent
 * requests.
 */
using System;
using AI.Bot.Agents;
using AI.Bot.Requirements;
using System.Collections.Generic;
using Services;
using UnityEngine;
namespace AI.Bot.Packets {
    public abstract class Request : IComparable<Request> {
        public RequestBag RequestBag = new RequestBag();
        public delegate void RequestFinished(Request request);

        public delegate void RequestFailed(Request request);

        protected RequestStatus Status;
        protected RequestInterrupt Interrupt;
        protected RequestFinitness Finitness;

        protected int Priority;

        protected List<Requirement> Requirees = new List<Requirement>();
        protected Bot Bot;
        public Color Color;

        public readonly GeneralRequirement Requirement = new GeneralRequirement();

        public Request(Bot bot, int priority = 0) {
            Bot = bot;
            // Each request gets a random color.
            Color = UnityEngine.Random.ColorHSV();

            Priority = priority;
            Status = RequestStatus.Pending;
            Interrupt = RequestInterrupt.Allow;
            Finitness = RequestFinitness.Finite;
        }

        public event RequestFinished Finished;
        public event RequestFailed Failed;

        public virtual int GetIconIndex() {
            return 0;
        }

        public void ClearRequirees() {
            Requirees.Clear();
        }

        public bool HasRequirees() {
            return Requirees.Count > 0;
        }

        public void SubscribeRequiree(Requirement requirement) {
            Requirees.Add(requirement);
        }

        /// <summary>
        /// Asks the other request whether it accepts this request's bag; the default GetRequestType
        /// only matches the same concrete class.
        /// </summary>
        public bool Mergable(Request request) {
            return request.GetRequestType() == GetRequestType() && request.Compare(this);
        }

        public virtual bool Compare(Request request) {
            return Compare(request.RequestBag);
        }

        public Color GetColor() {
            return Color;
        }

        /// <summary>
        /// Falls back to white when there is no bot or player.
        /// </summary>
        public Color GetPlayerMinimapColor() {
            var player = Bot != null ? Bot.GetPlayer() : null;
            return player != null ? player.GetMinimapColor() : UnityEngine.Color.white;
        }

        public void SetPriority(int priority) {
            Priority = priority;
        }

        /// <summary>
        /// Raises the priority just above basePriority unless it is already higher. With priority 2
        /// and base 5 it becomes 6, with 5 and 5 it becomes 6, and 7 stays 7.
        /// </summary>
        public void IncreasePriority(int basePriority) {
            if (basePriority >= Priority) {
                Priority = basePriority + 1;
            }
        }

        public int GetPriority() {
            return Priority;
        }

        public RequestBag GetRequestBag() {
            return RequestBag;
        }

        public RequestStatus GetRequestStatus() {
            return Status;
        }

        public RequestFinitness GetFinittnes() {
            return Finitness;
        }

        public RequestInterrupt GetInterrupt() {
            return Interrupt;
        }

        public virtual string GetRequestType() {
            return GetType().ToString();
        }

        /// <summary>
        /// Orders by descending priority: negative when this request has the higher priority,
        /// 0 when equal, positive when lower.
        /// </summary>
        public int CompareTo(Request other) {
            // Sorting a list ascending with this puts priority 5 ahead of 3.
            return other.Priority.CompareTo(Priority);
        }

        /// <summary>
        /// Status is set before the hook and event run, so handlers see Done.
        /// </summary>
        public void Finish() {
            Status = RequestStatus.Done;
            OnFinish();
            if (Finished != null) {
                Finished.Invoke(this);
            }
        }

        public void Fail() {
            // Failure also sets Done, so listeners can only tell it apart by which event fired.
            Status = RequestStatus.Done;
            OnFail();
            if (Failed != null) {
                Failed.Invoke(this);
            }
        }

        // Called when request become active
        public void Perform() {
            Status = RequestStatus.Processing;

            // Must run before OnPerform, which reads the bag; army requests throw or fail when no
            // squad was supplied.
            Requirement.FillBagAll(RequestBag);

            OnPerform();
        }

        /// <summary>
        /// Passes the bot and this request to the requirement tree to remove what it holds.
        /// </summary>
        public void Remove() {
            Requirement.RemoveAll(Bot, this);
        }
        
        public abstract bool NeedRequirees();

        public abstract Agent GetAgent();

        public abstract bool Compare(RequestBag bag);

        protected abstract void OnFinish();
        protected abstract void OnFail();
        public abstract void OnPerform();
        public abstract void Update();
    }
}

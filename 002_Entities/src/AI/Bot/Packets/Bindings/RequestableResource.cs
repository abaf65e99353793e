/*
 * A resource that a single Request can claim at a time. When no request is held, the resource
 * counts as finite and interruptible.
 */
using AI.Bot.Packets.Requests;
using System;
namespace AI.Bot.Packets.Bindings {
    public class RequestableResource<T> : Resource<T> {
        protected Request Request;

        private IComparable<T> _comparableImplementation;

        public RequestableResource(T value) : base(value) { }

        public Request GetRequest() {
            return Request;
        }

        public bool HasRequest() {
            return !(Request == null || Request.Equals(null));
        }

        public void SetRequest(Request request) {
            Request = request;
        }

        public virtual void ResetRequest() {
            Request = null;
        }

        /// <summary>
        /// Reads Request without a null check, so call it only when HasRequest is true.
        /// </summary>
        public bool LessImportantThan(int priority) {
            return Request.GetPriority() < priority;
        }

        public bool IsFinite() {
            return Request == null || Request.GetFinittnes() == RequestFinitness.Finite;
        }

        public bool CanBeInterrupted() {
            return Request == null || Request.GetInterrupt() == RequestInterrupt.Allow;
        }

        /// <summary>
        /// Returns 1 only when this request's priority is strictly higher, and 0 otherwise, also
        /// when either side has no request. For example, 5 against 3 gives 1, and 3 against 5 gives
        /// 0; it never returns a negative value.
        /// </summary>
        public int CompareTo(RequestableResource<T> other) {
            if (Request == null || other.Request == null) return 0;
            if (Request.GetPriority() > other.Request.GetPriority())
                return 1;
            return 0;
        }

        public override void Open() { }

        public override void Destroyed() {
            Open();
        }

        public override bool IsFree() {
            return true;
        }
    }
}

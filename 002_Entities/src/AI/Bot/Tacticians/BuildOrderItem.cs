/*
 * Base for a timed entry in a tactician's order queue. Subclasses decide, from the tactician's
 * time, when the entry may be processed and whether it leaves the queue, and they supply the
 * request to send. An entry built around a request subscribes to that request's Failed and
 * Finished events and turns them into one OrderEnded event that carries success.
 */
using AI.Bot.Packets;

namespace AI.Bot.Tacticians
{
    public abstract class BuildOrderItem
    {
        public string Id;
        public float ProcessTime;
        public float Time;
        protected float TimeOffset;
        public abstract void Init(float time);
        public abstract bool CanProcess(float time);
        public abstract bool CanRemove(float time);

        public bool Stack = true;

        /// <summary>
        /// No request is subscribed here, so this class never raises OrderEnded for entries built
        /// through this constructor.
        /// </summary>
        public BuildOrderItem(string id, float timeOffset = 0)
        {
            Id = id;
            TimeOffset = timeOffset;
        }

        private Packets.Request _request;

        public BuildOrderItem(string id, Packets.Request request, float timeOffset = 0)
        {
            Id = id;
            _request = request;
            _request.Failed += _failed;
            _request.Finished += _finished;
            TimeOffset = timeOffset;
        }

        public delegate void OrderEnd(BuildOrderItem item, bool success);

        /// <summary>
        /// Raised with false when the request fails and with true when it finishes.
        /// </summary>
        public event OrderEnd OrderEnded;

        private void _failed(Packets.Request request)
        {
            if (OrderEnded != null)
                OrderEnded(this, false);
        }

        private void _finished(Packets.Request request)
        {
            if (OrderEnded != null)
                OrderEnded(this, true);
        }

        public virtual Request GetRequest()
        {
            return _request;
        }
    }
}

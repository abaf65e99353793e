/*
 * One-shot queue entry: it becomes processable once time passes its set time plus offset, is
 * removed as soon as it is processed, and supplies either a prebuilt request or one built by a
 * function.
 */
using System;
using AI.Bot.Packets;

namespace AI.Bot.Tacticians
{
    public class SingleBuildOrderItem : BuildOrderItem
    {
        private Func<Request> _func;

        public SingleBuildOrderItem(string id, Func<Request> func, float time, float timeOffset = 0) : base(id, timeOffset)
        {
            _func = func;
            ProcessTime = time;
        }

        public SingleBuildOrderItem(string id, Request request, float time, float timeOffset = 0) : base(id, request, timeOffset)
        {
            Id = id;
            ProcessTime = time;
        }

        public override void Init(float time)
        {
            ProcessTime += time;
        }

        public override bool CanProcess(float time)
        {
            // Strictly greater: with time 10 and offset 2 it is processable only once time exceeds
            // 12.
            return time > ProcessTime + TimeOffset;
        }

        public override bool CanRemove(float time)
        {
            return true;
        }

        public override Request GetRequest()
        {
            // A supplied function takes precedence over the request given to the base.
            return _func == null ?  base.GetRequest() : _func();
        }
    }
}

/*
 * Queue entry that becomes processable again and again, each time after a fresh random delay
 * between the range limits, and never leaves the queue.
 */
using System;
using AI.Bot.Packets;
using UnityEngine;

namespace AI.Bot.Tacticians
{
    public class RepeatingBuildOrderItem : BuildOrderItem
    {
        private float _rangeMin;
        private float _rangeMax;

        private Func<Request> _func;

        public RepeatingBuildOrderItem(string id, Func<Request> func, float rangeMin, float rangeMax, float timeOffset = 0) : base(id, timeOffset)
        {
            _func = func;
            _rangeMin = rangeMin;
            _rangeMax = rangeMax;
            // The first delay is drawn at construction; Init adds the current time when the entry
            // is queued through AddPendingOrder.
            ProcessTime = UnityEngine.Random.Range(_rangeMin, _rangeMax);
        }

        public RepeatingBuildOrderItem(string id, Request request, float rangeMin, float rangeMax, float timeOffset = 0) :
            base(id, request, timeOffset)
        {
            _rangeMin = rangeMin;
            _rangeMax = rangeMax;
            ProcessTime = UnityEngine.Random.Range(_rangeMin, _rangeMax);
        }

        public override void Init(float time)
        {
            ProcessTime += time;
        }

        public override bool CanProcess(float time)
        {
            // The offset pulls firing earlier: with ProcessTime 50 and offset 5, this returns
            // false until time reaches 45, then reschedules to time plus a new random delay.
            if (ProcessTime > time + TimeOffset)
                return false;
            ProcessTime = time + UnityEngine.Random.Range(_rangeMin, _rangeMax);
            return true;
        }

        public override bool CanRemove(float time)
        {
            return false;
        }

        public override Request GetRequest()
        {
            // Builds a new request on every call, so each firing sends a separate request.
            return _func();
        }
    }
}

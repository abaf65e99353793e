/*
 * Tracks which workers held by the base manager are idle, meaning their Commanded component is not
 * busy. The idle count is recomputed on Start and on every Update. A notification with the count
 * as user info goes to the Default notification center at start and on each change. Idle workers
 * can be cycled through with a shared index that resets whenever the count changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Entities.Components;
using UnityEngine;

namespace Services
{
    public class PeasantManager : EntityManager<Worker>
    {
        public const string IdlePeasantCountChangedNotification = "PeasantManager.IdlePeasantCountChangedNotification";

        private int _idleWorkerCount;
        private int _nextIdleWorkerIndex;

        public int IdleWorkerCount => _idleWorkerCount;

        private static PeasantManager _default;
        public static PeasantManager Default
        {
            get
            {
                if (_default == null)
                {
                    _default = FindObjectOfType<PeasantManager>();
                }
                return _default;
            }
        }

        protected override void Awake()
        {
            base.Awake();
            _default = this;
        }

        private void Start()
        {
            _idleWorkerCount = AllEntities.Count(p => !p.Commanded.IsBusy());
            NotificationCenter.Default.PostNotification(IdlePeasantCountChangedNotification, this, _idleWorkerCount);
        }

        private void Update()
        {
            int previousIdleWorkerCount = _idleWorkerCount;
            _idleWorkerCount = AllEntities.Count(p => !p.Commanded.IsBusy());
            if (previousIdleWorkerCount != _idleWorkerCount)
            {
                NotificationCenter.Default.PostNotification(IdlePeasantCountChangedNotification, this, _idleWorkerCount);
                // After any change in count, cycling starts over from the first idle worker.
                _nextIdleWorkerIndex = 0;
            }
        }

        public List<Worker> GetIdleWorkers()
        {
            return AllEntities.Where(p => !p.Commanded.IsBusy()).ToList();
        }

        public Worker GetNextIdleWorker()
        {
            // The index advances before the lookup, so the first call after a reset returns the
            // second idle worker when there are two or more.
            _nextIdleWorkerIndex++;
            return GetCurentIdleWorker();
        }

        public Worker GetCurentIdleWorker()
        {
            List<Worker> idleWorkers = GetIdleWorkers();
            if (idleWorkers.Count == 0)
            {
                return null;
            }
            // An out-of-range index wraps to zero: with three idle workers, index 3 returns the
            // first. When none are idle the method returns null and leaves the index as it is.
            if (_nextIdleWorkerIndex >= idleWorkers.Count)
            {
                _nextIdleWorkerIndex = 0;
            }
            return idleWorkers[_nextIdleWorkerIndex];
        }
    }
}

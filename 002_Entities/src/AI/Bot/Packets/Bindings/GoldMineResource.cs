/*
 * Tracks the worker bindings assigned to a gold mine. The list is kept in step with
 * WorkerResource.GoldMine, whose setter calls AddWorker and RemoveWorker, so either side can be
 * used to attach or detach a worker.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Entities.Buildings.Neutral;
using Entities.Components;

namespace AI.Bot.Packets.Bindings {
    public class GoldMineResource : Resource<GoldMine>, IEnumerable<WorkerResource> {
        public Depository Depository;
        private List<WorkerResource> _workers = new List<WorkerResource>();
        
        public GoldMineResource(GoldMine value) : base(value) {
        }

        /// <summary>
        /// Duplicates are ignored, so repeated calls from the worker's setter are harmless.
        /// </summary>
        public void AddWorker(WorkerResource workerResource) {
            if (_workers.Contains(workerResource)) {
                return;
            }
            
            _workers.Add(workerResource);
        }

        /// <summary>
        /// When reached through the worker's setter, the nested GoldMine = null call finds the
        /// worker already removed and returns early.
        /// </summary>
        public void RemoveWorker(WorkerResource workerResource) {
            if (!_workers.Contains(workerResource)) {
                return;
            }
            
            _workers.Remove(workerResource);
            workerResource.GoldMine = null;
        }

        public override void Open() {
            // Iterates over a copy because each worker's Open sets its GoldMine to null, which
            // removes it from _workers.
            foreach (var worker in _workers.ToList()) {
                worker.Open();
            };
        }

        public override void Destroyed() {
            Open();
        }

        /// <summary>
        /// Always free, since several workers share one mine.
        /// </summary>
        public override bool IsFree() {
            return true;
        }

        public IEnumerator<WorkerResource> GetEnumerator() {
            return _workers.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return GetEnumerator();
        }
    }
}

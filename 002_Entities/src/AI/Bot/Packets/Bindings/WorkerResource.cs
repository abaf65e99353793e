/*
 * A worker binding that can hold a request and belong to one gold mine. The GoldMine setter keeps
 * the mine's worker list in step, and Open drops both the request and the mine.
 */
using AI.Bot.Squads;
using Entities.Buildings.Neutral;
using Entities.Components;
using JetBrains.Annotations;
using UnityEngine;

namespace AI.Bot.Packets.Bindings {
    public class WorkerResource : RequestableResource<Worker> {
        public WorkerResource(Worker value) : base(value) { }

        private GoldMineResource _goldMine;
        public GoldMineResource GoldMine {
            set {
                if (value == _goldMine) {
                    return;
                }

                if (_goldMine != null) {
                    _goldMine.RemoveWorker(this);
                }
                
                _goldMine = value;
                
                if (_goldMine != null) {
                    _goldMine.AddWorker(this);
                }
            }
        }
        
        /// <summary>
        /// IsFree is inherited and always returns true, so Open is what detaches the worker.
        /// </summary>
        public override void Open() {
            ResetRequest();
            GoldMine = null;
        }
        
    }
}

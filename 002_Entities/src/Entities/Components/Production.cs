/*
 * Runs an entity's production queue. Tasks are paid for when queued, and there can be at most five
 * waiting plus one in progress. Update moves the head of the queue into progress when nothing is
 * running. It holds progress while the player lacks population capacity for a unit's upkeep, and
 * otherwise advances the task and reports progress in whole percent. A finished task creates its
 * product, places units beside the building and gives them rally-point orders. Cancelled tasks are
 * dismissed and refunded. Changes are announced through NotificationCenter and through SendMessage
 * to components on the same object.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Abilities.Response;
using Assemblies.Common;
using Assemblies.Common.Enums;
using Configuration;
using Configuration.Product;
using Entities.Components.Control;
using Entities.Components.Rally;
using Entities.Units;
using Maps;
using Placeables;
using Services;
using UI.BottomPanel.MessagesPanel;
using Upgrades;
using NotificationCenter = Services.NotificationCenter;

namespace Entities.Components {
    [RequireComponent(typeof(EntityUpgradeManager))]
    public class Production : EntityComponent, ITasked<ProductionTask> {
        /// <summary>
        /// Counts only waiting tasks, so with one in progress up to six can be pending in total.
        /// </summary>
        private const int QueueMaxSize = 5;
        /// <summary>
        /// Message names sent with SendMessage; DontRequireReceiver lets them pass when no
        /// component handles them.
        /// </summary>
        private const string OnEnqueuedProductionTask = "OnEnqueuedProductionTask";
        private const string OnStartedProductionTask = "OnStartedProductionTask";
        private const string OnCancelledProductionTask = "OnCancelledProductionTask";
        private const string OnCompletedProductionTask = "OnCompletedProductionTask";
        
        public const string ProductionProgressChangedNotification = "Production.ProductionProgressChangedNotification";
        public const string ProductionStatusChangedNotification = "Production.ProductionStatusChanged";
        public const string ProductionCompletedNotification = "Production.ProductionCompletedNotification";

        private ProductionTask _currentTask = null;
        private readonly List<RallyPointContainer> _rallyPoints = new List<RallyPointContainer>();
        private Queue<ProductionTask> _taskQueue = new Queue<ProductionTask>();
        /// <summary>
        /// Taken from Loyal in Start; RegisterPlayer can replace it.
        /// </summary>
        private Player _player;
        private Animated _animated;

        public List<RallyPointContainer> RallyPoints {
            get {
                return this._rallyPoints;
            }
        }

        /// <summary>
        /// Upkeep of the task in progress once its population has been accepted, and 0 otherwise.
        /// </summary>
        public int UpKeep { get; private set; }

        /// <summary>
        /// Adds EntityUpgradeManager too when the entity lacks one.
        /// </summary>
        public static Production AddTo(Entity entity) {
            Production production = entity.gameObject.AddComponent<Production>();
            if (entity.GetComponent<EntityUpgradeManager>() == null) {
                entity.gameObject.AddComponent<EntityUpgradeManager>();
            }
            
            return production;
        }

        /// <summary>
        /// Destruction cancels and refunds the task in progress and empties the queue.
        /// </summary>
        void OnDestroy() {
            Died();
        }

        void Start() {
            _player = GetComponent<Loyal>().Player;
            this._animated = GetComponent<Animated>();
        }

        [UsedImplicitly]
        public void Died() {
            ResetProcessingTask();
            _taskQueue.Clear();
        }

        [UsedImplicitly]
        public void RegisterPlayer(Player player) {
            this._player = player;
        }

        /// <summary>
        /// Stops the produce animation and then cancels and refunds the running task.
        /// </summary>
        public void InterruptProcessingTask() {
            if (!IsProcessingTask()) {
                return;
            }

            StopProduceAnimation();
            ResetProcessingTask();
        }

        public bool IsQueueFull() {
            return _taskQueue.Count >= QueueMaxSize;
        }

        public bool IsProcessingTask() {
            return _currentTask != null;
        }

        public ProductionTask GetProcessingTask() {
            return _currentTask;
        }

        /// <summary>
        /// Returns the running task, else the next waiting one, else null.
        /// </summary>
        public ProductionTask GetTask() {
            return _currentTask != null ? _currentTask : _taskQueue.FirstOrDefault();
        }

        public void QueueFluentTask(ProductionTask task) {
            
        }

        private void QueueChanged() {
            NotificationCenter.Default.PostNotification(ProductionStatusChangedNotification, this);
        }

        /// <summary>
        /// The product is paid for before being queued; a full queue returns without paying.
        /// Clearing dismisses and refunds queued tasks, and leaves the current task
        /// alone.
        /// </summary>
        public void QueueTask(ProductionTask productionTask, bool clearQueue = false) {
            if (clearQueue) {
                foreach (ProductionTask item in _taskQueue) {
                    item.Dismiss(this);
                    item.Product.Refund(this);
                }
                _taskQueue.Clear();
            }
            
            if (IsQueueFull()) {
                return;
            }
            
            // Payment happens before enqueueing, so a task in the queue is always already paid
            // for.
            productionTask.Product.Pay(this);
            
            this._taskQueue.Enqueue(productionTask);
            SendMessage(OnEnqueuedProductionTask, productionTask, SendMessageOptions.DontRequireReceiver);
            QueueChanged();
        }

        public void QueueTaskPlayer(ProductionTask task, bool clearCurrent) {
            this.QueueTask(task, clearCurrent);
        }

        /// <summary>
        /// Rebuilds the queue without the task, keeping the order of the others. A task that is not
        /// waiting, including the running one, is left alone.
        /// </summary>
        public void RemoveTask(ProductionTask task) {
            if (_taskQueue.Contains(task)) {
                this._taskQueue = new Queue<ProductionTask>(_taskQueue.Where(t => t != task));
                task.Dismiss(this);
                task.Product.Refund(this);
                SendMessage(OnCancelledProductionTask, task, SendMessageOptions.DontRequireReceiver);
                QueueChanged();
            }
        }

        public void ClearTasks(bool clearCurrent = true) {
            
        }

        /// <summary>
        /// For example, 3 waiting tasks plus a running one give 4.
        /// </summary>
        public int GetTaskWeight() {
            return _taskQueue.Count + (_currentTask != null ? 1 : 0);
        }

        /// <summary>
        /// Returns the live queue, which excludes the running task.
        /// </summary>
        public IEnumerable<ProductionTask> GetTasks() {
            return this._taskQueue;
        }

        public bool IsProductionBusy() {
            return _taskQueue.Count > 0 || IsProcessingTask();
        }

        /// <summary>
        /// Clears UpKeep with the task, so the population it held is no longer counted here.
        /// </summary>
        private void ResetProcessingTask() {
            if (_currentTask == null) {
                return;
            }
            
            _currentTask.Dismiss(this);
            _currentTask.Product.Refund(this);
            SendMessage(OnCancelledProductionTask, _currentTask, SendMessageOptions.DontRequireReceiver);
            _currentTask = null;
            UpKeep = 0;
            NotificationCenter.Default.PostNotification(ProductionStatusChangedNotification, this);
        }

        /// <summary>
        /// A new task is taken from the queue only when none is running; the promoted task can then
        /// start progressing in the same frame.
        /// </summary>
        public void Update() {
            if (!IsProcessingTask()) {
                if (_taskQueue.Count > 0) {
                    _currentTask = _taskQueue.Dequeue();
                    _currentTask.Activate(this);
                    SendMessage(OnStartedProductionTask, _currentTask, SendMessageOptions.DontRequireReceiver);
                    StartProduceAnimation();
                    UpKeep = 0;

                    int upKeep = _currentTask.Product is UnitProduct ? ((UnitProduct)_currentTask.Product).Upkeep : 0;
                    // Warns the player once, when the task starts, if an active player lacks room
                    // for its upkeep.
                    if (upKeep > 0 && !_player.HasPopulationCapacity(upKeep) && _player.Active) {
                        NotificationCenter.Default.PostNotification("MessageContainer.ShowMessageNotification", this, CreateErrorMessage(_currentTask.Product, Error.InsufficientPopulation));
                    }
                    QueueChanged();
                }
            
            }

            if (IsProcessingTask()) {
                
                int upKeep = _currentTask.Product is UnitProduct ? ((UnitProduct)_currentTask.Product).Upkeep : 0;
                // While the task's upkeep has not been accepted and capacity is short, the task
                // stalls each frame. For example, a unit with upkeep 2 at the population cap waits
                // here; once room frees up, UpKeep becomes 2, a status notification is posted, and
                // progress begins.
                if (upKeep != UpKeep && !_player.HasPopulationCapacity(upKeep)) {
                    return;
                }
                if (UpKeep != upKeep) {
                    UpKeep = upKeep;
                    NotificationCenter.Default.PostNotification(ProductionStatusChangedNotification, this);
                }

                if (!_currentTask.Finished) {
                    // Progress is compared after truncating to whole hundredths, so 0.456 and
                    // 0.459 both give 45 and post no notification.
                    int progressBefore = (int)(_currentTask.Progress * 100);
                    _currentTask.Update(Time.deltaTime);
                    int progressAfter = (int)(_currentTask.Progress * 100); 
                    if (progressBefore != progressAfter) {
                        NotificationCenter.Default.PostNotification(ProductionProgressChangedNotification, this);
                    }
                }
                else if (_currentTask.Finished) {
                    CompleteProduction();
                }
            }
        }

        private void CompleteProduction() {
            StopProduceAnimation();

            // Only units are placed and given rally orders; any other product is just reported
            // with the completion notification.
            object item = _currentTask.Product.Create(this);
            
            if (item is Unit unit) {
                Base productionBase = GetComponent<Base>();
                // Places the unit at the first hug position around the building, with offset 0.
                Map.Default.Place(unit, unit.GetComponent<Base>().FindHugPosition(productionBase, 0, false, null), true);
                NotificationCenter.Default.PostNotification("UnitProduct.UnitCreatedNotification", this, unit);

                bool clearUnitQueue = true;
                foreach (RallyPointContainer rallyPoint in RallyPoints) {
                    BehaviorTask task = rallyPoint.GetTask(unit);
                    if (task == null) {
                        continue;
                    }
                    // The first rally task clears the unit's queue; later ones are appended after it.
                    unit.GetComponent<Commanded>().QueueTask(task, clearUnitQueue);
                    clearUnitQueue = false;
                }
            }

            SendMessage(OnCompletedProductionTask, _currentTask, SendMessageOptions.DontRequireReceiver);
            _currentTask = null;
            UpKeep = 0;
            NotificationCenter.Default.PostNotification(ProductionStatusChangedNotification, this);
            NotificationCenter.Default.PostNotification(ProductionCompletedNotification, this, item);
        }

        /// <summary>
        /// Adds to the existing rally points, whereas SetRallyPoint replaces them all with one.
        /// </summary>
        public void AddRallyPointContainer(RallyPointContainer rallyPointContainer) {
            _rallyPoints.Add(rallyPointContainer);
        }

        public void AddRallyPoint(Vector2 position, RaycastHit2D[] hits, int hitCount) {
            RallyPointContainer rally = new RallyPointContainer();
            rally.Populate(GetComponent<Loyal>(), position, hits, hitCount);
            _rallyPoints.Add(rally);
        }

        public void SetRallyPoint(Vector2 position, RaycastHit2D[] hits, int hitCount) {
            RallyPointContainer rally = new RallyPointContainer();
            rally.Populate(GetComponent<Loyal>(), position, hits, hitCount);
            _rallyPoints.Clear();
            _rallyPoints.Add(rally);
        }

        /// <summary>
        /// Leaves a building under construction alone, and switches to the Produce clip only when
        /// that clip exists.
        /// </summary>
        private void StartProduceAnimation() {
            if (_animated != null && !_animated.IsGroupConstruction()) {
                _animated.SetGroup("Producing");
                if (_animated.GetClip("Produce") != null) {
                    _animated.SetClip("Produce");
                }
            }
        }

        /// <summary>
        /// Does nothing while the animation is in the Construction state, so construction visuals
        /// stay as they are.
        /// </summary>
        private void StopProduceAnimation() {
            if (_animated == null || _animated.GetState() == "Construction") {
                return;
            }
            _animated.ResetGroup();
            _animated.ResetClip();
        }
        
        /// <summary>
        /// Matches by product ID, so any task for the same product counts.
        /// </summary>
        public bool IsQueuedOrProcessing(IProducable product) {
            ProductionTask processingTask = GetProcessingTask();
            if (processingTask != null && processingTask.Product.ID == product.ID) {
                return true;
            }
            foreach (ProductionTask task in _taskQueue) {
                if (task != null && task.Product.ID == product.ID) {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Uses the Order race icon, and the army colour when the entity has a player, otherwise
        /// gray.
        /// </summary>
        private UIMessage CreateErrorMessage(IProducable product, Error error) {
            string entityName = GetEntity().Name;
            Icon icon = GetEntity().Icon.GetIcon(Race.Order);
            UnityEngine.Color color = UnityEngine.Color.gray;
            Loyal loyal = GetEntity().GetComponent<Loyal>();
            if (loyal != null && loyal.Player != null) {
                color = loyal.GetArmyColor();
            }

            string message = error.GetMessage();
            return new UIMessage(icon, color, entityName, message);
        }

        [UsedImplicitly]
        public void OnEscapeWhenSelected() {
            if (IsProcessingTask()) {
                this.InterruptProcessingTask();
            }
        }
    }
}

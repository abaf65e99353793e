/*
 * Shows the selected entity's production queue in a fixed row of cells and lets the player cancel
 * a queued task by clicking its cell. SetProduction stores the production and refills every cell.
 * A click reaches OnTaskClick through the delegate that Awake hooked up on each cell. The task is
 * removed only when the active player owns the producer.
 */
namespace UI.BottomPanel.MiddlePanel.EntityDetail
{
    #region Usings

    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Abilities.Response;

    using Entities.Components;

    using JetBrains.Annotations;

    using UnityEngine;

    #endregion

    public class QueueItems : MonoBehaviour
    {
        #region Fields

        [SerializeField]
        private ProductionQueueCell[] _queueCells;

        private Production _production;

        #endregion

        #region Public Methods and Operators

        public void Awake()
        {
            foreach (var cellGameObject in this._queueCells)
            {
                // Each cell is subscribed once for the component's lifetime. The handler reads
                // _production at click time, so it follows later SetProduction calls.
                cellGameObject.OnClickDelegates += this.OnTaskClick;
            }
        }

        public void SetProduction(Production production)
        {
            this._production = production;
            // A null production clears the cells, using an empty task array and a null owner.
            this.FillQueue((this._production == null) ? new ProductionTask[0] : this._production.GetTasks().ToArray(), (this._production == null) ? null : this._production.GetComponent<Loyal>());    
        }

        #endregion

        #region Methods

        private void FillQueue(ICollection<ProductionTask> tasks, [CanBeNull]Loyal taskLoyal)
        {
            for (var i = 0; i < this._queueCells.Length; i++)
            {
                // Cells past the task count get a null task. For example, 5 cells and 2 tasks
                // leave cells 2 to 4 with null.
                this._queueCells[i].SetTask((i < tasks.Count) ? tasks.ElementAt(i) : null, taskLoyal);
            }
        }

        private void OnTaskClick([NotNull] ProductionTask task)
        {
            // Clicks are ignored when there is no production or another player owns the producer.
            if (this._production == null || !Services.PlayerManager.Default.GetActive().IsOwned(this._production.GetComponent<Loyal>()))
            {
                return;
            }
            this._production.RemoveTask(task);   
        }
        #endregion
    }
}

/*
 * Shows the selected entity's production: the task being processed in a cell with its label, a
 * progress bar polled every frame, and the waiting tasks passed to QueueItems. Clicking the
 * current cell interrupts that task, but only for an entity the active player owns.
 */
using Abilities.Response;

using Entities.Components;

using Services;

using UI.Elements;

using UnityEngine;
using UnityEngine.UI;

namespace UI.BottomPanel.MiddlePanel.EntityDetail
{
    public class ProductionQueue : MonoBehaviour
    {
        [SerializeField]
        private ProgressBar _progressBar;

        [SerializeField]
        private ProductionQueueCell _currentCell;

        [SerializeField]
        private Text _currentText;

        [SerializeField]
        private QueueItems _queueItems;

        private Entities.Entity _entity;

        public Entities.Entity Entity => _entity;

        private void Awake()
        {
            _progressBar.SetProgress(0);

            // The cell passes its task back when clicked.
            _currentCell.OnClickDelegates += OnTaskClick;
        }

        private void Update()
        {
            // Polled every frame; progress falls back to zero when there is no entity, no
            // Production component or no task being processed.
            Production production = _entity == null ? null : _entity.GetComponent<Production>();
            ProductionTask processingTask = production == null ? null : production.GetProcessingTask();

            _progressBar.SetProgress(processingTask == null ? 0 : processingTask.Progress);
        }

        public void SetEntity(Entities.Entity entity)
        {
            _entity = entity;

            _progressBar.SetProgress(0);

            if (entity == null)
            {
                _currentCell.SetTask(null, null);
                _currentText.text = string.Empty;

                return;
            }

            Production production = entity.GetComponent<Production>();
            if (production == null)
            {
                return;
            }

            _queueItems.SetProduction(production);

            ProductionTask processingTask = production.GetProcessingTask();
            if (processingTask == null)
            {
                _currentCell.SetTask(null, null);
                _currentText.text = string.Empty;
            }
            else
            {
                // The Loyal component lets the cell pick the owner's race and army color for the
                // icon.
                _currentCell.SetTask(processingTask, production.GetComponent<Loyal>());
                _currentText.text = processingTask.Product.Label;
            }
        }

        private void OnTaskClick(Task<ProductionTask> task)
        {
            // Clicks on entities the active player does not own are ignored.
            if (!PlayerManager.Default.GetActive().IsOwned(_entity.GetComponent<Loyal>()))
            {
                return;
            }

            Production production = _entity.GetComponent<Production>();
            if (production == null)
            {
                return;
            }

            // Interrupts only when the clicked task is still the one being processed, compared by
            // reference, so a click on a task that has already finished does nothing.
            if ((object) production.GetProcessingTask() == task)
            {
                production.InterruptProcessingTask();
            }
        }
    }
}

/*
 * Shows how far a building's construction has progressed, updated by notifications rather than by
 * polling. SetEntity subscribes to construction progress notifications while a
 * BuildingConstruction is selected and unsubscribes otherwise. UpdateProgress ignores
 * notifications from any other construction.
 */
using Entities.Buildings;

using Services;

using UI.Elements;

using UnityEngine;
using UnityEngine.UI;

namespace UI.BottomPanel.MiddlePanel.EntityDetail
{
    public class Progress : MonoBehaviour
    {
        [SerializeField]
        private ProgressBar _progressBar;

        [SerializeField]
        private Text _currentText;

        private BuildingConstruction _buildingConstruction;

        private void Awake()
        {
            _progressBar.SetProgress(0);
        }

        public void SetEntity(Entities.Entity entity)
        {
            // Selecting the same entity again changes nothing.
            if (entity == _buildingConstruction)
            {
                return;
            }

            _buildingConstruction = entity as BuildingConstruction;
            if (_buildingConstruction == null)
            {
                NotificationCenter.Default.RemoveObserver(UpdateProgress, null);
            }
            else
            {
                NotificationCenter.Default.AddObserver(UpdateProgress, "BuildingConstruction.ConstructionProgressUpdateNotification");
            }
        }

        private void UpdateProgress(Notification notification)
        {
            if ((notification.Sender as BuildingConstruction) != _buildingConstruction)
            {
                return;
            }

            // The user info must be a boxed float fraction; the P0 format shows 0.42 as 42
            // percent.
            float progress = (float) notification.UserInfo;

            _currentText.text = $"{progress:P0}";
            _progressBar.SetProgress(progress);
        }

        /// <summary>
        /// Lets callers decide whether to show this panel for an entity.
        /// </summary>
        public bool ShouldShowProgressForEntity(Entities.Entity entity)
        {
            return entity is BuildingConstruction;
        }
    }
}

/*
 * Scrolls the credits upward at 50 units per second until they have moved by their own height, and
 * returns to the main menu on Escape or a cancel click.
 */
#pragma warning disable 0649

using JetBrains.Annotations;
using UnityEngine;

namespace UI
{
    /// <summary>
    /// To show game credits in credits scene.
    /// </summary>
    public class Credits : MonoBehaviour
    {
        [SerializeField] private RectTransform _contentTransform;
        [SerializeField] private UI.GameMenu.Components.ProgressBar _progressBar;

        private const int ScrollSpeed = 50;

        void Update()
        {
            if (Input.GetKeyUp(KeyCode.Escape)) { OnClickCancel(); }
            
            // Content 2000 units tall, starting at y 0, stops scrolling after 40 seconds.
            if(_contentTransform.rect.height - _contentTransform.anchoredPosition.y <= 0){ return; }
            Vector2 anchoredPosition = _contentTransform.anchoredPosition;
            anchoredPosition.y += ScrollSpeed * Time.deltaTime;
            _contentTransform.anchoredPosition = anchoredPosition;
        }

        [UsedImplicitly]
        public void OnClickCancel()
        {
            Services.SceneService.Default.LoadScene(this, "MainMenu", null, _progressBar);
        }
    }
}

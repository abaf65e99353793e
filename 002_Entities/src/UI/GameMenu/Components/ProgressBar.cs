/*
 * Shows scene-load progress as a horizontal bar by resizing a foreground image to a fraction of
 * the bar's own width. The loader drives it through OnInit, SetProgress and OnComplete, and each
 * call redraws at once.
 */
using Services;
using UnityEngine;

namespace UI.GameMenu.Components
{
    public class ProgressBar : MonoBehaviour, ISceneLoadProgress
    {
        [SerializeField]
        private GameObject _foregroundImage;
        
        private float _progress;

        public void OnInit()
        {
            // Shows a small nonzero fill before the bar becomes visible, so it never appears
            // empty.
            SetProgress(0.1f);
            gameObject.SetActive(true);
        }
        
        public void SetProgress(float progress)
        {
            // The value is not clamped, so anything outside 0 to 1 draws a bar narrower than zero
            // or wider than the frame.
            _progress = progress;
            
            UpdateVisual();
        }

        public void OnComplete()
        {
            SetProgress(1f);
        }

        private void UpdateVisual()
        {
            var currentSize = gameObject.GetComponent<RectTransform>().rect.size;
            // Width scales with progress and height is kept. For example, a 400-unit-wide bar at
            // 0.25 gives a foreground 100 units wide.
            var newSize = new Vector2(_progress * currentSize.x, currentSize.y);
            SetSize(_foregroundImage.GetComponent<RectTransform>(), newSize);
        }

        // https://docs.unity3d.com/ScriptReference/RectTransform-sizeDelta.html
        static void SetSize(RectTransform trans, Vector2 newSize)
        {
            // The size change is split between the two offsets by the pivot. With pivot.x 0.5 and
            // a growth of 20, offsetMin.x moves by -10 and offsetMax.x by +10. With pivot.x 0, all
            // growth goes to the right edge.
            var oldSize = trans.rect.size;
            var deltaSize = newSize - oldSize;
            trans.offsetMin = trans.offsetMin - new Vector2(deltaSize.x * trans.pivot.x, deltaSize.y * trans.pivot.y);
            trans.offsetMax = trans.offsetMax + new Vector2(deltaSize.x * (1f - trans.pivot.x), deltaSize.y * (1f - trans.pivot.y));
        }
    }
}

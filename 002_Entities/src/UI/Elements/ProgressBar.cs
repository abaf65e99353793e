/*
 * Shows progress by resizing a mask rectangle to a fraction of the foreground's width. The full
 * size is captured at Start and again whenever the parent changes.
 */
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Elements
{
    /// <summary>
    /// Progress bar component. Helps to show progress of any task. It is simply retrigering UI component to progress.
    /// </summary>
    public class ProgressBar : MonoBehaviour
    {
        [SerializeField] private RectMask2D _foregroundImageMask;
        [SerializeField] private RectTransform _foregroundRect;

        private Vector2 _parentSize;
        private Vector2 _progressSize;

        [UsedImplicitly]
        public void Start() { OnTransformParentChanged(); }

        [UsedImplicitly]
        private void OnTransformParentChanged()
        {
            _parentSize = _foregroundRect.rect.size;
            _progressSize = new Vector2(0, _parentSize.y);
        }

        public void SetProgress(float progress)
        {
            // Progress is used as given, so 0.5 on a 200-unit foreground gives a 100-unit mask.
            _progressSize.x = _parentSize.x * progress;
            SetSize(_foregroundImageMask.rectTransform, _progressSize);
        }

        private static void SetSize(RectTransform trans, Vector2 newSize)
        {
            var oldSize = trans.rect.size;
            var deltaSize = newSize - oldSize;
            // The size change is split by pivot. With pivot x 0, all 100 units of growth go to the
            // right edge and the left edge stays fixed.
            trans.offsetMin = trans.offsetMin - new Vector2(deltaSize.x * trans.pivot.x, deltaSize.y * trans.pivot.y);
            trans.offsetMax = trans.offsetMax +
                              new Vector2(deltaSize.x * (1f - trans.pivot.x), deltaSize.y * (1f - trans.pivot.y));
        }
    }
}

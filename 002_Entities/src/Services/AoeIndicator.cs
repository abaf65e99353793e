/*
 * Shows a sprite at a position that stays visible only while it keeps receiving position updates,
 * and hides itself about 0.1 seconds after the last one. UpdatePosition clears a hide flag that
 * the TestHideState coroutine sets before each wait. Deactivate stops later updates from turning
 * it back on until Activate is called.
 */
using UnityEngine;

namespace Services
{
    public class AoeIndicator : MonoBehaviour
    {
        private static readonly YieldInstruction AutohideTime = new WaitForSeconds(0.1f);
        [SerializeField] private Texture2D _aoeTexture;

        private bool _forcedDeactivation;
        private bool _hide;
        private float _size = 1;
        private Coroutine _testHideStateCoroutine;

        private void Awake()
        {
            var renderer = GetComponent<SpriteRenderer>();
            if (renderer != null)
            {
	            // Copying the material keeps the texture set below from changing a material that
	            // other renderers share.
	            renderer.material = new Material(renderer.material); // Must have a material instance to be unique!!
                renderer.material.SetTexture("_AoeTex", _aoeTexture);
            }
        }

        public void Activate()
        {
            _forcedDeactivation = false;
            gameObject.SetActive(true);
            StopAllCoroutines();
            _testHideStateCoroutine = StartCoroutine(TestHideState());
        }

        public void Deactivate()
        {
            _forcedDeactivation = true;
            StopAllCoroutines();
            _testHideStateCoroutine = null;
            gameObject.SetActive(false);
        }

        public void UpdatePosition(Vector2 position)
        {
            _hide = false;
            transform.position = position;
            // A null coroutine means the indicator has hidden itself, so a new update turns it
            // back on unless Deactivate was called.
            if (!_forcedDeactivation && _testHideStateCoroutine == null)
            {
                Activate();
            }
        }

        public void Resize(float newSize)
        {
            // Scale is twice the size, so a size of 3 gives a scale of (6, 6, 1); changes under
            // 0.001 are ignored.
            if (System.Math.Abs(_size - newSize) > 0.001)
            {
                _size = newSize;
                transform.localScale = new Vector3 (newSize * 2, newSize*2, 1);
            }
        }

        private System.Collections.IEnumerator TestHideState()
        {
            do
            {
                _hide = true;
                yield return AutohideTime;
            } while (!_hide);

            gameObject.SetActive(false);
            _testHideStateCoroutine = null;
        }
    }
}

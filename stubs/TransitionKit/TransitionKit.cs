// Stand-in for the prime31 TransitionKit plug-in: runs a transition's screen-obscured step and raises its events; draws nothing.
using System;
using System.Collections;
using UnityEngine;

namespace UI.Transitions
{
    /// <summary>
    /// One instance lives on its own GameObject that survives scene loads. A transition raises
    /// OnScreenObscured, runs the delegate's onScreenObscured coroutine to its end, then raises
    /// OnTransitionComplete. The shader, mesh and texture of the delegate are not used: nothing is drawn.
    /// </summary>
    public class TransitionKit : MonoBehaviour
    {
        private static TransitionKit _default;

        public static event Action OnScreenObscured;
        public static event Action OnTransitionComplete;

        public static TransitionKit Default
        {
            get
            {
                if (_default == null)
                {
                    var go = new GameObject("TransitionKit");
                    DontDestroyOnLoad(go);
                    _default = go.AddComponent<TransitionKit>();
                }

                return _default;
            }
        }

        public void TransitionWithDelegate(TransitionKitDelegate transitionKitDelegate)
        {
            StartCoroutine(RunTransition(transitionKitDelegate));
        }

        private IEnumerator RunTransition(TransitionKitDelegate transitionKitDelegate)
        {
            // The screen is covered from the first frame on.
            yield return null;

            if (OnScreenObscured != null)
            {
                OnScreenObscured();
            }

            var obscured = transitionKitDelegate != null ? transitionKitDelegate.onScreenObscured(this) : null;
            if (obscured != null)
            {
                yield return StartCoroutine(obscured);
            }

            if (OnTransitionComplete != null)
            {
                OnTransitionComplete();
            }
        }

        private void OnDestroy()
        {
            if (_default == this)
            {
                _default = null;
            }
        }
    }
}

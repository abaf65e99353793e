/*
 * Destroys the owning game object a configured number of seconds after it starts, using one
 * coroutine launched from Start that waits and then destroys it.
 */
namespace Effects
{
    using System.Collections;
    using UnityEngine;

    public class TimedAutoRemover : MonoBehaviour
    {
        [SerializeField]
        private float _removeAfter;

        private void Start()
        {
            this.StartCoroutine(this.WaitForRemoval());
        }

        private IEnumerator WaitForRemoval()
        {
            yield return new WaitForSeconds(this._removeAfter);
            Destroy(this.gameObject);
        }
    }
}

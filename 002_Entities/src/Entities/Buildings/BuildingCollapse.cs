/*
 * Plays a building's collapse. Each fixed step it jitters the building sideways, sinks it and
 * fades it, then deletes the building's grid entry from the default map. SetCollapsingBuilding
 * records the start position, hides the health bar and starts the coroutine. OnDestroy deletes the
 * grid entry if this component goes away before the coroutine has cleared the building reference.
 */
using System.Collections;
using Entities.Components.Bars;
using Maps;
using Placeables;
using UnityEngine;
using Utils;


namespace Entities.Buildings {
    public class BuildingCollapse : MonoBehaviour {
        private const float DownLimit = 0.2f;
        private const float DownSpeed = 0.40f;
        private const float ShakeAmount = 0.03f;
        private const int InitialShakeStall = 20;

        [SerializeField]
        private Building _collapsingBuilding;
        private Vector3 _origin = Vector3.zero;
        private float _downOffset;
        private int _shakeStall;
        

        public void SetCollapsingBuilding(Building collapsingBuilding) {
            _collapsingBuilding = collapsingBuilding;
            _origin = _collapsingBuilding.transform.position;
            _downOffset = 0f;
            _shakeStall = 0;

            if (collapsingBuilding.GetComponent<Healthy>() != null) {
                collapsingBuilding.GetComponent<Healthy>().HideBar();
            }

            StartCoroutine(CollapseEffect());
        }


        private IEnumerator CollapseEffect() {          
            // A zero _origin counts as unset and skips the animation. The loop ends once
            // _downOffset reaches DownLimit, which at 0.40 per second of deltaTime takes about 0.5
            // s.
            while (_origin != Vector3.zero && _collapsingBuilding != null 
                                           && _downOffset < DownLimit) {
                _collapsingBuilding.transform.position = _origin + new Vector3(
                    Random.Range(-ShakeAmount, ShakeAmount), 
                    Random.Range(ShakeAmount, ShakeAmount) - _downOffset,
                    0f );

                // For the first 20 iterations each pass waits one extra fixed step, so the opening
                // shake runs at half pace.
                if (_shakeStall < InitialShakeStall) {
                    _shakeStall++;
                    yield return new WaitForFixedUpdate();           
                }

                float substractOffset = DownSpeed * Time.deltaTime;

                if (_downOffset <= DownLimit) {
                    _downOffset += substractOffset;
                }                

                // Alpha is 1 - 1.5 * offset / 0.2, so an offset of 0.1 gives 0.25 and alpha
                // reaches 0 at about 0.133. The Colored alpha is clamped to at least 0.05.
                _collapsingBuilding.GetComponent<SpriteRenderer>().color = new Color(1,1,1, 1-1.5f*_downOffset/DownLimit);
                _collapsingBuilding.GetComponent<Components.Colored>().SetAlpha(Mathf.Clamp(1-1.5f*_downOffset/DownLimit, 0.05f, 1f));
                    
                yield return new WaitForFixedUpdate();
            }
            yield return new WaitForSeconds(0.1f);
            if (_collapsingBuilding != null) {
                Map.Default.Delete(_collapsingBuilding.GetComponent<GridConfined>());
            }
            _collapsingBuilding = null;
        }


        private void OnDestroy() {
            if (_collapsingBuilding != null && Map.Default != null) {
                Map.Default.Delete(_collapsingBuilding.GetComponent<GridConfined>());
            }
        }
    }
}

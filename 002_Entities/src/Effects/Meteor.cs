/*
 * Drops a projectile onto this object's position. After an optional delay, the projectile appears
 * at _initialOffset from the target. It flies straight at the target while its speed grows each
 * physics step. On arrival it spawns an optional pooled impact effect. The projectile is disabled
 * shortly before its trail would fade out. Each enable of the component starts a new flight.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Effects
{
    public class Meteor : MonoBehaviour {

        [SerializeField] private Transform _projectile;
        [SerializeField] private Vector2 _initialOffset;
        [SerializeField] private float _speed;
        [SerializeField] private float _speedUpRatio;

        [SerializeField] private float _projectileDelay;
        [SerializeField] private TrailRenderer _trailRenderer;
        [SerializeField] private Effects.EffectConfig _impactEffectConfig;

        private float _currentSpped;

        /// <summary>
        /// Hidden until FlyDelayed activates it, so nothing is visible during the delay.
        /// </summary>
        private void Awake()
        {
            _projectile.gameObject.SetActive(false);
            _projectile.transform.position = transform.position;
        }

        private void OnDisable()
        {
            _projectile.gameObject.SetActive(false);
        }

        private void OnEnable()
        {
            StartCoroutine(FlyDelayed());
        }

        private void FixedUpdate()
        {
            if(_projectile.gameObject.activeInHierarchy)
            {
                // 0.1 units counts as arrival; once the projectile is that close this block is
                // skipped, so the impact below fires once per flight.
                if(Vector2.Distance(_projectile.transform.position, transform.position) > 0.1)
                {
                    float step = _currentSpped * Time.fixedDeltaTime;
                    _projectile.transform.position = Vector2.MoveTowards(_projectile.transform.position, transform.position, step);
                    // The speed grows in proportion to itself. For example, with speed 10, ratio
                    // 0.5 and a 0.02 s step, the step covers 0.2 units and the speed becomes 10.1.
                    _currentSpped += _currentSpped * _speedUpRatio * Time.fixedDeltaTime;

                    if (Vector2.Distance(_projectile.transform.position, transform.position) <= 0.1)
                    {
                        if (_impactEffectConfig != null)
                        {
                            var effect = Effects.EffectPool.Default.GetEffect(_impactEffectConfig, transform.position);
                            effect.Play();
                        }

                        // Waits the trail's lifetime minus 0.2 s, so most of the trail has shrunk
                        // before the projectile object is turned off.
                        StartCoroutine(DisableProjectileDelayed(_trailRenderer.time - 0.2f));
                    }
                }
            }
        }

        private IEnumerator FlyDelayed()
        {
            if (_projectileDelay > 0)
            {
                yield return new WaitForSeconds(_projectileDelay);
            }
            _projectile.gameObject.SetActive(true);
            // The speed is reset to its base value on each flight, so speed-up from an earlier
            // flight does not carry over.
            _currentSpped = _speed;
            // Multiplying by Vector2.one turns the position into a 2D vector, so the start point
            // is the target's x and y plus _initialOffset.
            _projectile.transform.position = transform.position * Vector2.one + _initialOffset;
        }

        private IEnumerator DisableProjectileDelayed(float delay)
        {
            yield return new WaitForSeconds(delay);
            _projectile.gameObject.SetActive(false);
        }
    }
}

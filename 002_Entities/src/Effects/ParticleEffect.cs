/*
 * Pooled effect built from a prefab's ParticleSystems. On its root or children it can play a
 * random audio clip, restart all systems and return itself to the pool after AutoReturnTime. It
 * places itself relative to a source, a target or a parent. Scale adjusts emission rates and burst
 * counts from the defaults stored in Awake. Hide stops emission and, if HideFade is set,
 * deactivates the object only after that delay. The pool waits for that before requeuing it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Effects
{
    public class ParticleEffect : Effect
    {
        #region Fields
        
        public float AutoReturnTime;
        public Vector2 Offset;
        public float HideFade;
        
        private Vector3 _offsetPosition;
        /// <summary>
        /// Default emission and burst values, keyed by ParticleSystem instance ID, so Scale always
        /// multiplies the original values and not values it already scaled.
        /// </summary>
        private Dictionary<int, float> _defaultEmmisionRates = new Dictionary<int, float>();
        private Dictionary<int, int> _defaultBurstRates = new Dictionary<int, int>();
        
        private readonly List<AudioClip> _audioClips = new List<AudioClip>();
        private AudioSource _audioSource;

        #endregion

        #region Effect implementation

        public override bool Autoreturns => AutoReturnTime > 0;

        #endregion

        private void Awake()
        {
            var particles = GetAllParticleSystems();
            foreach (var particleSystem in particles)
            {
                // Only systems that emit over time are recorded; systems without a stored value
                // keep their rate when scaled.
                if (particleSystem.emission.rateOverTimeMultiplier > 0)
                {
                    _defaultEmmisionRates[particleSystem.GetInstanceID()] = particleSystem.emission.rateOverTimeMultiplier;
                }

                // Bursts are recorded only for systems with exactly one burst, and Scale changes
                // only that burst.
                if (particleSystem.emission.burstCount == 1)
                {
                    _defaultBurstRates[particleSystem.GetInstanceID()] =
                        (int) particleSystem.emission.GetBurst(0).maxCount;
                }
            }
        }

        public void SetAudioClips(List<AudioClip> audioClips)
        {
            _audioClips.Clear();
            if (audioClips != null)
                _audioClips.AddRange(audioClips);

            // The AudioSource is created or removed to match the clip list, so an effect without
            // clips has no audio component.
            if (_audioClips.Count == 0 && _audioSource != null)
            {
                Destroy(_audioSource);
                _audioSource = null;
            }

            if (_audioClips.Count > 0 && _audioSource == null)
            {
                _audioSource = gameObject.AddComponent<AudioSource>();
                _audioSource.playOnAwake = false;
                _audioSource.volume = Services.SettingsManager.Default.CustomizedSfxImpactVolume;
                _audioSource.rolloffMode = AudioRolloffMode.Linear;
                // A fully 3D sound with linear rolloff: full volume within 10 units, silent beyond
                // 20, and no pitch shift when moving.
                _audioSource.minDistance = 10f;
                _audioSource.maxDistance = 20f;
                _audioSource.spatialBlend = 1f;
                _audioSource.dopplerLevel = 0f;
            }
        }
        
        #region Effect implementation

        public override void Rotate(float angle)
        {
            transform.eulerAngles = new Vector3(0f, 0f, angle);
        }

        public override void Play()
        {
            if (_audioSource != null && _audioClips.Count > 0)
            {
                // Random.Range with int arguments excludes the upper bound, so any clip index can
                // be picked.
                _audioSource.clip = _audioClips[Random.Range(0, _audioClips.Count)];
                // Volume is read again on each play, so changes to the settings apply the next
                // time the effect is used.
                _audioSource.volume = Services.SettingsManager.Default.CustomizedSfxImpactVolume;
                _audioSource.Play();
            }
            
            foreach (var particleSystem in GetAllParticleSystems())
            {
                // Clear removes particles left from an earlier use before the systems start again.
                particleSystem.Clear();
                particleSystem.Play();
            }

            if (AutoReturnTime > 0)
                StartCoroutine(WaitForRemoval());
        }

        public override void Resume()
        {
            // An effect already back in its queue, or without a pool, is not restarted.
            if (EffectPool.Default != null && !EffectPool.Default.IsBackInPool(this))
            {
                foreach (var particleSystem in GetAllParticleSystems())
                {
                    particleSystem.Clear();
                    particleSystem.Play();
                }
            }
        }

        public override void Place(EffectInput input)
        {
            // Points from the end where the effect is shown toward the other end. It stays zero if
            // Display is neither Source nor Target.
            var directionVector = Vector2.zero;
            switch (input.EffectSetup.Display)
            {
                case EffectSetupDisplay.Source:
                {
                    if (input.SourceEntity != null && input.SourceEntity.transform 
                                                   && input.EffectSetup.BindObject)
                        transform.SetParent(input.SourceEntity.transform, false);
                    else
                        transform.position = input.GetSourcePosition();
                    // Example: source (0,0) and target (3,4) give direction (3,4). With
                    // DirectionOffset 1 an unbound effect moves by (0.6,0.8) toward the target.
                    directionVector = input.GetTargetPosition() - input.GetSourcePosition();
                }
                    break;
                case EffectSetupDisplay.Target:
                {
                    if (input.TargetEntity != null && input.TargetEntity.transform
                                                   && input.EffectSetup.BindObject)
                        transform.SetParent(input.TargetEntity.transform, false);
                    else
                        transform.position = input.GetTargetPosition();
                    directionVector = input.GetSourcePosition() - input.GetTargetPosition();
                }
                    break;
            }

            // Normalizing makes DirectionOffset a distance in world units whatever the gap between
            // the two ends.
            transform.localPosition += (Vector3) directionVector.normalized * input.EffectSetup.DirectionOffset;
            // A bound effect takes Offset as its local position under its parent; an unbound one
            // adds Offset to its world position.
            if(input.EffectSetup.BindObject)
                transform.localPosition = Offset;
            else
                transform.position += (Vector3) Offset;
            
            // SignedAngle from up turns the effect to face along the direction; (3,4) gives about
            // -36.87 degrees, a clockwise turn.
            if(input.EffectSetup.Config.Rotated)
                Rotate(Vector2.SignedAngle(Vector2.up, directionVector)); 
        }

        public override void Place(Vector2 position, bool objectBound = false)
        {
            // For a bound effect the local position set next replaces the world position. Callers
            // parent it afterward with worldPositionStays false, so Offset becomes relative to the
            // parent.
            if (objectBound)
            {
                transform.position = position;
                transform.localPosition = Offset;
            }
            else
                transform.position = position + Offset;
        }

        public override void Show()
        {
            // Systems are stopped after activation so that nothing emits until Play restarts them.
            gameObject.SetActive(true);

            foreach (var particleSystem in GetAllParticleSystems())
            {
                particleSystem.Stop();
            }
        }

        public override void Hide()
        {
            var contains = false;
            var allParticleSystem = GetAllParticleSystems();
            foreach (var particleSystem in allParticleSystem)
            {
                if (!particleSystem.isEmitting) continue;
                
                contains = true;
                particleSystem.Stop();
            }

            // The fade delay applies only if something was emitting; otherwise there is nothing to
            // let fade out, and the object is turned off at once.
            if (HideFade > 0  && contains)
            {
                StartCoroutine(WaitForStop());
            }
            else
            {
                gameObject.SetActive(false);
            }
        }

        public override void Scale(Vector3 size)
        {
            transform.localScale = size;

            foreach (var particleSystem in GetAllParticleSystems())
            {
                if (_defaultEmmisionRates.ContainsKey(particleSystem.GetInstanceID()))
                {
                    var em = particleSystem.emission;
                    // Rate uses the smaller axis and the burst the larger one. For a default rate
                    // of 10 and a burst of 5, size (2,3,1) gives rate 20 and burst 15.
                    em.rateOverTimeMultiplier = _defaultEmmisionRates[particleSystem.GetInstanceID()] * System.Math.Min(size.x, size.y);
                }
                
                if (_defaultBurstRates.ContainsKey(particleSystem.GetInstanceID()))
                {
                    var em = particleSystem.emission;
                    var burst = em.GetBurst(0);
                    // Rounded and cast to short, as the burst count is stored as a short.
                    burst.maxCount = (short) Mathf.RoundToInt(_defaultBurstRates[particleSystem.GetInstanceID()] * System.Math.Max(size.x, size.y));
                    em.SetBurst(0, burst);
                }
            }
        }

        public override void OffsetBy(Vector3 offset)
        {
            // The offset replaces the previous one instead of adding to it, since the local
            // position is rebuilt from Offset each time.
            _offsetPosition = offset;

            transform.localPosition = _offsetPosition + (Vector3)Offset;
        }

        #endregion

        #region Coroutines

        private IEnumerator WaitForRemoval()
        {
            yield return new WaitForSeconds(AutoReturnTime);
            // Hands the effect to the pool, which hides it; with HideFade set it is requeued only
            // once the fade-out has finished.
            EffectPool.Default.ReturnEffect(this);
        }

        private IEnumerator WaitForStop()
        {
            yield return new WaitForSeconds(HideFade);
            gameObject.SetActive(false);
        }

        private List<ParticleSystem> GetAllParticleSystems()
        {
            var result = new List<ParticleSystem>();

            var entry = GetComponent<ParticleSystem>();
            if (entry != null)
            {
                result.Add(entry);
            }
            // Child systems are included so a prefab can combine several systems under one effect.
            result.AddRange(GetComponentsInChildren<ParticleSystem>());

            return result;
        }

        #endregion
    }
}

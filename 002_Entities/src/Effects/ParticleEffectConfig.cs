/*
 * Asset that creates particle effects from a prefab holding a ParticleEffect. The clone gets the
 * auto-return time, the offset and the audio clips from this asset.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Effects
{
    [CreateAssetMenu(menuName = "Effect/Particle based")]
    public class ParticleEffectConfig : EffectConfig
    {
        [SerializeField] public GameObject Prefab;
        [SerializeField] public float AutoReturnTime;
        [SerializeField] public Vector2 Offset;
        [SerializeField] public List<AudioClip> AudioClips;
        
        protected override Effect OnCreate()
        {
            // A missing prefab or component is reported with a warning, and no effect is built.
            if (Prefab == null || Prefab.GetComponent<ParticleEffect>() == null)
            {
                Debug.LogWarningFormat("Invalid particle effect config: {0}, prefab is null, or has no ParticleEffect component", name);
                return null;
            }

            var result = Instantiate(Prefab.GetComponent<ParticleEffect>());
            // Stops the first ParticleSystem found in the clone, so the new effect does not start
            // playing on its own when spawned.
            result.GetComponentInChildren<ParticleSystem>().Stop();
            
            result.AutoReturnTime = AutoReturnTime;
            result.Offset = Offset;
            result.SetAudioClips(AudioClips);
            return result;
        }
    }
}

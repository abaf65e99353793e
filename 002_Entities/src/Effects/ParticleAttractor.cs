/*
 * Pulls the live particles of the attached ParticleSystem toward a target each frame, in play mode
 * and in the editor. It reads all particles into a reusable buffer and moves each by the chosen
 * Type. Then it writes them back. The target is TargetTransform if set, otherwise the fixed
 * TargetPostion.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

namespace Effects
{
    [RequireComponent(typeof(ParticleSystem))]
    [ExecuteInEditMode]
    public class ParticleAttractor : MonoBehaviour
    {
        [SerializeField][FormerlySerializedAs("target")] public Transform TargetTransform;
        [SerializeField] public Vector3 TargetPostion;
        [SerializeField] public ParticleAttractorType Type;
        [SerializeField][FormerlySerializedAs("speed")] public float Speed = 5f;
         
        private ParticleSystem _ps;

        /// <summary>
        /// Sized to the system's maxParticles, so GetParticles can return every live particle in
        /// one call.
        /// </summary>
        private ParticleSystem.Particle[] _particles;
        private int _numParticlesAlive;

        // Unity Bindings
        
        void Start() 
        {
            _ps = GetComponent<ParticleSystem>();
            _particles = new ParticleSystem.Particle[_ps.main.maxParticles];
        }

        private void Update()
        {
            // In edit mode Update can run without Start having run, so both cached values are
            // filled in on demand.
            if (_ps == null)
            {
                _ps = GetComponent<ParticleSystem>();
            }
            
            if (_particles == null)
            {
                _particles = new ParticleSystem.Particle[_ps.main.maxParticles];
            }
            
            _numParticlesAlive = _ps.GetParticles(_particles);
            // How far each mode moves per frame. For example, Speed 5 at 50 frames per second
            // gives 0.1.
            float step = Speed * Time.deltaTime;
            var target = TargetTransform == null ? TargetPostion : TargetTransform.position;
            
            switch (Type)
            {
                case ParticleAttractorType.Linear:
                    for (int i = 0; i < _numParticlesAlive; i++)
                    {
                        // LerpUnclamped with step 0.1 covers a tenth of the remaining distance
                        // each frame, so particles slow down as they near the target. A step above
                        // 1 would carry them past it.
                        _particles[i].position = Vector3.LerpUnclamped(_particles[i].position, target, step);
                    }

                    break;
                case ParticleAttractorType.Move:
                    for (int i = 0; i < _numParticlesAlive; i++)
                    {
                        // MoveTowards moves a fixed distance per frame and stops exactly on the
                        // target.
                        _particles[i].position = Vector3.MoveTowards(_particles[i].position, target, step);
                    }

                    break;
                case ParticleAttractorType.Spherical:
                    for (int i = 0; i < _numParticlesAlive; i++)
                    {
                        // Slerp treats both positions as vectors from the world origin, so
                        // particles swing along an arc around the origin instead of moving in a
                        // straight line.
                        _particles[i].position = Vector3.SlerpUnclamped(_particles[i].position, target, step);
                    }

                    break;
                case ParticleAttractorType.Self:
                    // Each particle is pulled toward the next one in the buffer. The last particle
                    // has no successor and stays where it is.
                    for (int i = 0; i < _numParticlesAlive - 1; i++)
                    {
                        _particles[i].position =
                            Vector3.SlerpUnclamped(_particles[i].position, _particles[i + 1].position, step);
                    }

                    break;
                default:
                    // Only the four modes above are handled; any other enum value throws every
                    // frame.
                    throw new ArgumentOutOfRangeException();
            }

            // Passing the live count writes back only the particles read this frame.
            _ps.SetParticles(_particles, _numParticlesAlive);
        }
    }
}

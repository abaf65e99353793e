// Stand-in for the Unity engine: ParticleSystem keeps its settings and play state; no particles are
// simulated or drawn (GetParticles finds none). Modules are views onto the system, as in the engine.
using System;

namespace UnityEngine
{
    public enum ParticleSystemStopBehavior
    {
        StopEmittingAndClear = 0,
        StopEmitting = 1
    }

    public enum ParticleSystemSimulationSpace
    {
        Local = 0,
        World = 1,
        Custom = 2
    }

    public enum ParticleSystemScalingMode
    {
        Hierarchy = 0,
        Local = 1,
        Shape = 2
    }

    public sealed class ParticleSystem : Component
    {
        private readonly MainData _main = new MainData();
        private readonly EmissionData _emission = new EmissionData();
        private bool _playing;
        private bool _paused;
        private float _startTime;

        private sealed class MainData
        {
            public float duration = 5f;
            public bool loop = true;
            public bool prewarm;
            public bool playOnAwake = true;
            public int maxParticles = 1000;
            public float simulationSpeed = 1f;
            public MinMaxCurve startLifetime = new MinMaxCurve(5f);
            public MinMaxCurve startSpeed = new MinMaxCurve(5f);
            public MinMaxCurve startSize = new MinMaxCurve(1f);
            public MinMaxCurve startRotation = new MinMaxCurve(0f);
            public MinMaxCurve startDelay = new MinMaxCurve(0f);
            public MinMaxCurve gravityModifier = new MinMaxCurve(0f);
            public MinMaxGradient startColor = new MinMaxGradient(Color.white);
            public ParticleSystemSimulationSpace simulationSpace = ParticleSystemSimulationSpace.Local;
            public ParticleSystemScalingMode scalingMode = ParticleSystemScalingMode.Local;
            public ParticleSystemStopAction stopAction = ParticleSystemStopAction.None;
        }

        private sealed class EmissionData
        {
            public bool enabled = true;
            public MinMaxCurve rateOverTime = new MinMaxCurve(10f);
            public MinMaxCurve rateOverDistance = new MinMaxCurve(0f);
            public Burst[] bursts = new Burst[0];
        }

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);

        /// <summary>Playing, and (unless looping) its duration has not run out.</summary>
        public bool isPlaying
        {
            get
            {
                if (!_playing || _paused)
                {
                    return false;
                }

                // With no simulated particles, a non-looping system counts as playing until
                // duration plus the largest start lifetime has passed, 5 + 5 = 10 seconds with the
                // defaults; Unity instead keeps it playing until its last particle has died.
                if (!_main.loop && Time.time - _startTime > _main.duration + _main.startLifetime.constantMax)
                {
                    _playing = false;
                }

                return _playing;
            }
        }

        public bool isEmitting => isPlaying && (_main.loop || Time.time - _startTime <= _main.duration);
        public bool isStopped => !_playing && !_paused;
        public bool isPaused => _paused;
        /// <summary>
        /// Always 0 in this stub, since nothing is emitted; Unity reports the number of live
        /// particles.
        /// </summary>
        public int particleCount => 0;
        /// <summary>
        /// A plain stored value that never advances while playing in this stub, unlike Unity, where
        /// it follows the playback position.
        /// </summary>
        public float time { get; set; }
        public uint randomSeed { get; set; }
        public bool useAutoRandomSeed { get; set; } = true;

        public void Play() => Play(true);

        public void Play(bool withChildren)
        {
            if (!_playing || _paused)
            {
                if (!_paused)
                {
                    _startTime = Time.time;
                }

                _playing = true;
                _paused = false;
            }

            if (withChildren)
            {
                ForChildren(ps => ps.Play(false));
            }
        }

        public void Stop() => Stop(true, ParticleSystemStopBehavior.StopEmitting);

        public void Stop(bool withChildren) => Stop(withChildren, ParticleSystemStopBehavior.StopEmitting);

        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            _playing = false;
            _paused = false;
            if (withChildren)
            {
                ForChildren(ps => ps.Stop(false, stopBehavior));
            }
        }

        public void Pause() => Pause(true);

        public void Pause(bool withChildren)
        {
            if (_playing)
            {
                _paused = true;
            }

            if (withChildren)
            {
                ForChildren(ps => ps.Pause(false));
            }
        }

        public void Clear() => Clear(true);

        public void Clear(bool withChildren)
        {
            if (withChildren)
            {
                ForChildren(ps => ps.Clear(false));
            }
        }

        /// <summary>
        /// These overloads only store t in time; withChildren and restart are ignored, and nothing
        /// is simulated, unlike Unity, which advances the system by t seconds.
        /// </summary>
        public void Simulate(float t) => time = t;

        public void Simulate(float t, bool withChildren) => time = t;

        public void Simulate(float t, bool withChildren, bool restart) => time = t;

        /// <summary>
        /// Emits nothing in this stub, whereas Unity spawns count particles at once.
        /// </summary>
        public void Emit(int count)
        {
        }

        public bool IsAlive() => IsAlive(true);

        /// <summary>
        /// Ignores withChildren and just mirrors isPlaying, unlike Unity, where a system is also
        /// alive while any of its particles (or a child's) remain.
        /// </summary>
        public bool IsAlive(bool withChildren) => isPlaying;

        /// <summary>
        /// Always 0 and leaves the array untouched, as the stub holds no particles; Unity copies
        /// the live particles into it.
        /// </summary>
        public int GetParticles(Particle[] particles) => 0;

        public int GetParticles(Particle[] particles, int size) => 0;

        public void SetParticles(Particle[] particles) => SetParticles(particles, particles?.Length ?? 0);

        /// <summary>
        /// Discards the given particles in this stub, where Unity replaces the system's live
        /// particles with them.
        /// </summary>
        public void SetParticles(Particle[] particles, int size)
        {
        }

        private void ForChildren(Action<ParticleSystem> action)
        {
            foreach (var child in GetComponentsInChildren<ParticleSystem>())
            {
                if (child != this)
                {
                    action(child);
                }
            }
        }

        public struct MainModule
        {
            private readonly ParticleSystem _system;

            internal MainModule(ParticleSystem system)
            {
                _system = system;
            }

            private MainData Data => _system._main;

            public float duration { get => Data.duration; set => Data.duration = value; }
            public bool loop { get => Data.loop; set => Data.loop = value; }
            public bool prewarm { get => Data.prewarm; set => Data.prewarm = value; }
            public bool playOnAwake { get => Data.playOnAwake; set => Data.playOnAwake = value; }
            public int maxParticles { get => Data.maxParticles; set => Data.maxParticles = Math.Max(0, value); }
            public float simulationSpeed { get => Data.simulationSpeed; set => Data.simulationSpeed = value; }
            public MinMaxCurve startLifetime { get => Data.startLifetime; set => Data.startLifetime = value; }
            public float startLifetimeMultiplier { get => Data.startLifetime.curveMultiplier; set => Data.startLifetime.curveMultiplier = value; }
            public MinMaxCurve startSpeed { get => Data.startSpeed; set => Data.startSpeed = value; }
            public float startSpeedMultiplier { get => Data.startSpeed.curveMultiplier; set => Data.startSpeed.curveMultiplier = value; }
            public MinMaxCurve startSize { get => Data.startSize; set => Data.startSize = value; }
            public float startSizeMultiplier { get => Data.startSize.curveMultiplier; set => Data.startSize.curveMultiplier = value; }
            public MinMaxCurve startRotation { get => Data.startRotation; set => Data.startRotation = value; }
            public MinMaxCurve startDelay { get => Data.startDelay; set => Data.startDelay = value; }
            public MinMaxCurve gravityModifier { get => Data.gravityModifier; set => Data.gravityModifier = value; }
            public MinMaxGradient startColor { get => Data.startColor; set => Data.startColor = value; }
            public ParticleSystemSimulationSpace simulationSpace { get => Data.simulationSpace; set => Data.simulationSpace = value; }
            public ParticleSystemScalingMode scalingMode { get => Data.scalingMode; set => Data.scalingMode = value; }
            public ParticleSystemStopAction stopAction { get => Data.stopAction; set => Data.stopAction = value; }
        }

        public struct EmissionModule
        {
            private readonly ParticleSystem _system;

            internal EmissionModule(ParticleSystem system)
            {
                _system = system;
            }

            private EmissionData Data => _system._emission;

            public bool enabled { get => Data.enabled; set => Data.enabled = value; }
            public MinMaxCurve rateOverTime { get => Data.rateOverTime; set => Data.rateOverTime = value; }
            public float rateOverTimeMultiplier { get => Data.rateOverTime.curveMultiplier; set => Data.rateOverTime.curveMultiplier = value; }
            public MinMaxCurve rateOverDistance { get => Data.rateOverDistance; set => Data.rateOverDistance = value; }
            public float rateOverDistanceMultiplier { get => Data.rateOverDistance.curveMultiplier; set => Data.rateOverDistance.curveMultiplier = value; }

            public int burstCount
            {
                get => Data.bursts.Length;
                set
                {
                    var result = new Burst[Math.Max(0, value)];
                    Array.Copy(Data.bursts, result, Math.Min(result.Length, Data.bursts.Length));
                    Data.bursts = result;
                }
            }

            public Burst GetBurst(int index) => Data.bursts[index];

            public void SetBurst(int index, Burst burst)
            {
                var result = (Burst[])Data.bursts.Clone();
                result[index] = burst;
                Data.bursts = result;
            }

            public void SetBursts(Burst[] bursts) => Data.bursts = bursts != null ? (Burst[])bursts.Clone() : new Burst[0];

            public void SetBursts(Burst[] bursts, int size)
            {
                var result = new Burst[size];
                Array.Copy(bursts, result, Math.Min(size, bursts.Length));
                Data.bursts = result;
            }

            public int GetBursts(Burst[] bursts)
            {
                var count = Math.Min(bursts.Length, Data.bursts.Length);
                Array.Copy(Data.bursts, bursts, count);
                return count;
            }
        }

        public struct Burst
        {
            public Burst(float time, short count)
            {
                this.time = time;
                minCount = count;
                maxCount = count;
                cycleCount = 1;
                repeatInterval = 0.01f;
                probability = 1f;
            }

            public Burst(float time, short minCount, short maxCount)
            {
                this.time = time;
                this.minCount = minCount;
                this.maxCount = maxCount;
                cycleCount = 1;
                repeatInterval = 0.01f;
                probability = 1f;
            }

            public float time { get; set; }
            public short minCount { get; set; }
            public short maxCount { get; set; }
            public int cycleCount { get; set; }
            public float repeatInterval { get; set; }
            public float probability { get; set; }
            public MinMaxCurve count
            {
                get => new MinMaxCurve(minCount, maxCount);
                set
                {
                    minCount = (short)value.constantMin;
                    maxCount = (short)value.constantMax;
                }
            }
        }

        public struct Particle
        {
            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
            public Vector3 rotation3D { get; set; }
            public float rotation { get; set; }
            public Vector3 angularVelocity3D { get; set; }
            public float angularVelocity { get; set; }
            public float startSize { get; set; }
            public Vector3 startSize3D { get; set; }
            public Color32 startColor { get; set; }
            public float remainingLifetime { get; set; }
            public float startLifetime { get; set; }
            public uint randomSeed { get; set; }
            public Vector3 totalVelocity => velocity;
        }

        public struct MinMaxCurve
        {
            public MinMaxCurve(float constant)
            {
                mode = ParticleSystemCurveMode.Constant;
                constantMin = constant;
                constantMax = constant;
                curveMultiplier = constant;
            }

            public MinMaxCurve(float min, float max)
            {
                mode = ParticleSystemCurveMode.TwoConstants;
                constantMin = min;
                constantMax = max;
                curveMultiplier = max;
            }

            public ParticleSystemCurveMode mode { get; set; }
            public float constantMin { get; set; }
            public float constantMax { get; set; }
            public float curveMultiplier { get; set; }

            public float constant
            {
                get => constantMax;
                set
                {
                    constantMin = value;
                    constantMax = value;
                    curveMultiplier = value;
                }
            }

            public float Evaluate(float time) => constantMax;

            public float Evaluate(float time, float lerpFactor) => constantMin + (constantMax - constantMin) * lerpFactor;

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        public struct MinMaxGradient
        {
            public MinMaxGradient(Color color)
            {
                colorMin = color;
                colorMax = color;
            }

            public MinMaxGradient(Color min, Color max)
            {
                colorMin = min;
                colorMax = max;
            }

            public Color color
            {
                get => colorMax;
                set
                {
                    colorMin = value;
                    colorMax = value;
                }
            }

            public Color colorMin { get; set; }
            public Color colorMax { get; set; }

            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }
    }

    public enum ParticleSystemCurveMode
    {
        Constant = 0,
        Curve = 1,
        TwoCurves = 2,
        TwoConstants = 3
    }

    public enum ParticleSystemStopAction
    {
        None = 0,
        Disable = 1,
        Destroy = 2,
        Callback = 3
    }

    public sealed class ParticleSystemRenderer : Renderer
    {
        public float minParticleSize { get; set; }
        public float maxParticleSize { get; set; } = 0.5f;
        public float sortingFudge { get; set; }
    }
}

// Stand-in for the Unity engine: UnityEngine.Time, advanced by PlayerLoop.Step; timeScale applies as in the engine.
namespace UnityEngine
{
    public static class Time
    {
        private static float _time;
        private static float _deltaTime;
        private static float _timeScale = 1f;
        private static float _levelLoadTime;
        private static bool _inFixedStep;

        public static float time => _inFixedStep ? fixedTime : _time;
        public static float deltaTime => _inFixedStep ? fixedDeltaTime : _deltaTime;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float fixedTime { get; private set; }
        public static float fixedUnscaledTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float smoothDeltaTime { get; private set; }
        public static float maximumDeltaTime { get; set; } = 1f / 3f;
        public static float timeSinceLevelLoad => time - _levelLoadTime;
        public static int frameCount { get; private set; }
        public static int captureFramerate { get; set; }
        public static bool inFixedTimeStep => _inFixedStep;

        /// <summary>Unscaled seconds since start; the sum of the frames' durations, so that runs repeat exactly.</summary>
        public static float realtimeSinceStartup { get; private set; }

        public static float timeScale
        {
            get { return _timeScale; }
            set
            {
                // Only negative values are turned away here, and a value above 100 is stored,
                // unlike Unity, which also turns away values over 100 with this same error.
                if (value < 0f)
                {
                    Debug.LogError("Time.timeScale is out of range. Needs to be between 0 and 100.");
                    return;
                }

                _timeScale = value;
            }
        }

        internal static void BeginFrame(float unscaledDelta)
        {
            frameCount++;
            unscaledDeltaTime = unscaledDelta;
            unscaledTime += unscaledDelta;
            realtimeSinceStartup += unscaledDelta;
            _deltaTime = System.Math.Min(unscaledDelta, maximumDeltaTime) * _timeScale;
            _time += _deltaTime;
            smoothDeltaTime = frameCount == 1 ? _deltaTime : smoothDeltaTime + (_deltaTime - smoothDeltaTime) * 0.2f;
        }

        internal static void BeginFixedStep()
        {
            fixedTime += fixedDeltaTime;
            fixedUnscaledTime += _timeScale > 0f ? fixedDeltaTime / _timeScale : 0f;
            _inFixedStep = true;
        }

        internal static void EndFixedStep()
        {
            _inFixedStep = false;
        }

        internal static void LevelLoaded()
        {
            _levelLoadTime = _time;
        }

        internal static void ResetAll()
        {
            _time = 0f;
            _deltaTime = 0f;
            _timeScale = 1f;
            _levelLoadTime = 0f;
            _inFixedStep = false;
            fixedDeltaTime = 0.02f;
            fixedTime = 0f;
            fixedUnscaledTime = 0f;
            unscaledTime = 0f;
            unscaledDeltaTime = 0f;
            smoothDeltaTime = 0f;
            frameCount = 0;
            realtimeSinceStartup = 0f;
        }
    }
}

// Stand-in for the game engine's Time: scaled and unscaled clocks advanced by EngineLoop.Frame.
using System.Diagnostics;

namespace UnityEngine
{
    public static class Time
    {
        static readonly Stopwatch _clock = Stopwatch.StartNew();
        static float _timeScale = 1f, _deltaTime, _frameDeltaTime;
        static bool _inFixedStep;

        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float fixedTime { get; private set; }
        public static float deltaTime => _inFixedStep ? fixedDeltaTime : _deltaTime;
        public static float unscaledDeltaTime => _frameDeltaTime;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static int frameCount { get; private set; }
        public static float realtimeSinceStartup => (float)_clock.Elapsed.TotalSeconds;
        public static float timeScale
        {
            get => _timeScale;
            set => _timeScale = value < 0f ? 0f : value;
        }

        internal static void BeginFrame(float unscaledDelta)
        {
            frameCount++;
            _frameDeltaTime = unscaledDelta;
            _deltaTime = unscaledDelta * _timeScale;
            unscaledTime += unscaledDelta;
            time += _deltaTime;
        }

        internal static void BeginFixedStep() => _inFixedStep = true;

        internal static void EndFixedStep()
        {
            fixedTime += fixedDeltaTime;
            _inFixedStep = false;
        }

        internal static void Reset()
        {
            time = unscaledTime = fixedTime = _deltaTime = _frameDeltaTime = 0f;
            frameCount = 0;
            _timeScale = 1f;
            fixedDeltaTime = 0.02f;
        }
    }
}

// Stand-in for Unity's UnityEngine.Time (engine not rebuilt): the clock that Engine.Frame advances.
// Game time (time, deltaTime) is scaled by timeScale; realtimeSinceStartup counts the frames' unscaled
// time, so that runs are the same every time.
namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; internal set; }

        public static float deltaTime { get; internal set; }

        public static float smoothDeltaTime => deltaTime;

        public static float unscaledDeltaTime { get; internal set; }

        public static float realtimeSinceStartup { get; internal set; }

        public static int renderedFrameCount { get; internal set; }

        public static float timeScale { get; set; } = 1f;

        public static float fixedDeltaTime { get; set; } = 0.02f;
    }
}

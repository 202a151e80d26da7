// Stand-in for the Unity engine: Time (game time advanced by Host.Frame; realtimeSinceStartup from the real clock).
using System.Diagnostics;

namespace UnityEngine
{
    public class Time
    {
        const float DefaultDelta = 1f / 60f;
        static readonly Stopwatch s_clock = Stopwatch.StartNew();
        static float s_time, s_deltaTime = DefaultDelta, s_levelLoad;
        static int s_frameCount;

        public static float time => s_time;
        public static float deltaTime => s_deltaTime;
        public static float smoothDeltaTime => s_deltaTime;
        public static float timeSinceLevelLoad => s_time - s_levelLoad;
        public static int frameCount => s_frameCount;
        public static float realtimeSinceStartup => (float)s_clock.Elapsed.TotalSeconds;
        public static float captureDeltaTime { get; set; }   // when > 0, each frame advances by this instead of 1/60 s

        internal static void Advance()
        {
            s_deltaTime = captureDeltaTime > 0f ? captureDeltaTime : DefaultDelta;
            s_time += s_deltaTime;
            s_frameCount++;
        }

        internal static void ResetState()
        {
            s_time = 0f; s_levelLoad = 0f; s_frameCount = 0;
            s_deltaTime = captureDeltaTime > 0f ? captureDeltaTime : DefaultDelta;
        }
    }
}

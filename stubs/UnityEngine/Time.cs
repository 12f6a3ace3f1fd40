// Stand-in for the Unity engine: Time, advanced by Engine.Step in fixed frames.
namespace UnityEngine
{
    public static class Time
    {
        internal static double now;        // game time, kept in double so long runs don't drift
        static double unscaledNow;

        public static float time { get { return (float)now; } }

        public static float deltaTime { get; private set; }

        public static float unscaledDeltaTime { get; private set; }

        // FixedUpdate runs once a frame.
        public static float fixedDeltaTime { get { return Engine.FrameTime; } }

        public static int frameCount { get; private set; }

        public static float timeScale { get; set; } = 1f;

        // Frame time too, unscaled, so runs repeat exactly.
        public static float realtimeSinceStartup { get { return (float)unscaledNow; } }

        internal static void Advance(float frame)
        {
            frameCount++;
            unscaledDeltaTime = frame;
            unscaledNow += frame;
            deltaTime = frame * timeScale;
            now += deltaTime;
        }

        internal static void Reset()
        {
            now = unscaledNow = 0;
            deltaTime = unscaledDeltaTime = 0f;
            frameCount = 0;
            timeScale = 1f;
        }
    }
}

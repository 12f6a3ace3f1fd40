// Stand-in for the Unity engine: Time, advanced by Engine.Step in fixed frames.
namespace UnityEngine
{
    public static class Time
    {
        internal static double now;        // game time, kept in double so long runs don't drift

        public static float time { get { return (float)now; } }

        public static float deltaTime { get; private set; }

        public static float unscaledDeltaTime { get; private set; }

        public static int frameCount { get; private set; }

        public static float timeScale { get; set; } = 1f;

        internal static void Advance(float frame)
        {
            frameCount++;
            unscaledDeltaTime = frame;
            deltaTime = frame * timeScale;
            now += deltaTime;
        }

        internal static void Reset()
        {
            now = 0;
            deltaTime = unscaledDeltaTime = 0f;
            frameCount = 0;
            timeScale = 1f;
        }
    }
}

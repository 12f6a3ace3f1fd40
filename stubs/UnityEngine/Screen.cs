// Stand-in for the Unity engine: Screen, the window size and mode (set by the host), and Resolution.
namespace UnityEngine
{
    public struct Resolution
    {
        public int width;
        public int height;
    }

    public static class Screen
    {
        public static int width = 1280;
        public static int height = 720;
        public static bool fullScreen;

        // The display's modes, smallest first, as Unity lists them.
        public static Resolution[] resolutions
        {
            get
            {
                return new Resolution[]
                {
                    new Resolution { width = 1280, height = 720 },
                    new Resolution { width = 1600, height = 900 },
                    new Resolution { width = 1920, height = 1080 },
                };
            }
        }

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreen;
        }
    }
}

// Stand-in for the Unity engine: Application (data folder, platform, quitting).
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        static string _persistentDataPath;

        // Where saves go; the host may set it. Created when first asked for.
        public static string persistentDataPath
        {
            get
            {
                if (_persistentDataPath == null)
                    _persistentDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Game");
                Directory.CreateDirectory(_persistentDataPath);
                return _persistentDataPath;
            }
            set { _persistentDataPath = value; }
        }

        public static bool isPlaying { get { return true; } }

        public static bool runInBackground;

        public static RuntimePlatform platform
        {
            get
            {
                if (OperatingSystem.IsWindows())
                    return RuntimePlatform.WindowsPlayer;
                return OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;
            }
        }

        // Sends OnApplicationQuit to every script once and asks the host to stop (Engine.QuitRequested).
        public static void Quit()
        {
            if (Engine.QuitRequested)
                return;
            Engine.QuitRequested = true;
            foreach (Component c in Engine.live.ToArray())
            {
                if (c is MonoBehaviour && !c.destroyed)
                    Engine.Call(c, "OnApplicationQuit");
            }
        }
    }
}

// Stand-in for the Unity engine: Debug, the log (written to standard output).
using System;

namespace UnityEngine
{
    public static class Debug
    {
        // A release player, not a development build.
        public static bool isDebugBuild { get { return false; } }

        public static void Log(object message) { Console.Out.WriteLine(message); }

        public static void LogWarning(object message) { Console.Out.WriteLine("Warning: " + message); }

        public static void LogError(object message) { Console.Out.WriteLine("Error: " + message); }

        public static void LogException(Exception exception) { Console.Out.WriteLine("Error: " + exception); }
    }
}

// Stand-in for the Unity engine: SceneManager; the host builds each scene's objects in code (sceneBuilder).
using System;

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        // Set by the host: creates the named scene's root objects.
        public static Action<string> sceneBuilder;

        static string pending;

        // Happens at the start of the next frame.
        public static void LoadScene(string sceneName) { pending = sceneName; }

        // Destroys every root object not kept by DontDestroyOnLoad, then builds the new scene (drop: forget it).
        internal static void LoadPending(bool drop = false)
        {
            string name = pending;
            pending = null;
            if (name == null || drop)
                return;
            foreach (GameObject root in Engine.roots.ToArray())
            {
                if (!root.dontDestroy)
                    Engine.DestroyNow(root);
            }
            if (sceneBuilder != null)
                sceneBuilder(name);
        }
    }
}

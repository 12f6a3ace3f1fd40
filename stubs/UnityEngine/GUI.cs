// Stand-in for the Unity engine: GUI, immediate-mode drawing (OnGUI is never called here; nothing is drawn).
namespace UnityEngine
{
    public static class GUI
    {
        public static Color color = Color.white;

        public static void DrawTexture(Rect position, Texture image) { }
    }
}

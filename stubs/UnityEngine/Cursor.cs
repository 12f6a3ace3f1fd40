// Stand-in for the Unity engine: Cursor, the system mouse pointer.
namespace UnityEngine
{
    public static class Cursor
    {
        public static bool visible = true;
    }
}

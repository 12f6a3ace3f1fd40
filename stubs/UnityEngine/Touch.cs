// Stand-in for the Unity engine: Touch and TouchPhase, a finger on a touch screen (none here).
namespace UnityEngine
{
    public enum TouchPhase
    {
        Began,
        Moved,
        Stationary,
        Ended,
        Canceled,
    }

    public struct Touch
    {
        public TouchPhase phase;
        public Vector2 position;
    }
}

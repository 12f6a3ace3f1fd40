// Stand-in for the Unity engine: Collider, Collider2D and BoxCollider2D (shapes only; no physics runs).
namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled = true;
    }

    public class Collider2D : Behaviour
    {
        // The shape's centre relative to the object's position.
        public Vector2 offset;
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(1f, 1f);
    }
}

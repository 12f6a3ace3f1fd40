// Stand-in for the Unity engine: Mesh and MeshFilter (a mesh carries no geometry here).
namespace UnityEngine
{
    public class Mesh : Object { }

    public class MeshFilter : Component
    {
        public Mesh mesh;
    }
}

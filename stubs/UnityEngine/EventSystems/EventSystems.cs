// Stand-in for the Unity engine: the UnityEngine.EventSystems namespace, which the code only imports.
namespace UnityEngine.EventSystems
{
    internal static class Placeholder { }
}

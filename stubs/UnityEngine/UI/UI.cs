// Stand-in for the Unity engine: the UnityEngine.UI namespace, which the code only imports.
namespace UnityEngine.UI
{
    internal static class Placeholder { }
}

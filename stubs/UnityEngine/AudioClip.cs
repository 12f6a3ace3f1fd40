// Stand-in for the Unity engine: AudioClip, a placeholder sound with a name and a length (no samples are loaded).
namespace UnityEngine
{
    public class AudioClip : Object
    {
        internal AudioClip(string name, float length)
        {
            this.name = name;
            this.length = length;
        }

        public float length { get; private set; }

        public int frequency { get { return 44100; } }
    }
}

// Stand-in for the Unity engine: Material and Shader (kept for the code to read back; nothing is drawn).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object { }

    public class Material : Object
    {
        public Shader shader;
        public Color color = Color.white;
        public Texture mainTexture;
        Dictionary<string, Vector4> _vectors = new Dictionary<string, Vector4>();

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            color = source.color;
            mainTexture = source.mainTexture;
            _vectors = new Dictionary<string, Vector4>(source._vectors);
        }

        public void SetVector(string name, Vector4 value) { _vectors[name] = value; }
    }
}

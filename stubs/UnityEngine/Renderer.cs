// Stand-in for the Unity engine: Renderer and MeshRenderer (nothing is drawn; material and bounds are kept).
namespace UnityEngine
{
    public class Renderer : Component
    {
        [SerializeField] Material _material;   // copied by Instantiate, as Unity's serializer keeps it
        bool _ownMaterial;

        // The drawn area around the object's position; the sprite and text renderers set it.
        public Bounds localBounds;

        // Like Unity, reading gives this renderer its own copy of an assigned shared material.
        public Material material
        {
            get
            {
                if (_material == null)
                    _material = new Material((Shader)null);
                else if (!_ownMaterial)
                    _material = new Material(_material);
                _ownMaterial = true;
                return _material;
            }
            set
            {
                _material = value;
                _ownMaterial = false;
            }
        }

        // In world space: localBounds moved to the object's position.
        public Bounds bounds
        {
            get { return new Bounds(transform.position + localBounds.center, localBounds.size); }
        }
    }

    public class MeshRenderer : Renderer { }
}

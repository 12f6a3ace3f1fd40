// Stand-in for the Unity engine: Texture and Texture2D (placeholder images; pixels are kept, never drawn).
namespace UnityEngine
{
    public class Texture : Object
    {
        public int width;
        public int height;
    }

    public class Texture2D : Texture
    {
        Color[] _pixels;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            _pixels = new Color[width * height];
        }

        public void SetPixel(int x, int y, Color color) { _pixels[y * width + x] = color; }

        // Uploads the pixels to the graphics card in Unity; nothing is drawn here.
        public void Apply() { }
    }
}

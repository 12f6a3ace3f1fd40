// Stand-in for the Unity engine: Camera, an orthographic view centred on its transform's position.
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        // Half the view's height in world units.
        public float orthographicSize = 90f;

        // The part of the screen the view covers, 0 to 1 on each axis.
        public Rect rect = new Rect(0f, 0f, 1f, 1f);

        // The first enabled camera in the scene.
        public static Camera main
        {
            get
            {
                foreach (Camera camera in Object.FindObjectsOfType<Camera>())
                {
                    if (camera.enabled)
                        return camera;
                }
                return null;
            }
        }

        public int pixelWidth { get { return (int)(rect.width * Screen.width); } }
        public int pixelHeight { get { return (int)(rect.height * Screen.height); } }

        // Screen pixels (from the bottom left) to world units; z is the distance in front of the camera.
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float unitsPerPixel = 2f * orthographicSize / (rect.height * Screen.height);
            Vector3 cam = transform.position;
            return new Vector3(
                cam.x + (position.x - (rect.x + rect.width / 2f) * Screen.width) * unitsPerPixel,
                cam.y + (position.y - (rect.y + rect.height / 2f) * Screen.height) * unitsPerPixel,
                cam.z + position.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            float pixelsPerUnit = rect.height * Screen.height / (2f * orthographicSize);
            Vector3 cam = transform.position;
            return new Vector3(
                (rect.x + rect.width / 2f) * Screen.width + (position.x - cam.x) * pixelsPerUnit,
                (rect.y + rect.height / 2f) * Screen.height + (position.y - cam.y) * pixelsPerUnit,
                position.z - cam.z);
        }
    }
}

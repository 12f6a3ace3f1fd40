using UnityEngine;

public class EnforceAspectRatio : MonoBehaviour
{
    public Camera MainCamera;
    public float TargetAspect = 16f / 9f;

    private void Start()
    {
        if (null == MainCamera)
        {
            //sanity check
            return;
        }

        float windowaspect = (float)Screen.width / Screen.height;
        float scaleheight = windowaspect / TargetAspect;

        //Now that you've solved for scale, update the viewport.
        Rect rect = MainCamera.rect;

        if (scaleheight < 1f) //if scaleheight < 1f, then the actual window is taller, or equally as tall, as the target viewport.
        {
            rect.width = 1f;
            rect.height = scaleheight;
            rect.x = 0f;
            rect.y = (1f - scaleheight) / 2f;
        }
        else//if scaleheight > 1, the wider window is too wide for the target viewport 
        {
            float scalewidth = 1f / scaleheight;
            rect.width = scalewidth;
            rect.height = 1f;
            rect.x = (1f - scalewidth) / 2f;
            rect.y = 0f;
        }

        MainCamera.rect = rect;
    }
}

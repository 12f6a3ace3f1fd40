/*
 * On start, screens narrower than 2:1 get a taller orthographic view, keeping the visible width at
 * 320 units.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class CameraResize : MonoBehaviour
{
    void Start()
    {
        float targetaspect = (float)Screen.width / Screen.height;
        float minaspect = 2f; //iphone X
        if (targetaspect < minaspect)
        {
            // At 16:9 this gives size 90: half-height 90, half-width 160.
            Camera.main.orthographicSize = 80*minaspect / targetaspect;
        }
    }
}

/*
 * Gives every descendant that has both a `Renderer` and a `RagePixelSprite` its own material
 * running `clipShader`, and passes it a world-space clip rectangle anchored at this object. The
 * rectangle is reapplied in `Start`, on `ApplyClipping`, and from `Update` whenever this object
 * moves or `updateClipping` is set.
 */
using UnityEngine;
using System;

public class ClippingWidget : MonoBehaviour
{
    public Shader clipShader;                                           // Shader to apply to the child sprites' renderers.

    /// <summary>
    /// x and y offset the rectangle's corner from this transform; z and w are its width and height.
    /// </summary>
    public Vector4 clipping;
    public bool updateClipping;

    private Vector3 position;

    // Initialization
	private void Start() 
    {
        RecurseClipping(gameObject);
        position = transform.position;
    }

    public void ApplyClipping()
    {
        RecurseClipping(gameObject);
    }

    private void Update()
    { 
        if (transform.position != position)
        {
            position = transform.position;
            updateClipping = true;
        }
        if (updateClipping)
        {
            updateClipping = false;
            RecurseClipping(gameObject);
        }
    }

    private void RecurseClipping(GameObject go)
    {
        // The shader receives (minX, minY, maxX, maxY): position (10,20) with clipping (1,2,30,40)
        // gives (11,22,41,62).
        Vector4 vec = new Vector4(transform.position.x + clipping.x, transform.position.y + clipping.y, 0, 0);
        vec.z = vec.x + clipping.z;
        vec.w = vec.y + clipping.w;
        GameObject child;
        foreach (Transform childTransform in go.transform)
        {
            child = childTransform.gameObject;
            if (child.GetComponent<Renderer>() != null && child.GetComponent<RagePixelSprite>() != null)
            {
                child.GetComponent<RagePixelSprite>().useCustomMaterial = true;
                // Each pass swaps in a fresh copy of the current material and destroys the old
                // one, so each sprite keeps a material of its own.
                Material oldMaterial = child.GetComponent<Renderer>().material;
                child.GetComponent<Renderer>().material = UnityEngine.Object.Instantiate(oldMaterial);
                Destroy(oldMaterial);
                child.GetComponent<Renderer>().material.shader = clipShader;
                child.GetComponent<Renderer>().material.SetVector("_clipping", vec);
            }
            // Recurses through every child, including those without a renderer, so deeper sprites
            // are clipped too.
            RecurseClipping(child);
        }
    }
}

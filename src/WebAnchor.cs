/*
 * Holds a single offset vector that is set per object in the inspector.
 */
using UnityEngine;

public class WebAnchor : MonoBehaviour
{
	public Vector3 offset;
}

/*
 * Holds a serialized list of scene objects and has no behavior.
 */
using UnityEngine;

public class CutsceneReference : MonoBehaviour
{
    public GameObject[] cutsceneObjects;
}

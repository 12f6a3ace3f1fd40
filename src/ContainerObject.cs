/*
 * Publishes this component and its highlight material through a static field.
 */
using UnityEngine;

public class ContainerObject : MonoBehaviour {

  public static ContainerObject singleton;
  public Material HighlightMaterial;

	void Start () {
    singleton = this;
	}
}

/*
 * An empty component; the attribute allows only one per GameObject.
 */
using UnityEngine;

[DisallowMultipleComponent]
class SteamManager : MonoBehaviour {
	
	
}

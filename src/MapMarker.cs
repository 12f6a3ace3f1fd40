using UnityEngine;

/// <summary>
/// Description: Tracks various map set data as well as show what marker info for menus/UI purposes.
/// </summary>
public class MapMarker : MonoBehaviour 
{
    
    public GameObject set;          //This data is a prefab for the set it's for.
    public string displayName;      //Map Display name for the Set itself.
    public Vector3 displayOffset;   //This is the offset of this prefab to be used in UI displays.
    public bool isGoal;
    //Is this map marker the final destination?
    public GameObject marker;       //Sets the location on the map.
}

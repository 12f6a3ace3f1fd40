// Stand-in for the PlayStation Network data component: only its type is used (a field of SceneManager).
using UnityEngine;

public class SonyPSNDataSystem : MonoBehaviour
{
}

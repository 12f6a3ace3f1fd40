using UnityEngine;

namespace Cerulean.SpawnSystem {
  /// <summary>
  /// Attach to spawned particles intended to both return to a pool and to check if
  /// they aren't DEAD
  /// </summary>
  public class CeruleanSpawnPoolReturnParticle : MonoBehaviour {

    private ParticleSystem  myParts;
    private bool            returnFailed;

    void Start() {
      myParts = GetComponent<ParticleSystem>();
    }

    void Update () {
      if (myParts != null && gameObject.activeSelf && !returnFailed) {
        if (!myParts.IsAlive(true)) {
          CeruleanSpawnPoolOverlord.singleton.returnObjectToPool(gameObject);
          returnFailed = gameObject.activeSelf;
        }
      }
    }
  }
}

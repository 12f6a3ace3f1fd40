using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Cerulean.SpawnSystem {
  public class CeruleanSpawnPoolOverlord : MonoBehaviour {

    public static CeruleanSpawnPoolOverlord singleton;

    public List<CeruleanSpawnPool>  masterPoolList = new List<CeruleanSpawnPool>();
    [HideInInspector]
    public bool                       initialPoolGenerationCompleted;
    [HideInInspector]
    public bool                       poolSystemReady;

    #region Unity Methods

    void Awake() {
      singleton = this;
    }
    void OnDestroy() {
      singleton = null;
    }

    void Start() {
      DontDestroyOnLoad(gameObject);

      if (Application.isPlaying) {
        masterPoolList.ForEach(s => s.setupPoolForRuntime());
        poolSystemReady = true;
      }
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Regenerates the spawn pools in the editor. Clears the pools first.
    /// </summary>
    public void preGenerateSpawnPools() {
      Component[] childGroups = transform.GetComponentsInChildren<CeruleanSpawnPool>();
      int i;
      for (i=0;i<childGroups.Length;i++) {
        removeSpawnPool(childGroups[i] as CeruleanSpawnPool, true);
      }
      masterPoolList.Clear();
      for (i=0;i<childGroups.Length;i++) {
        addSpawnPoolForEditor(childGroups[i] as CeruleanSpawnPool);
      }
    }

    /// <summary>
    /// Generates any prefab spawn pool groups parented to this object in the
    /// inspector.
    /// </summary>
    public IEnumerator generateSpawnPools() {
      if (initialPoolGenerationCompleted) {
        Debug.LogWarning("--- Initial spawn pools already generated.");
        yield break;
      }

      Component[] spawnComponents = transform.GetComponentsInChildren<CeruleanSpawnPool>();
      if (spawnComponents.Length == 0) {
        Debug.LogWarning("--- No spawn pools to generate!");
      } else {
        Debug.Log("--- Found " + spawnComponents.Length + " spawn pools to generate.");
      }

      for (int i=0;i<spawnComponents.Length;i++) {
        yield return StartCoroutine(addSpawnPool(spawnComponents[i] as CeruleanSpawnPool));
      }

      initialPoolGenerationCompleted = true;
    }

    /// <summary>
    /// Runtime method for adding a single spawnpool.  The pool's objects are
    /// generated right after it is added.
    /// </summary>
    /// <param name="inPool">In pool.</param>
    public IEnumerator addSpawnPool(CeruleanSpawnPool inPool) {
      Debug.Log("--- Adding Spawn Pool: " + inPool.poolId);
      masterPoolList.Add(inPool);
      yield return StartCoroutine(inPool.generateObjectPool());
    }

    /// <summary>
    /// Separate singleton add method since the above one is a coroutine (no
    /// good for the editor)
    /// </summary>
    /// <param name="inPool">In pool.</param>
    public void addSpawnPoolForEditor(CeruleanSpawnPool inPool) {
      Debug.Log("--- Adding Spawn Pool: " + inPool.poolId);
      masterPoolList.Add(inPool);
      inPool.generateObjectPoolForEditor();
    }

    public bool doesPoolExist(string inPoolId) {
      return (null != masterPoolList.Find(s => s.poolId == inPoolId));
    }

    /// <summary>
    /// Removes a spawn pool from the singleton and destroys all it's generated objects
    /// not optimized for runtime perfomance!
    /// </summary>
    /// <param name="inPool">In pool.</param>
    /// <param name="keepSpawnPoolObject">If set to <c>true</c> keep spawn pool object.</param>
    public void removeSpawnPool(CeruleanSpawnPool inPool, bool keepSpawnPoolObject = false) {
      masterPoolList.Remove(inPool);
      inPool.clearGeneratedPoolEntries();
      if (!keepSpawnPoolObject) {
        Destroy(inPool.gameObject);
      }
    }

    /// <summary>
    /// Returns the first spawn pool found that has the name specified.
    /// </summary>
    public CeruleanSpawnPool getSpawnPool(string poolId) {
      if (!poolSystemReady) {
        Debug.LogWarning("--- Pool system not yet ready - could cause problems!");
      }
      return masterPoolList.Find(s => s.poolId == poolId);
    }

    # region Get Object Methods

    public GameObject getObjectFromPool(string prefabId) {
      if (!poolSystemReady) {
        Debug.LogWarning("--- Pool system not yet ready - could cause problems!");
      }
      try {
        return masterPoolList.Find(s => s.isObjectMine(prefabId)).getObjFromPool(prefabId);
      } catch {
        Debug.LogError("--- ERROR:: Failed to getObjectFromPool for prefab id " + prefabId);
        return null;
      }
    }

    /// <summary>
    /// Returns an instance of a spawnobject with the prefab id, taken from the
    /// first pool that holds that prefab id. If that pool has no available
    /// instance a new one is generated.
    /// </summary>
    public GameObject getObjectFromPool(string prefabId, Vector3 pos, Quaternion rotation) {
      if (!poolSystemReady) {
        Debug.LogWarning("--- Pool system not yet ready - could cause problems!");
      }
      CeruleanSpawnPool group = masterPoolList.Find(s => s.isObjectMine(prefabId));

      if (group == null) {
        Debug.LogError("--- getObjectFromPool:: failed to find a pool with prefabid " + prefabId);
        return null;
      }
      return group.getObjFromPool(prefabId, pos, rotation);
    }

    /// <summary>
    /// Returns an instance of a spawnobject with the specified prefab, taken from the
    /// first pool that holds that prefab. If that pool has no available
    /// instance a new one is generated.
    /// </summary>
    public GameObject getObjectFromPool(GameObject prefabObject, Vector3 pos, Quaternion rotation) {
      if (!poolSystemReady) {
        Debug.LogWarning("--- Pool system not yet ready - could cause problems!");
      }
      CeruleanSpawnPool group = masterPoolList.Find(s => s.isPrefabMine(prefabObject));

      if (group == null) {
        Debug.LogError("--- getObjectFromPool:: failed to find a pool with prefabObject " + prefabObject.name);
        return null;
      }
      return group.getObjFromPool(prefabObject, pos, rotation);
    }

    public GameObject getObjectFromPool(string poolId, string prefabId) {
      if (!poolSystemReady) {
        Debug.LogWarning("--- Pool system not yet ready - could cause problems!");
      }
      CeruleanSpawnPool thePool = masterPoolList.Find(s => s.poolId == poolId);
      if (thePool == null) {
        Debug.LogError("--- ERROR: No pool could be found with id " + poolId);
        return null;
      }

      return thePool.getObjFromPool(prefabId);
    }

    public GameObject getObjectFromPool(string poolId, GameObject prefab) {
      if (!poolSystemReady) {
        Debug.LogWarning("--- Pool system not yet ready - could cause problems!");
      }
      CeruleanSpawnPool thePool = masterPoolList.Find(s => s.poolId == poolId);
      if (thePool == null) {
        Debug.LogError("--- ERROR: No pool could be found with id " + poolId);
        return null;
      }
      return thePool.getObjFromPool(prefab);
    }

    #endregion

    /// <summary>
    /// Returns an object to the in use pool it came from
    /// </summary>
    /// <param name="inObject">Object to return.</param>
    public void returnObjectToPool(GameObject inObject) {
      if (!poolSystemReady) {
        Debug.LogWarning("--- Pool system not yet ready - could cause problems!");
      }

      if (inObject == null) {
        Debug.LogError("--- returnObjectToPool:: cannot remove a null entry!");
        return;
      }

      foreach(CeruleanSpawnPool thisGroup in masterPoolList) {
        if (thisGroup.isObjectMine(inObject)) {
          thisGroup.returnObjToPool(inObject);
          return;
        }
      }
      Debug.LogError("--- ERROR: No spawn pool could be found to return object " + inObject.name);
      inObject.name = "FAIL";
    }

    #endregion

  }

}

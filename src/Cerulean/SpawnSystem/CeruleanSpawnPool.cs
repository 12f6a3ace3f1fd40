/*
 * Keeps reusable, inactive instances of each entry's prefab parented under this object, and hands
 * them out and takes them back. In the editor, instances are made ahead of time into each entry's
 * serialized availableObjectArray, which grows by one slot per object. At play time,
 * setupPoolForRuntime copies those objects into the runtime available list, and from then on
 * instances move between the runtime available and in-use lists. getObjFromPool reuses the first
 * available instance, or makes a new one if the entry's generationLimit allows it, then activates
 * it. returnObjToPool parks the object under the pool again and deactivates it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Cerulean.SpawnSystem {

  /// <summary>
  /// A spawn pool is a pool of re-usable objects representing one particular prefab.
  /// It includes methods for pulling / getting new objects from the pool and returning
  /// objects to the pool.
  /// When the game starts or is reset (during setup) the spawn pool is populated with
  /// objects.
  /// All spawned objects remain beneath the parent spawn pool in the hierarchy.
  /// One pool should exist for each PREFAB that will be spawned.
  /// That means that for multiple of the same prefab only 1 pool should exist.
  /// It doesn't mean that only 1 pool of that type of prefab object can exist
  /// anywhere in a scene, the user is free to build pools or parent pools and
  /// parent spawn pool objects as they see fit, nested inside of things as
  /// deep as made sense.
  /// </summary>
  public class CeruleanSpawnPool : MonoBehaviour {

    /// <summary>
    /// One entry per prefab, holding the prefab, its id, the generation counts and limit, and the
    /// serialized and runtime instance collections that the methods below read and fill.
    /// </summary>
    [SerializeField]
    public CeruleanSpawnPoolEntry[] entryArray;
    /// <summary>
    /// Identifies this pool in log messages and for callers that search pools by id.
    /// </summary>
    public  string                  poolId   = string.Empty;

    /// <summary>
    /// Both generation methods reset this to false; while it is true, getObjFromPool logs an error
    /// but still carries on.
    /// </summary>
    private bool        poolIsBeingDestroyed;
    /// <summary>
    /// Holds the instance most recently created by either generation method.
    /// </summary>
    private GameObject  newEntry;

    #region Unity Methods

    /// <summary>
    /// Coroutine that creates generationCount instances for each entry that has a prefab, waiting
    /// for the end of a frame after each one so creation is spread over frames; entries with counts
    /// of 3 and 2 take five waits.
    /// </summary>
    public virtual IEnumerator generateObjectPool() {
      Debug.Log("--- Generating Object Pool for " + poolId);
      poolIsBeingDestroyed = false;
      Vector3 genPosition = transform.position;

      foreach(CeruleanSpawnPoolEntry thisEntry in entryArray) {
        if (null == thisEntry.myPrefab) {
          continue;
        }

        GameObject thisPrefab = thisEntry.myPrefab;

        for (int i=0; i<thisEntry.generationCount; i++) {
          newEntry = Instantiate(thisPrefab, genPosition, Quaternion.identity) as GameObject;
          // Deactivated at once, so the object stays dormant until getObjFromPool switches it on.
          newEntry.SetActive(false);

          yield return new WaitForEndOfFrame();

          // Parenting and resetting local position and scale happen after the wait, so every
          // stored object sits at the pool's origin at unit scale, whatever the prefab's own
          // scale.
          newEntry.transform.parent = transform;
          newEntry.transform.localPosition = Vector3.zero;
          newEntry.transform.localScale = Vector3.one;
          // During play this goes to the runtime available list; in edit mode it goes to the
          // serialized array.
          addObjectToEntry(thisEntry, newEntry);
        }
      }

      Debug.Log("--- Spawn pool generated for " + gameObject.name);

      yield return true;
    }

    /// <summary>
    /// Synchronous counterpart of generateObjectPool with no frame waits, for edit-time use; it
    /// returns early when entryArray is null or empty.
    /// </summary>
    public void generateObjectPoolForEditor() {
      Debug.Log("--- Generating Object Pool for " + poolId);
      poolIsBeingDestroyed = false;
      if (entryArray == null || entryArray.Length == 0) {
        return;
      }

      Vector3 genPosition = transform.position;

      foreach(CeruleanSpawnPoolEntry thisEntry in entryArray) {
        if (null == thisEntry.myPrefab) {
          continue;
        }

        GameObject thisPrefab = thisEntry.myPrefab;

        for (int i=0; i<thisEntry.generationCount; i++) {
          newEntry = Instantiate(thisPrefab, genPosition, Quaternion.identity) as GameObject;
          newEntry.SetActive(false);
          newEntry.transform.parent = transform;
          newEntry.transform.localPosition = Vector3.zero;
          newEntry.transform.localScale = Vector3.one;
          addObjectToEntry(thisEntry, newEntry);
        }
      }
      Debug.Log("--- Spawn pool generated for " + gameObject.name);
    }

    /// <summary>
    /// Copies each entry's serialized, pre-generated instances into its runtime available list;
    /// until this has run, getObjFromPool cannot see those objects and instantiates new ones. Each
    /// call appends again without any duplicate check.
    /// </summary>
    public void setupPoolForRuntime() {
      foreach(CeruleanSpawnPoolEntry thisEntry in entryArray) {
        if (thisEntry.availableObjectArray != null && thisEntry.availableObjectArray.Length > 0) {
          foreach(GameObject thisObj in thisEntry.availableObjectArray) {
            thisEntry.runtimeAvailableObjectArray.Add(thisObj);
          }
        }
      }
    }

    /// <summary>
    /// Destroys only the objects held in the serialized arrays, using DestroyImmediate so it also
    /// works outside play mode, then nulls each array; the runtime lists are left as they are.
    /// </summary>
    public void clearGeneratedPoolEntries() {
      if (entryArray == null || entryArray.Length == 0) {
        return;
      }

      foreach(CeruleanSpawnPoolEntry thisEntry in entryArray) {
        if (thisEntry.availableObjectArray != null && thisEntry.availableObjectArray.Length > 0) {
          foreach(GameObject thisObj in thisEntry.availableObjectArray) {
            DestroyImmediate(thisObj);
          }
          thisEntry.availableObjectArray = null;
        }
      }
    }

    /// <summary>
    /// Does the same as clearGeneratedPoolEntries, but only for the entry whose prefab matches
    /// inPrefab.
    /// </summary>
    public void clearPrefabEntriesFromPool(GameObject inPrefab) {
      CeruleanSpawnPoolEntry thisEntry = getEntryWithPrefab(inPrefab);

      if (thisEntry.availableObjectArray != null && thisEntry.availableObjectArray.Length > 0) {
        foreach(GameObject thisObj in thisEntry.availableObjectArray) {
          DestroyImmediate(thisObj);
        }
        thisEntry.availableObjectArray = null;
      }
    }

    /// <summary>
    /// Destroys the serialized objects first and then drops the entries themselves.
    /// </summary>
    public void destroyObjectPool() {
      clearGeneratedPoolEntries();
      entryArray = null;
    }

    /// <summary>
    /// In edit mode the array is rebuilt one slot longer and the object goes in the last slot: a
    /// 3-element array becomes a new 4-element copy with inObj at index 3, and a null array becomes
    /// a 1-element array.
    /// </summary>
    public void addObjectToEntry(CeruleanSpawnPoolEntry thisEntry, GameObject inObj) {
      if (Application.isPlaying) {
        thisEntry.runtimeAvailableObjectArray.Add(inObj);
      } else {
        thisEntry.availableObjectArray = cloneCurrentArray(thisEntry, 1);
        thisEntry.availableObjectArray[thisEntry.availableObjectArray.Length-1] = inObj;
      }

    }

    /// <summary>
    /// Rebuilds the array one slot shorter, keeping every element that is not inObj by reference;
    /// [A,B,C] minus B gives [A,C]. A one-element array becomes null, whichever object is passed.
    /// inObj must be present, because the new array has exactly one fewer slot.
    /// </summary>
    public void removeObjectFromEntry(CeruleanSpawnPoolEntry thisEntry, GameObject inObj) {
      if (thisEntry.availableObjectArray.Length == 1) {
        thisEntry.availableObjectArray = null;
        return;
      }

      GameObject[] grandpoolArray = cloneCurrentArray(thisEntry);
      thisEntry.availableObjectArray = new GameObject[thisEntry.availableObjectArray.Length-1];
      int newCount = 0;
      for (int i=0;i<grandpoolArray.Length;i++) {
        if (!object.ReferenceEquals(grandpoolArray[i], inObj)) {
          thisEntry.availableObjectArray[newCount] = grandpoolArray[i];
          newCount ++;
        }
      }
    }

    /// <summary>
    /// Returns a copy of the entry's serialized array with addEntryCount empty slots at the end; a
    /// null array yields an array of only addEntryCount empty slots.
    /// </summary>
    private GameObject[] cloneCurrentArray(CeruleanSpawnPoolEntry thisEntry, int addEntryCount = 0) {
      if (thisEntry.availableObjectArray == null) {
        GameObject[] newGameArray = new GameObject[addEntryCount];
        return newGameArray;
      }
      GameObject[] resultantArray = new GameObject[thisEntry.availableObjectArray.Length+addEntryCount];
      for (int i=0;i<thisEntry.availableObjectArray.Length;i++) {
        resultantArray[i] = thisEntry.availableObjectArray[i];
      }

      return resultantArray;
    }

    /// <summary>
    /// Linear search that returns the first entry with a matching prefabId; it logs an error and
    /// returns null when none matches.
    /// </summary>
    private CeruleanSpawnPoolEntry getEntryWithPrefabId(string inPrefabId) {
      foreach(CeruleanSpawnPoolEntry thisEntry in entryArray) {
        if (thisEntry.prefabId == inPrefabId) {
          return thisEntry;
        }
      }

      Debug.LogError("--- No entry could be found for inPrefabId " + inPrefabId);
      return null;
    }

    /// <summary>
    /// Matches on prefab equality as Unity defines it, and returns the first hit or null after
    /// logging.
    /// </summary>
    private CeruleanSpawnPoolEntry getEntryWithPrefab(GameObject inPrefab) {
      foreach(CeruleanSpawnPoolEntry thisEntry in entryArray) {
        if (thisEntry.myPrefab == inPrefab) {
          return thisEntry;
        }
      }

      Debug.LogError("--- No entry could be found for inPrefab " + inPrefab.name);
      return null;
    }

    /// <summary>
    /// Keeps each runtime object in exactly one of the two runtime lists as it changes state.
    /// </summary>
    private void flipObjFromAvailableToInUse(CeruleanSpawnPoolEntry entry, GameObject flipThisObj) {
      entry.runtimeAvailableObjectArray.Remove(flipThisObj);
      entry.runtimeInUseObjectArray.Add(flipThisObj);
    }

    private void flipObjFromInUseToAvailable(CeruleanSpawnPoolEntry entry, GameObject flipThisObj) {
      entry.runtimeInUseObjectArray.Remove(flipThisObj);
      entry.runtimeAvailableObjectArray.Add(flipThisObj);
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// All overloads end in the GameObject version below: id overloads resolve the prefab through
    /// getEntryWithPrefabId, Transform overloads use its gameObject, and overloads without a pose
    /// use the world origin and identity rotation.
    /// </summary>
    public GameObject getObjFromPool(string prefabId) {
      return getObjFromPool(getEntryWithPrefabId(prefabId).myPrefab, Vector3.zero, Quaternion.identity);
    }

    public GameObject getObjFromPool(Transform prefabTrans) {
      return getObjFromPool(prefabTrans.gameObject);
    }

    public GameObject getObjFromPool(Transform prefabTrans, Vector3 genPosition, Quaternion genRotation) {
      return getObjFromPool(prefabTrans.gameObject, genPosition, genRotation);
    }

    public GameObject getObjFromPool(string prefabId, Vector3 genPosition, Quaternion genRotation) {
      return getObjFromPool(getEntryWithPrefabId(prefabId).myPrefab, genPosition, genRotation);
    }

    public GameObject getObjFromPool(GameObject targPrefab) {
      return getObjFromPool(targPrefab, Vector3.zero, Quaternion.identity);
    }

    public GameObject getObjFromPool(GameObject targPrefab, Vector3 genPosition, Quaternion genRotation) {
      if (poolIsBeingDestroyed) {
        Debug.LogError("--- ERROR: Attempting to get object from a pool that is being destroyed: " + poolId);
      }
      GameObject resultantObject  = null;
      CeruleanSpawnPoolEntry saveEntry   = getEntryWithPrefab(targPrefab);

      // When nothing is available, a positive generationLimit caps the total held in both lists; a
      // limit of 5 with 0 available and 5 in use returns null. A limit of 0 or less means no cap.
      if (saveEntry.runtimeAvailableObjectArray.Count == 0) {
        if (saveEntry.generationLimit > 0) {
          Debug.Log("--- TOTAL MADE COUNT FOR: " + saveEntry.prefabId + " = " + (saveEntry.runtimeAvailableObjectArray.Count + saveEntry.runtimeInUseObjectArray.Count));
          if (saveEntry.runtimeAvailableObjectArray.Count + saveEntry.runtimeInUseObjectArray.Count >= saveEntry.generationLimit) {
            Debug.LogError("--- Hit generation limit for prefab " + targPrefab.name + " in pool " + poolId);
            return null;
          }
        }

        // A new instance is added to the available list first, so the flip below can move it to
        // in-use just as it moves a reused one; it is not parented under the pool.
        resultantObject = Instantiate(saveEntry.myPrefab, genPosition, genRotation) as GameObject;
        addObjectToEntry(saveEntry, resultantObject);
      } else {
        // Always reuses the first available object.
        resultantObject = saveEntry.runtimeAvailableObjectArray[0];
      }

      flipObjFromAvailableToInUse(saveEntry, resultantObject);
      resultantObject.transform.position = genPosition;
      resultantObject.transform.rotation = genRotation;

      resultantObject.SetActive(true);
      // OnSpawned is sent after activation, and DontRequireReceiver means objects with no handler
      // don't raise an error.
      resultantObject.SendMessage("OnSpawned", SendMessageOptions.DontRequireReceiver);

      return resultantObject;
    }

    public virtual void returnObjToPool(Transform thisTrans) {
      returnObjToPool(thisTrans.gameObject);
    }

    /// <summary>
    /// Looks only in in-use lists, so an object already returned or owned by another pool is logged
    /// and left untouched.
    /// </summary>
    public virtual void returnObjToPool(GameObject thisObj) {
      CeruleanSpawnPoolEntry saveEntry = null;
      foreach(CeruleanSpawnPoolEntry thisEntry in entryArray) {
        if (thisEntry.runtimeInUseObjectArray.Contains(thisObj)) {
          saveEntry = thisEntry;
          break;
        }
      }

      if (saveEntry == null) {
        Debug.LogError("--- ERROR: No in use entry pool could be found for object " + thisObj.name);
        return;
      }

      // The object is reparented and OnDespawned is sent while it is still active; it is then
      // deactivated and made available again.
      thisObj.transform.parent = transform;
      thisObj.transform.localPosition = Vector3.one;
      thisObj.SendMessage("OnDespawned", SendMessageOptions.DontRequireReceiver);

      thisObj.SetActive(false);

      flipObjFromInUseToAvailable(saveEntry, thisObj);
    }

    /// <summary>
    /// Returns the prefab of the first entry with a matching id, or null after logging.
    /// </summary>
    public GameObject getPrefabById(string inId) {
      foreach (CeruleanSpawnPoolEntry entry in entryArray) {
        if (entry.prefabId == inId) {
          return entry.myPrefab;
        }
      }

      Debug.LogError("--- ERROR: No prefab could be found with id " + inId);
      return null;
    }

    public bool isPrefabMine(GameObject inPrefab) {
      foreach (CeruleanSpawnPoolEntry entry in entryArray) {
        if (entry.myPrefab == inPrefab) {
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Checks in-use lists first; an object found only in an available list still counts as owned,
    /// but returnObjToPool will then reject it because it searches in-use lists.
    /// </summary>
    public bool isObjectMine(GameObject inObject) {
      foreach (CeruleanSpawnPoolEntry entry in entryArray) {
        if (entry.runtimeInUseObjectArray.Contains(inObject)) {
          return true;
        }
      }
      foreach (CeruleanSpawnPoolEntry entry in entryArray) {
        if (entry.runtimeAvailableObjectArray.Contains(inObject)) {
          Debug.LogWarning("--- Object " + inObject.GetInstanceID() + " is in " + poolId + " but it's not currently in use!");
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Matches entry prefab ids, not instances, so it reports whether this pool can spawn that id.
    /// </summary>
    public bool isObjectMine(string inObjectId) {
      foreach (CeruleanSpawnPoolEntry entry in entryArray) {
        if (entry.prefabId == inObjectId) {
          return true;
        }
      }
      return false;
    }

    #endregion

  }

}

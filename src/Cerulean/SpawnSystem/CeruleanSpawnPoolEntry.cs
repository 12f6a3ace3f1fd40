/*
 * Serializable pool record for one prefab: how many copies to generate, the limit on extra copies,
 * and runtime lists that track which spawned objects are free and which are taken.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Cerulean.SpawnSystem
{
	/// <summary>
	/// This will be used to store the prefab to spawn, along with it's index in the 
	/// spawn pool dictionary.	
	/// </summary>
	[Serializable]
	public class CeruleanSpawnPoolEntry
	{
		public GameObject myPrefab;

		//pool of objects to spawn
		public int generationCount;

		// how many of new will this allow to be dynamically created
		public int generationLimit;

		public GameObject[] availableObjectArray;
		
		public string prefabId = string.Empty;
		
		//Lists to store the available objects for this pool.
		public List<GameObject> runtimeAvailableObjectArray = new List<GameObject>();

		//Lists to store objects that were taken out of the pool.
		public List<GameObject> runtimeInUseObjectArray = new List<GameObject>();
	}
}

/*
 * A Photon prefab pool that recycles objects instead of creating and destroying them. Start
 * registers each configured prefab by name with a pool of 100. Photon's instantiate requests look
 * up the prefab by id. Unregistered ids are loaded from Resources, cached, and created normally
 * that first time. Later requests for the same id use Spawn.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Game
{
	public class NetworkPool : MonoBehaviour, IPunPrefabPool
	{
		[SerializeField]
		private List<GameObject> _Prefabs;


		private Dictionary<string, GameObject> _PrefabsCache = new Dictionary<string, GameObject>();

		// Use this for initialization
		void Start ()
		{
			foreach (var go in _Prefabs)
			{
				AddPrefab(go, 100);
			}
		}

		public void AddPrefab(GameObject prefab, int count)
		{
			if(prefab == null)
			{
				return;

			}
			// Keys are prefab names. They must equal the ids passed to PhotonNetwork.Instantiate.
			// When names repeat, the first prefab wins and no second pool is created.
			if(_PrefabsCache.ContainsKey(prefab.name))
			{
				return;
			}

			_PrefabsCache[prefab.name] = prefab;

			ObjectPool.CreatePool(prefab, count);
		}

		public GameObject Instantiate(string prefabId, Vector3 position,
		                              Quaternion rotation)
		{
			GameObject prefab;
			if(_PrefabsCache.TryGetValue(prefabId, out prefab))
			{
				return prefab.Spawn(position, rotation);
			}

			prefab = Resources.Load(prefabId, typeof(GameObject)) as GameObject;
			_PrefabsCache[prefabId] = prefab;

			return Instantiate(prefab, position, rotation) as GameObject;
		}

		public void Destroy(GameObject gameObject)
		{
			// Every Photon destroy becomes a Recycle, including for objects that were created by
			// plain Instantiate.
			gameObject.Recycle();
		}

	}
}

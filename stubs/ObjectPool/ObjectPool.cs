// Replacement for the ObjectPool utility (pooled Spawn and Recycle), written from this project's callers.
using System.Collections.Generic;
using UnityEngine;

public static class ObjectPool
{
	// Inactive copies kept for each pooled prefab, and the prefab of each object spawned from a pool.
	private static readonly Dictionary<GameObject, List<GameObject>> _Pooled = new Dictionary<GameObject, List<GameObject>>();
	private static readonly Dictionary<GameObject, GameObject> _Spawned = new Dictionary<GameObject, GameObject>();

	static ObjectPool()
	{
		Host.Resetting += () =>
		{
			_Pooled.Clear();
			_Spawned.Clear();
		};
	}

	public static void CreatePool(GameObject prefab, int count)
	{
		if (_Pooled.ContainsKey(prefab))
		{
			return;
		}
		var list = new List<GameObject>();
		for (int i = 0; i < count; i++)
		{
			var go = Object.Instantiate(prefab);
			go.SetActive(false);
			list.Add(go);
		}
		_Pooled[prefab] = list;
	}

	public static void CreatePool<T>(T prefab, int count) where T : Component
	{
		CreatePool(prefab.gameObject, count);
	}

	private static GameObject Take(GameObject prefab)
	{
		List<GameObject> list;
		if (_Pooled.TryGetValue(prefab, out list))
		{
			while (list.Count > 0)
			{
				var kept = list[list.Count - 1];
				list.RemoveAt(list.Count - 1);
				if (kept != null)
				{
					return kept;
				}
			}
		}
		return Object.Instantiate(prefab);
	}

	private static GameObject Spawn(GameObject prefab, Transform parent, Vector3 position, Quaternion rotation)
	{
		var go = Take(prefab);
		if (parent != null)
		{
			go.transform.SetParent(parent, false);
		}
		else
		{
			go.transform.position = position;
			go.transform.rotation = rotation;
		}
		go.transform.localScale = prefab.transform.localScale;
		go.SetActive(true);
		if (_Pooled.ContainsKey(prefab))
		{
			_Spawned[go] = prefab;
		}
		return go;
	}

	public static GameObject Spawn(this GameObject prefab, Vector3 position, Quaternion rotation)
	{
		return Spawn(prefab, null, position, rotation);
	}

	public static T Spawn<T>(this T prefab, Transform parent) where T : Component
	{
		return Spawn(prefab.gameObject, parent, Vector3.zero, Quaternion.identity).GetComponent<T>();
	}

	public static void Recycle(this GameObject obj)
	{
		GameObject prefab;
		if (!_Spawned.TryGetValue(obj, out prefab))
		{
			Object.Destroy(obj);
			return;
		}
		_Spawned.Remove(obj);
		obj.SetActive(false);
		obj.transform.SetParent(null, false);
		_Pooled[prefab].Add(obj);
	}

	public static void Recycle<T>(this T obj) where T : Component
	{
		Recycle(obj.gameObject);
	}
}

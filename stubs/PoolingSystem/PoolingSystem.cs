// Stand-in for the PoolingSystem asset (InstantiateAPS/DestroyAPS): reuses an inactive pooled object of the
// asked name, or makes a placeholder of that name (through the prefab hook of that name); either is returned active.
using System.Collections.Generic;
using UnityEngine;

public class PoolingSystem : MonoBehaviour
{
	static PoolingSystem made;
	readonly Dictionary<string, List<GameObject>> free = new Dictionary<string, List<GameObject>>();

	public static PoolingSystem Instance
	{
		get
		{
			if (made == null) made = new GameObject("PoolingSystem").AddComponent<PoolingSystem>();
			return made;
		}
	}

	public GameObject InstantiateAPS(string itemType) { return GetPooledItem(itemType); }

	public GameObject GetPooledItem(string itemType)
	{
		List<GameObject> list;
		GameObject item = null;
		if (free.TryGetValue(itemType, out list))
		{
			list.RemoveAll(go => go == null);
			if (list.Count > 0)
			{
				item = list[list.Count - 1];
				list.RemoveAt(list.Count - 1);
			}
		}
		if (item == null)
		{
			item = EngineHost.CreatePlaceholder(itemType);
			EngineHost.Prefab(itemType)?.Invoke(item);
		}
		item.SetActive(true);
		return item;
	}

	internal void Return(GameObject item)
	{
		item.SetActive(false);
		List<GameObject> list;
		if (!free.TryGetValue(item.name, out list)) free[item.name] = list = new List<GameObject>();
		if (!list.Contains(item)) list.Add(item);
	}
}

public static class PoolingSystemExtensions
{
	public static void DestroyAPS(this GameObject item) { PoolingSystem.Instance.Return(item); }
}

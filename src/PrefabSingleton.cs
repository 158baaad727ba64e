using UnityEngine;

/// <summary>
/// Object made from the Resources prefab "Prefabs/" + type name on first use and kept across
/// scenes. The cached reference finds it while it is inactive.
/// </summary>
public class PrefabSingleton<T> : MonoBehaviour where T : MonoBehaviour
{
	static T instance;

	public static T Instance
	{
		get
		{
			if (instance == null)
			{
				GameObject go = Instantiate(Resources.Load<GameObject>("Prefabs/" + typeof(T).Name));
				DontDestroyOnLoad(go);
				instance = go.GetComponent<T>();
			}
			return instance;
		}
	}
}

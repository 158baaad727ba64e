using UnityEngine;

/// <summary>
/// Manager made by code on first use and kept across scenes. While the application quits (or the
/// managers are being torn down) Instance answers null instead of making a new object.
/// </summary>
public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
	static T instance;

	public static T Instance
	{
		get
		{
			if (instance == null && !SingletonState.isQuitting)
			{
				Create();
			}
			return instance;
		}
	}

	/// <summary>
	/// Makes the manager now if it does not exist yet. Scenes call it at start, so it also ends a
	/// previous teardown.
	/// </summary>
	public static void PrepareInstance()
	{
		SingletonState.isQuitting = false;
		if (instance == null)
		{
			Create();
		}
	}

	static void Create()
	{
		instance = FindObjectOfType<T>();
		if (instance == null)
		{
			// Made inactive and cached before Awake runs, so a lookup from inside the new
			// object's own Awake finds it instead of making a second one.
			GameObject go = new GameObject(typeof(T).Name);
			go.SetActive(false);
			instance = go.AddComponent<T>();
			DontDestroyOnLoad(go);
			go.SetActive(true);
		}
	}

	protected void OnApplicationQuit()
	{
		SingletonState.isQuitting = true;
	}

	protected void OnDestroy()
	{
		SingletonState.isQuitting = true;
	}
}

/// <summary>
/// Shared by every Singleton type: once one manager goes, none is made again until a scene starts.
/// </summary>
static class SingletonState
{
	public static bool isQuitting;
}

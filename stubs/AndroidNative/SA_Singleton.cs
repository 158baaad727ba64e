// Stand-in for Stan's Assets Android Native: the singleton base, made on first use and kept across scenes.
using UnityEngine;

public abstract class SA_Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
	static T made;

	public static T instance
	{
		get
		{
			if (made == null)
			{
				GameObject go = new GameObject(typeof(T).Name);
				DontDestroyOnLoad(go);
				made = go.AddComponent<T>();
			}
			return made;
		}
	}

	public static T Instance { get { return instance; } }
}

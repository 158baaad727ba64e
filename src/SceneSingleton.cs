using UnityEngine;

/// <summary>
/// The scene's own object of type T, cached. A reference to a destroyed object reads as null, so
/// the next scene's object is looked up again.
/// </summary>
public class SceneSingleton<T> : MonoBehaviour where T : MonoBehaviour
{
	static T instance;

	public static T Instance
	{
		get
		{
			if (instance == null)
			{
				instance = FindObjectOfType<T>();
			}
			return instance;
		}
	}

	/// <summary>
	/// Caches this object, so it is still found after it deactivates itself.
	/// </summary>
	protected void PrepareInstance()
	{
		instance = this as T;
	}
}

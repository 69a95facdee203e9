using UnityEngine;

/// <summary>
/// Base of the managers that live for the whole game. Instance finds the live component or, on
/// first use, creates a GameObject named after T carrying T and keeps it across scene loads.
/// </summary>
public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
	private static T _instance;

	public static T Instance
	{
		get {
			// A destroyed instance compares equal to null, so a new one is made after it is gone.
			if (_instance == null) {
				GameObject singleton = new GameObject(typeof(T).Name);
				_instance = singleton.AddComponent<T>();
				DontDestroyOnLoad(singleton);
			}
			return _instance;
		}
	}

	/// <summary>
	/// A T placed in a scene (or added before Instance was read) becomes the instance, so Instance
	/// reuses it instead of creating a second one.
	/// </summary>
	protected virtual void Awake()
	{
		if (_instance == null) {
			_instance = this as T;
		}
	}
}

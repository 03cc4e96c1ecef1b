using UnityEngine;

/// <summary>
/// Base of a script that has one instance: the one that woke last, else the one found in the
/// loaded scenes, else a new one on an object of its own.
/// </summary>
public class SingletonBehavior<T> : MonoBehaviour where T : MonoBehaviour {

	private static T _instance;

	public static T Instance {
		get {
			if(_instance == null) {
				_instance = FindObjectOfType<T>();
				if(_instance == null) {
					_instance = new GameObject(typeof(T).Name).AddComponent<T>();
				}
			}
			return _instance;
		}
	}

	protected virtual void Awake() {
		_instance = this as T;
	}
}

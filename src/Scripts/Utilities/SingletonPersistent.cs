/*
 * Gives one shared instance of T that survives scene loads. The instance getter finds an existing
 * T or creates one on a hidden GameObject. Awake keeps the first copy, destroys later ones and
 * sends AdditionalCreation to the kept one.
 */
using UnityEngine;

public class SingletonPersistent<T> : MonoBehaviour where T : Component {
	private static T _instance;
	
	public static T instance {
		get {
			if(_instance == null) {
				_instance = FindObjectOfType(typeof(T)) as T;
                if (_instance == null) {
                    GameObject go = new GameObject();
                    go.hideFlags = HideFlags.HideAndDontSave;
                    _instance = go.AddComponent<T>();
                }
			}
			return _instance;
		}
	}

    public virtual void Awake() {
        DontDestroyOnLoad(gameObject);
        if (_instance == null) {
            _instance = this as T;
            _instance.SendMessage("AdditionalCreation", gameObject, SendMessageOptions.DontRequireReceiver);
        } else if (_instance != this) {
            // A duplicate loses its whole GameObject, not just this component.
            Destroy(gameObject);
        }
    }

    public virtual void AdditionalCreation(GameObject go) {
    }

}

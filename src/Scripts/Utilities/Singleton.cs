/*
 * Base for single-instance components: the latest instance to awake becomes self, instance falls
 * back to a scene search, and subclasses hook OnAwake.
 */
using UnityEngine;

public abstract class Singleton<T> : MonoBehaviour where T : Singleton<T> {

    private static T self;

    public static T GetSelf() {
        return self;
    }

    public static T instance {
        get {
            if (self == null) {
                self = (T)FindObjectOfType(typeof(T));
            }
            return self;
        }
    }

    void Awake() {
        if (self == null) {
            self = this as T;
        } else {
			self = this as T;
        }
		OnAwake();
    }

	protected virtual void OnAwake() {

	}

}

// Engine stand-in: Component, Behaviour and MonoBehaviour (lifecycle state, coroutines, Invoke).
using System;
using System.Collections;

namespace UnityEngine {
	public class Component : Object {
		public GameObject gameObject { get; internal set; }
		public Transform transform => gameObject?.transform;
		public string tag { get => gameObject.tag; set => gameObject.tag = value; }
		internal override string GetName() => gameObject != null ? gameObject.name : base.GetName();
		internal override void SetName(string value) {
			if (gameObject != null) gameObject.name = value; else base.SetName(value);
		}
		/// <summary>
		/// Compares the strings only, so an undefined tag just gives false here, where Unity logs
		/// an error that the tag is not defined.
		/// </summary>
		public bool CompareTag(string tag) => gameObject.tag == tag;

		public T GetComponent<T>() => gameObject.GetComponent<T>();
		public Component GetComponent(Type type) => gameObject.GetComponent(type);
		public Component GetComponent(string type) => gameObject.GetComponent(type);
		public T[] GetComponents<T>() => gameObject.GetComponents<T>();
		public Component[] GetComponents(Type type) => gameObject.GetComponents(type);
		public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
		public T GetComponentInChildren<T>(bool includeInactive) => gameObject.GetComponentInChildren<T>(includeInactive);
		public Component GetComponentInChildren(Type type) => gameObject.GetComponentInChildren(type);
		public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();
		public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObject.GetComponentsInChildren<T>(includeInactive);
		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) => gameObject.GetComponentsInChildren(type, includeInactive);
		public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
		public Component GetComponentInParent(Type type) => gameObject.GetComponentInParent(type);
		public T[] GetComponentsInParent<T>(bool includeInactive = false) => gameObject.GetComponentsInParent<T>(includeInactive);

		public void SendMessage(string methodName) => gameObject.SendMessage(methodName);
		public void SendMessage(string methodName, object value) => gameObject.SendMessage(methodName, value);
		public void SendMessage(string methodName, SendMessageOptions options) => gameObject.SendMessage(methodName, options);
		public void SendMessage(string methodName, object value, SendMessageOptions options) => gameObject.SendMessage(methodName, value, options);
		public void SendMessageUpwards(string methodName) => gameObject.SendMessageUpwards(methodName);
		public void SendMessageUpwards(string methodName, object value) => gameObject.SendMessageUpwards(methodName, value);
		public void SendMessageUpwards(string methodName, SendMessageOptions options) => gameObject.SendMessageUpwards(methodName, options);
		public void SendMessageUpwards(string methodName, object value, SendMessageOptions options) => gameObject.SendMessageUpwards(methodName, value, options);
		public void BroadcastMessage(string methodName) => gameObject.BroadcastMessage(methodName);
		public void BroadcastMessage(string methodName, object value) => gameObject.BroadcastMessage(methodName, value);
		public void BroadcastMessage(string methodName, SendMessageOptions options) => gameObject.BroadcastMessage(methodName, options);
		public void BroadcastMessage(string methodName, object value, SendMessageOptions options) => gameObject.BroadcastMessage(methodName, value, options);

		internal override void DestroyNow() {
			if (this is Transform) {
				Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
				return;
			}
			(this as MonoBehaviour)?.Teardown();
			gameObject?.components.Remove(this);
			destroyed = true;
		}
	}

	public class Behaviour : Component {
		internal bool enabledValue = true;
		public bool enabled {
			get => enabledValue;
			set {
				if (enabledValue == value) return;
				enabledValue = value;
				(this as MonoBehaviour)?.Refresh();
			}
		}
		public bool isActiveAndEnabled => enabledValue && gameObject != null && gameObject.activeInHierarchy;
	}

	public class MonoBehaviour : Behaviour {
		internal bool awoken, enabledCalled, started, tornDown;
		public bool useGUILayout { get; set; } = true;

		// Sends Awake, OnEnable or OnDisable as the object's activation and `enabled` now ask.
		internal void Refresh() {
			if (destroyed || tornDown || gameObject == null || !gameObject.registered || Lifecycle.deferActivation) return;
			if (gameObject.activeInHierarchy && !awoken) {
				awoken = true;
				Messages.Call(this, "Awake");
				if (destroyed || tornDown) return;
			}
			bool active = gameObject.activeInHierarchy;
			bool on = awoken && active && enabledValue;
			if (on && !enabledCalled) {
				enabledCalled = true;
				Messages.Call(this, "OnEnable");
			} else if (!on && enabledCalled) {
				enabledCalled = false;
				Messages.Call(this, "OnDisable");
			}
			if (!active) Coroutines.StopAll(this);
		}

		internal void Teardown() {
			if (tornDown) return;
			tornDown = true;
			if (enabledCalled) {
				enabledCalled = false;
				Messages.Call(this, "OnDisable");
			}
			if (awoken) Messages.Call(this, "OnDestroy");
			Coroutines.StopAll(this);
			Lifecycle.CancelInvoke(this, null);
		}

		public Coroutine StartCoroutine(IEnumerator routine) => StartCoroutine(routine, null);
		public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);
		public Coroutine StartCoroutine(string methodName, object value) {
			var m = Messages.Find(GetType(), methodName, value);
			if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType)) {
				Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
				return null;
			}
			var routine = (IEnumerator)m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { value });
			return StartCoroutine(routine, methodName);
		}
		Coroutine StartCoroutine(IEnumerator routine, string methodName) {
			if (routine == null) return null;
			if (!gameObject.activeInHierarchy) {
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			return Coroutines.Start(this, routine, methodName);
		}
		public void StopCoroutine(IEnumerator routine) => Coroutines.Stop(this, c => c.routine == routine);
		public void StopCoroutine(Coroutine routine) => Coroutines.Stop(this, c => c == routine);
		public void StopCoroutine(string methodName) => Coroutines.Stop(this, c => c.methodName == methodName);
		public void StopAllCoroutines() => Coroutines.StopAll(this);

		public void Invoke(string methodName, float time) => Lifecycle.Invoke(this, methodName, time, -1f);
		public void InvokeRepeating(string methodName, float time, float repeatRate) => Lifecycle.Invoke(this, methodName, time, repeatRate);
		public void CancelInvoke() => Lifecycle.CancelInvoke(this, null);
		public void CancelInvoke(string methodName) => Lifecycle.CancelInvoke(this, methodName);
		public bool IsInvoking() => Lifecycle.IsInvoking(this, null);
		public bool IsInvoking(string methodName) => Lifecycle.IsInvoking(this, methodName);

		public static void print(object message) => Debug.Log(message);
	}
}

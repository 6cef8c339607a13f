// Engine stand-in: GameObject, its components, activation, lookups and messages.
using System;
using System.Collections.Generic;

namespace UnityEngine {
	/// <summary>
	/// GameObject keeps its components in a list that starts with its Transform, adds scene objects
	/// to Live, where the static lookups search, and walks the Transform tree for activation,
	/// component searches, messages and destruction.
	/// </summary>
	public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

	public sealed class GameObject : Object {
		// Every GameObject of the loaded scenes (assets registered as resources are not among them).
		internal static readonly List<GameObject> Live = new List<GameObject>();
		internal readonly List<Component> components = new List<Component>();
		internal bool activeSelfValue = true, dontDestroyOnLoad, isAsset, registered, destroying;
		Transform transformValue;

		/// <summary>
		/// Any string is accepted as a tag here, while Unity throws when a tag is set that is not
		/// defined in the tag manager.
		/// </summary>
		public string tag { get; set; } = "Untagged";
		public int layer { get; set; }
		public bool isStatic { get; set; }
		public Transform transform => transformValue;
		public GameObject gameObject => this;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, true) => Register(this);
		public GameObject(string name, params Type[] components) : this(name) {
			foreach (var t in components) AddComponent(t);
		}
		internal GameObject(string name, bool unregistered) {
			this.name = name;
			transformValue = new Transform();
			transformValue.gameObject = this;
			components.Add(transformValue);
		}

		internal static void Register(GameObject go) {
			if (go.registered) return;
			go.registered = true;
			Live.Add(go);
			foreach (var c in go.components) if (c is MonoBehaviour m) Lifecycle.Add(m);
		}

		public bool activeSelf => activeSelfValue;
		public bool activeInHierarchy {
			get {
				for (Transform t = transformValue; t != null; t = t.parentValue)
					if (!t.gameObject.activeSelfValue || t.gameObject.isAsset) return false;
				return true;
			}
		}
		public void SetActive(bool value) {
			if (activeSelfValue == value) return;
			activeSelfValue = value;
			RefreshTree();
		}
		// Brings every script of this tree in line with its activation: Awake, OnEnable, OnDisable.
		internal void RefreshTree() {
			if (destroyed) return;
			foreach (var c in components.ToArray()) if (c is MonoBehaviour m) m.Refresh();
			foreach (var child in transformValue.children.ToArray()) child.gameObject.RefreshTree();
		}

		public bool CompareTag(string tag) => this.tag == tag;

		public static GameObject Find(string name) {
			if (name == null) return null;
			string[] parts = name.TrimStart('/').Split('/');
			foreach (var go in Live.ToArray()) {
				if (!Alive(go) || go.name != parts[0] || !go.activeInHierarchy) continue;
				if (name.StartsWith("/") && go.transform.parent != null) continue;
				Transform t = go.transform;
				for (int i = 1; i < parts.Length && t != null; i++) t = t.Find(parts[i]);
				if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
			}
			return null;
		}
		public static GameObject FindWithTag(string tag) => FindGameObjectWithTag(tag);
		/// <summary>
		/// With no tag registry, an undefined tag gives null in this stub, unlike Unity, which
		/// throws.
		/// </summary>
		public static GameObject FindGameObjectWithTag(string tag) {
			foreach (var go in Live.ToArray()) if (Alive(go) && go.tag == tag && go.activeInHierarchy) return go;
			return null;
		}
		/// <summary>
		/// An undefined tag gives an empty array in this stub, unlike Unity, which throws.
		/// </summary>
		public static GameObject[] FindGameObjectsWithTag(string tag) {
			var list = new List<GameObject>();
			foreach (var go in Live.ToArray()) if (Alive(go) && go.tag == tag && go.activeInHierarchy) list.Add(go);
			return list.ToArray();
		}

		public static GameObject CreatePrimitive(PrimitiveType type) {
			var go = new GameObject(type.ToString());
			go.AddComponent<MeshFilter>().sharedMesh = Mesh.CreatePrimitiveMesh(type);
			go.AddComponent<MeshRenderer>();
			switch (type) {
				case PrimitiveType.Sphere: go.AddComponent<SphereCollider>(); break;
				case PrimitiveType.Capsule:
				case PrimitiveType.Cylinder: go.AddComponent<CapsuleCollider>(); break;
				case PrimitiveType.Cube: go.AddComponent<BoxCollider>(); break;
				default: go.AddComponent<MeshCollider>(); break;
			}
			return go;
		}

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
		/// <summary>
		/// DisallowMultipleComponent is not checked here, so a second such component is added,
		/// while Unity refuses it and logs an error.
		/// </summary>
		public Component AddComponent(Type type) {
			foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
				if (req.m_Type0 != null && !req.m_Type0.IsAbstract && GetComponent(req.m_Type0) == null) AddComponent(req.m_Type0);
			if (typeof(Transform).IsAssignableFrom(type)) {
				if (!(transformValue is RectTransform) && type == typeof(RectTransform)) ReplaceTransform(type);
				return transformValue;
			}
			var c = (Component)Activator.CreateInstance(type, true);
			Cloner.FillSerializedObjects(c, 0);
			c.gameObject = this;
			components.Add(c);
			if (c is MonoBehaviour m && registered) {
				Lifecycle.Add(m);
				m.Refresh();
			}
			return c;
		}
		// Makes this object's Transform a RectTransform, keeping its place in the hierarchy.
		internal void ReplaceTransform(Type type) {
			var old = transformValue;
			var t = (Transform)Activator.CreateInstance(type, true);
			t.gameObject = this;
			t.localPositionValue = old.localPositionValue;
			t.localRotationValue = old.localRotationValue;
			t.localScaleValue = old.localScaleValue;
			t.parentValue = old.parentValue;
			if (old.parentValue != null) old.parentValue.children[old.parentValue.children.IndexOf(old)] = t;
			t.children.AddRange(old.children);
			foreach (var child in t.children) child.parentValue = t;
			components[components.IndexOf(old)] = t;
			transformValue = t;
			old.destroyed = true;
		}

		public T GetComponent<T>() {
			foreach (var c in components) if (c is T t && Alive(c)) return t;
			return default;
		}
		public Component GetComponent(Type type) {
			foreach (var c in components) if (type.IsInstanceOfType(c) && Alive(c)) return c;
			return null;
		}
		public Component GetComponent(string type) {
			foreach (var c in components) if (Alive(c) && (c.GetType().Name == type || c.GetType().FullName == type)) return c;
			return null;
		}
		public T[] GetComponents<T>() {
			var list = new List<T>();
			foreach (var c in components) if (c is T t && Alive(c)) list.Add(t);
			return list.ToArray();
		}
		public Component[] GetComponents(Type type) {
			var list = new List<Component>();
			foreach (var c in components) if (type.IsInstanceOfType(c) && Alive(c)) list.Add(c);
			return list.ToArray();
		}
		public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
		public T GetComponentInChildren<T>(bool includeInactive) {
			var all = GetComponentsInChildren<T>(includeInactive);
			return all.Length > 0 ? all[0] : default;
		}
		public Component GetComponentInChildren(Type type) => GetComponentInChildren(type, false);
		public Component GetComponentInChildren(Type type, bool includeInactive) {
			var list = new List<Component>();
			Collect(type, includeInactive, list);
			return list.Count > 0 ? list[0] : null;
		}
		public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
		public T[] GetComponentsInChildren<T>(bool includeInactive) {
			var list = new List<Component>();
			Collect(typeof(T), includeInactive, list);
			var result = new T[list.Count];
			for (int i = 0; i < result.Length; i++) result[i] = (T)(object)list[i];
			return result;
		}
		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) {
			var list = new List<Component>();
			Collect(type, includeInactive, list);
			return list.ToArray();
		}
		void Collect(Type type, bool includeInactive, List<Component> list) {
			if (!includeInactive && !activeInHierarchy) return;
			foreach (var c in components) if (type.IsInstanceOfType(c) && Alive(c)) list.Add(c);
			foreach (var child in transformValue.children) if (Alive(child)) child.gameObject.Collect(type, includeInactive, list);
		}
		public T GetComponentInParent<T>() => (T)(object)GetComponentInParent(typeof(T));
		public Component GetComponentInParent(Type type) {
			for (Transform t = transformValue; t != null; t = t.parentValue) {
				if (!t.gameObject.activeInHierarchy) continue;
				var c = t.gameObject.GetComponent(type);
				if (c != null) return c;
			}
			return null;
		}
		public T[] GetComponentsInParent<T>(bool includeInactive = false) {
			var list = new List<T>();
			for (Transform t = transformValue; t != null; t = t.parentValue)
				if (includeInactive || t.gameObject.activeInHierarchy) list.AddRange(t.gameObject.GetComponents<T>());
			return list.ToArray();
		}

		public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
		public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
		public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);
		public void SendMessage(string methodName, object value, SendMessageOptions options) {
			bool received = Messages.Send(this, methodName, value);
			if (!received && options == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}
		public void SendMessageUpwards(string methodName) => SendMessageUpwards(methodName, null, SendMessageOptions.RequireReceiver);
		public void SendMessageUpwards(string methodName, object value) => SendMessageUpwards(methodName, value, SendMessageOptions.RequireReceiver);
		public void SendMessageUpwards(string methodName, SendMessageOptions options) => SendMessageUpwards(methodName, null, options);
		public void SendMessageUpwards(string methodName, object value, SendMessageOptions options) {
			bool received = false;
			for (Transform t = transformValue; t != null; t = t.parentValue) received |= Messages.Send(t.gameObject, methodName, value);
			if (!received && options == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}
		public void BroadcastMessage(string methodName) => BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver);
		public void BroadcastMessage(string methodName, object value) => BroadcastMessage(methodName, value, SendMessageOptions.RequireReceiver);
		public void BroadcastMessage(string methodName, SendMessageOptions options) => BroadcastMessage(methodName, null, options);
		public void BroadcastMessage(string methodName, object value, SendMessageOptions options) {
			bool received = Broadcast(methodName, value);
			if (!received && options == SendMessageOptions.RequireReceiver) Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
		}
		bool Broadcast(string methodName, object value) {
			bool received = Messages.Send(this, methodName, value);
			foreach (var child in transformValue.children.ToArray()) if (Alive(child)) received |= child.gameObject.Broadcast(methodName, value);
			return received;
		}

		internal override void DestroyNow() {
			if (destroyed || destroying) return;
			destroying = true;
			foreach (var c in components.ToArray()) if (c is MonoBehaviour m) m.Teardown();
			foreach (var child in transformValue.children.ToArray()) child.gameObject.DestroyNow();
			transformValue.DetachFromParent();
			destroyed = true;
			foreach (var c in components) c.destroyed = true;
		}
	}
}

// Engine stand-in: Object, Unity's base of all engine objects (fake null, Instantiate, Destroy, Find).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine {
	/// <summary>
	/// Object gives engine objects Unity's fake null, where a destroyed object compares equal to
	/// null. Instantiate builds on Cloner, which copies a GameObject tree, then copies its fields
	/// with references into the tree pointed at the copies, and finally registers the clones and
	/// refreshes their scripts.
	/// </summary>
	[Flags]
	public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }

	public class Object {
		static int nextId;
		int instanceId = ++nextId;
		string objectName = "";
		internal bool destroyed;

		public string name { get => GetName(); set => SetName(value); }
		public HideFlags hideFlags { get; set; }

		internal virtual string GetName() => objectName;
		internal virtual void SetName(string value) => objectName = value;

		public int GetInstanceID() => instanceId;
		public override int GetHashCode() => instanceId;
		public override bool Equals(object other) => other is Object o ? this == o : other == null && !Alive(this);
		public override string ToString() => Alive(this) ? name + " (" + GetType().FullName + ")" : "null";

		internal static bool Alive(Object o) => (object)o != null && !o.destroyed;
		public static implicit operator bool(Object o) => Alive(o);
		public static bool operator ==(Object a, Object b) {
			bool la = Alive(a), lb = Alive(b);
			if (!la || !lb) return la == lb;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) => !(a == b);

		// Hook for types that need a deeper copy than MemberwiseClone when instantiated.
		internal virtual Object CloneObject() => (Object)MemberwiseClone();

		public static Object Instantiate(Object original) => Instantiate(original, null, null);
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Instantiate(original, null, (position, rotation));
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) => Instantiate(original, parent, (position, rotation));
		public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Instantiate((Object)original, position, rotation);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Instantiate((Object)original, position, rotation, parent);

		static Object Instantiate(Object original, Transform parent, (Vector3 pos, Quaternion rot)? pose) {
			if (!Alive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject go = original as GameObject ?? (original as Component)?.gameObject;
			if (go == null) {
				Object copy = original.CloneObject();
				copy.instanceId = ++nextId;
				copy.destroyed = false;
				copy.name = original.name + "(Clone)";
				return copy;
			}
			var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			GameObject clone = Cloner.CloneTree(go, map);
			clone.name = go.name + "(Clone)";
			Transform t = clone.transform;
			Transform st = go.transform;
			if (pose != null) {
				t.SetParent(parent, false);
				t.position = pose.Value.pos;
				t.rotation = pose.Value.rot;
			} else if (st.parent != null) {
				t.position = st.position;
				t.rotation = st.rotation;
				t.localScale = st.lossyScale;
			}
			Cloner.CopyFields(map);
			foreach (var o in map.Values) if (o is GameObject g) GameObject.Register(g);
			clone.RefreshTree();
			return original is GameObject ? clone : (Object)map[original];
		}

		public static void Destroy(Object obj) => Destroy(obj, 0f);
		public static void Destroy(Object obj, float t) {
			if (Alive(obj)) Lifecycle.ScheduleDestroy(obj, t);
		}
		public static void DestroyImmediate(Object obj) => DestroyImmediate(obj, false);
		/// <summary>
		/// allowDestroyingAssets is ignored here, so an asset is destroyed like a scene object,
		/// while Unity refuses to destroy an asset unless it is true.
		/// </summary>
		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) {
			if (Alive(obj)) obj.DestroyNow();
		}
		internal virtual void DestroyNow() => destroyed = true;

		public static void DontDestroyOnLoad(Object target) {
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if (go == null) return;
			if (go.transform.parent != null) {
				Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
				return;
			}
			go.dontDestroyOnLoad = true;
		}

		public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
		public static Object FindObjectOfType(Type type) {
			foreach (var o in Enumerate(type)) return o;
			return null;
		}
		public static T[] FindObjectsOfType<T>() where T : Object {
			var list = new List<T>();
			foreach (var o in Enumerate(typeof(T))) list.Add((T)o);
			return list.ToArray();
		}
		public static Object[] FindObjectsOfType(Type type) {
			var list = new List<Object>();
			foreach (var o in Enumerate(type)) list.Add(o);
			return list.ToArray();
		}
		static IEnumerable<Object> Enumerate(Type type) {
			foreach (var go in GameObject.Live.ToArray()) {
				if (!Alive(go) || !go.activeInHierarchy) continue;
				if (type.IsInstanceOfType(go)) yield return go;
				foreach (var c in go.components.ToArray())
					if (Alive(c) && type.IsInstanceOfType(c)) yield return c;
			}
		}
	}

	// Copies a GameObject tree with its components, then their fields, pointing references at the copies.
	static class Cloner {
		internal static GameObject CloneTree(GameObject src, Dictionary<object, object> map) {
			var go = new GameObject(src.name, true);
			map[src] = go;
			go.tag = src.tag;
			go.layer = src.layer;
			go.isStatic = src.isStatic;
			go.hideFlags = src.hideFlags;
			go.activeSelfValue = src.activeSelf;
			Transform st = src.transform;
			if (st is RectTransform) go.ReplaceTransform(typeof(RectTransform));
			Transform t = go.transform;
			map[st] = t;
			foreach (var c in src.components) {
				if (c is Transform || !Object.Alive(c)) continue;
				var nc = (Component)Activator.CreateInstance(c.GetType(), true);
				nc.gameObject = go;
				go.components.Add(nc);
				map[c] = nc;
			}
			t.localPositionValue = st.localPositionValue;
			t.localRotationValue = st.localRotationValue;
			t.localScaleValue = st.localScaleValue;
			foreach (var child in st.children.ToArray()) {
				if (!Object.Alive(child)) continue;
				var cc = CloneTree(child.gameObject, map);
				cc.transform.parentValue = t;
				t.children.Add(cc.transform);
			}
			return go;
		}

		internal static void CopyFields(Dictionary<object, object> map) {
			foreach (var pair in map) {
				if (!(pair.Key is Component src) || pair.Key is Transform && !(pair.Key is RectTransform)) continue;
				// Every instance field is copied, private and non-serialized ones too, while
				// Unity's Instantiate copies only serialized fields and leaves the rest as the
				// clone's own initializers set them.
				for (Type type = src.GetType(); type != null && type != typeof(MonoBehaviour) && type != typeof(Behaviour) && type != typeof(Component) && type != typeof(Transform); type = type.BaseType)
					foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						f.SetValue(pair.Value, Map(f.GetValue(src), map));
				if (src is Behaviour b) ((Behaviour)pair.Value).enabledValue = b.enabledValue;
			}
		}

		// As Unity's serializer does, a serialized field of the game's own [Serializable] class, or a serialized array or List, is never null.
		internal static void FillSerializedObjects(object target, int depth) {
			if (depth >= 7) return;
			for (Type b = target.GetType(); b != null && b != typeof(object) && b.Assembly != typeof(Object).Assembly; b = b.BaseType)
				foreach (var f in b.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					Type t = f.FieldType;
					Type e = t.IsArray && t.GetArrayRank() == 1 ? t.GetElementType() : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;
					if (e != null && f.GetValue(target) == null && !f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.GetCustomAttribute<SerializeField>() != null)
						&& (e.IsPrimitive || e.IsEnum || e == typeof(string) || typeof(Object).IsAssignableFrom(e) || IsSerializedData(e) || e.IsValueType && (e.Assembly == typeof(Object).Assembly || (e.Attributes & TypeAttributes.Serializable) != 0)))
						f.SetValue(target, t.IsArray ? Array.CreateInstance(e, 0) : Activator.CreateInstance(t));
					if (f.GetValue(target) != null || !IsSerializedData(t) || t.IsAbstract || t.GetConstructor(Type.EmptyTypes) == null) continue;
					if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null || f.IsNotSerialized) continue;
					object value = Activator.CreateInstance(t);
					FillSerializedObjects(value, depth + 1);
					f.SetValue(target, value);
				}
		}

		static bool IsSerializedData(Type t) => t.IsClass && (t.Attributes & TypeAttributes.Serializable) != 0 && !t.Assembly.GetName().Name.StartsWith("System") && !typeof(Delegate).IsAssignableFrom(t) && !typeof(Object).IsAssignableFrom(t);

		static object Map(object value, Dictionary<object, object> map, int depth = 0) {
			if (value == null) return null;
			if (value is Object) return map.TryGetValue(value, out var m) ? m : value;
			if (value is Array a && a.Rank == 1) {
				var copy = (Array)a.Clone();
				if (!a.GetType().GetElementType().IsValueType)
					for (int i = 0; i < copy.Length; i++) copy.SetValue(Map(copy.GetValue(i), map, depth), i);
				return copy;
			}
			Type t = value.GetType();
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) {
				var list = (IList)Activator.CreateInstance(t);
				foreach (var item in (IList)value) list.Add(Map(item, map, depth));
				return list;
			}
			// An instance of the game's own [Serializable] class is serialized data: the clone gets its own copy.
			if (IsSerializedData(t)) {
				if (depth >= 7) return null;
				object copy = RuntimeHelpers.GetUninitializedObject(t);
				for (Type b = t; b != null && b != typeof(object); b = b.BaseType)
					foreach (var f in b.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						f.SetValue(copy, Map(f.GetValue(value), map, depth + 1));
				return copy;
			}
			// Any other reference, such as a Dictionary, is shared with the original here, while
			// Unity does not serialize it and the clone keeps what its own initializers set.
			return value;
		}
	}
}

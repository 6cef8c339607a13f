// Engine stand-in: script messages by reflection, the per-frame calls, Invoke and end-of-frame destruction.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {
	static class Messages {
		const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		static readonly Dictionary<(Type, string), List<MethodInfo>> cache = new Dictionary<(Type, string), List<MethodInfo>>();

		// The script's methods of that name, most derived first (engine base classes excluded).
		static List<MethodInfo> All(Type type, string name) {
			if (cache.TryGetValue((type, name), out var list)) return list;
			list = new List<MethodInfo>();
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
				foreach (var m in t.GetMethods(Flags))
					if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length <= 1) list.Add(m);
			cache[(type, name)] = list;
			return list;
		}

		// The method a message with this argument (null: none) reaches.
		internal static MethodInfo Find(Type type, string name, object arg) {
			foreach (var m in All(type, name)) {
				var ps = m.GetParameters();
				if (ps.Length == 0) return m;
				if (arg == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(arg)) return m;
			}
			return null;
		}

		internal static bool Has(MonoBehaviour mb, string name) {
			foreach (var m in All(mb.GetType(), name)) if (m.GetParameters().Length == 0) return true;
			return false;
		}

		// Calls a parameterless message; exceptions are logged, as Unity does.
		internal static object Call(MonoBehaviour mb, string name) {
			foreach (var m in All(mb.GetType(), name))
				if (m.GetParameters().Length == 0) return Invoke(mb, m, null);
			return null;
		}

		internal static object Invoke(object target, MethodInfo m, object[] args) {
			try {
				return m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null);
			} catch (Exception e) {
				Debug.LogException(e);
				return null;
			}
		}

		internal static bool Send(GameObject go, string name, object arg) {
			if (!Object.Alive(go) || !go.activeInHierarchy) return false;
			bool received = false;
			foreach (var c in go.components.ToArray()) {
				if (!(c is MonoBehaviour mb) || !Object.Alive(mb)) continue;
				var m = Find(mb.GetType(), name, arg);
				if (m == null) continue;
				received = true;
				Invoke(mb, m, m.GetParameters().Length == 0 ? null : new[] { arg });
			}
			return received;
		}
	}

	static class Lifecycle {
		internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		static readonly Dictionary<Type, int> orders = new Dictionary<Type, int>();

		// A script joins the list after those of its execution order or a lower one (DefaultExecutionOrder).
		internal static void Add(MonoBehaviour m) {
			int order = Order(m.GetType()), i = behaviours.Count;
			while (i > 0 && Order(behaviours[i - 1].GetType()) > order) i--;
			behaviours.Insert(i, m);
		}
		static int Order(Type type) {
			if (!orders.TryGetValue(type, out int order))
				orders[type] = order = type.GetCustomAttribute<DefaultExecutionOrder>(true)?.order ?? 0;
			return order;
		}
		// Set while a scene builder runs: Awake/OnEnable wait until the whole scene stands.
		internal static bool deferActivation;
		static readonly List<(Object obj, double time)> pendingDestroy = new List<(Object, double)>();
		class Invocation { public MonoBehaviour owner; public string method; public double time; public float repeat; }
		static readonly List<Invocation> invocations = new List<Invocation>();

		internal static void ScheduleDestroy(Object obj, float t) => pendingDestroy.Add((obj, Time.timeValue + t));

		internal static void RunDestroys() {
			if (pendingDestroy.Count == 0) return;
			var due = new List<Object>();
			pendingDestroy.RemoveAll(p => {
				if (p.time > Time.timeValue) return false;
				due.Add(p.obj);
				return true;
			});
			foreach (var o in due) if (Object.Alive(o)) o.DestroyNow();
		}

		// Start for every enabled script that has not started yet (also those started scripts create).
		internal static void RunStarts() {
			bool any = true;
			while (any) {
				any = false;
				foreach (var mb in behaviours.ToArray()) {
					if (mb.started || !mb.enabledCalled || !Object.Alive(mb)) continue;
					mb.started = true;
					any = true;
					if (Messages.Call(mb, "Start") is System.Collections.IEnumerator routine && mb.gameObject.activeInHierarchy)
						Coroutines.Start(mb, routine, "Start");
				}
			}
		}

		// Update, LateUpdate or FixedUpdate to every started, active and enabled script.
		internal static void Send(string message) {
			foreach (var mb in behaviours.ToArray())
				if (mb.started && mb.enabledCalled && Object.Alive(mb) && Messages.Has(mb, message)) Messages.Call(mb, message);
		}

		// A message with an optional argument to every awake script on an active object.
		internal static void Broadcast(string message, object arg) {
			foreach (var mb in behaviours.ToArray()) {
				if (!mb.awoken || !Object.Alive(mb) || !mb.gameObject.activeInHierarchy) continue;
				var m = Messages.Find(mb.GetType(), message, arg);
				if (m != null) Messages.Invoke(mb, m, m.GetParameters().Length == 0 ? null : new[] { arg });
			}
		}

		internal static void Invoke(MonoBehaviour owner, string method, float time, float repeat) {
			if (Messages.Find(owner.GetType(), method, null) == null) {
				Debug.LogError("Trying to Invoke method: " + owner.GetType().Name + "." + method + " couldn't be called.");
				return;
			}
			invocations.Add(new Invocation { owner = owner, method = method, time = Time.timeValue + time, repeat = repeat });
		}
		internal static void CancelInvoke(MonoBehaviour owner, string method) =>
			invocations.RemoveAll(i => i.owner == (object)owner && (method == null || i.method == method));
		internal static bool IsInvoking(MonoBehaviour owner, string method) =>
			invocations.Exists(i => i.owner == (object)owner && (method == null || i.method == method));

		internal static void RunInvokes() {
			foreach (var i in invocations.ToArray()) {
				if (!invocations.Contains(i) || i.time > Time.timeValue) continue;
				if (!Object.Alive(i.owner)) {
					invocations.Remove(i);
					continue;
				}
				if (i.repeat > 0) i.time += i.repeat;
				else invocations.Remove(i);
				Messages.Call(i.owner, i.method);
			}
		}

		internal static void Compact() {
			behaviours.RemoveAll(b => b.destroyed);
			GameObject.Live.RemoveAll(g => g.destroyed);
		}

		internal static void Clear() {
			behaviours.Clear();
			pendingDestroy.Clear();
			invocations.Clear();
			GameObject.Live.Clear();
			deferActivation = false;
		}
	}
}

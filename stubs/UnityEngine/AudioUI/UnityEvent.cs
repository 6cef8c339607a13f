// Engine stand-in: UnityEvent and UnityAction, events holding their runtime listeners.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events {
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
	public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);
	public delegate void UnityAction<T0, T1, T2, T3>(T0 arg0, T1 arg1, T2 arg2, T3 arg3);

	[Serializable]
	public abstract class UnityEventBase {
		[NonSerialized] List<Delegate> calls = new List<Delegate>();

		protected void Add(Delegate call) {
			if (call != null) Calls().Add(call);
		}

		protected void Remove(Delegate call) {
			Calls().RemoveAll(c => c.Equals(call));
		}

		protected Delegate[] Snapshot() {
			return Calls().ToArray();
		}

		List<Delegate> Calls() {
			return calls ?? (calls = new List<Delegate>());
		}

		public void RemoveAllListeners() {
			Calls().Clear();
		}
	}

	[Serializable]
	public class UnityEvent : UnityEventBase {
		public void AddListener(UnityAction call) { Add(call); }
		public void RemoveListener(UnityAction call) { Remove(call); }
		/// <summary>
		/// Only listeners added with AddListener are called; Unity's UnityEvent also calls the
		/// persistent listeners set up in the Inspector, which this stub does not have.
		/// </summary>
		public void Invoke() {
			foreach (UnityAction c in Snapshot()) c();
		}
	}

	[Serializable]
	public class UnityEvent<T0> : UnityEventBase {
		public void AddListener(UnityAction<T0> call) { Add(call); }
		public void RemoveListener(UnityAction<T0> call) { Remove(call); }
		public void Invoke(T0 arg0) {
			foreach (UnityAction<T0> c in Snapshot()) c(arg0);
		}
	}

	[Serializable]
	public class UnityEvent<T0, T1> : UnityEventBase {
		public void AddListener(UnityAction<T0, T1> call) { Add(call); }
		public void RemoveListener(UnityAction<T0, T1> call) { Remove(call); }
		public void Invoke(T0 arg0, T1 arg1) {
			foreach (UnityAction<T0, T1> c in Snapshot()) c(arg0, arg1);
		}
	}

	[Serializable]
	public class UnityEvent<T0, T1, T2> : UnityEventBase {
		public void AddListener(UnityAction<T0, T1, T2> call) { Add(call); }
		public void RemoveListener(UnityAction<T0, T1, T2> call) { Remove(call); }
		public void Invoke(T0 arg0, T1 arg1, T2 arg2) {
			foreach (UnityAction<T0, T1, T2> c in Snapshot()) c(arg0, arg1, arg2);
		}
	}

	[Serializable]
	public class UnityEvent<T0, T1, T2, T3> : UnityEventBase {
		public void AddListener(UnityAction<T0, T1, T2, T3> call) { Add(call); }
		public void RemoveListener(UnityAction<T0, T1, T2, T3> call) { Remove(call); }
		public void Invoke(T0 arg0, T1 arg1, T2 arg2, T3 arg3) {
			foreach (UnityAction<T0, T1, T2, T3> c in Snapshot()) c(arg0, arg1, arg2, arg3);
		}
	}
}

// Engine stand-in: coroutines, the yield instructions they wait on, AsyncOperation and WWW.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine {
	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction {
		internal readonly float seconds;
		public WaitForSeconds(float seconds) => this.seconds = seconds;
	}
	public sealed class WaitForFixedUpdate : YieldInstruction { }
	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public sealed class Coroutine : YieldInstruction {
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal string methodName;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal bool done;
		internal Coroutines.Phase phase;
		internal int resumeFrame, serial;
		internal double resumeTime;
		internal object waitOn;
	}

	public class AsyncOperation : YieldInstruction {
		public bool isDone { get; internal set; }
		public float progress { get; internal set; }
		public bool allowSceneActivation { get; set; } = true;
		public int priority { get; set; }
	}

	public class WWW : IDisposable {
		readonly byte[] data;
		public WWW(string url) {
			this.url = url;
			string path = url.StartsWith("file://") ? url.Substring(7) : null;
			if (path != null && File.Exists(path)) data = File.ReadAllBytes(path);
			else error = path != null ? "Couldn't open file " + path : "Cannot connect to destination host";
		}
		public string url { get; }
		public string error { get; }
		/// <summary>
		/// Always finished here, while Unity's WWW reports isDone as false, with rising progress,
		/// until its download completes.
		/// </summary>
		public bool isDone => true;
		public float progress => 1f;
		public byte[] bytes => data ?? new byte[0];
		public string text => data == null ? "" : Encoding.UTF8.GetString(data).TrimStart('\uFEFF');
		public MovieTexture movie => new MovieTexture();
		public void Dispose() { }
	}

	static class Coroutines {
		internal enum Phase { Normal, Fixed, EndOfFrame }
		static readonly List<Coroutine> running = new List<Coroutine>();
		static int serials;

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName) {
			var co = new Coroutine { owner = owner, routine = routine, methodName = methodName };
			co.stack.Push(routine);
			running.Add(co);
			Advance(co);
			return co;
		}

		// Runs the coroutine up to its next wait.
		static void Advance(Coroutine co) {
			while (!co.done) {
				IEnumerator top = co.stack.Peek();
				bool moved;
				try {
					moved = top.MoveNext();
				} catch (Exception e) {
					Debug.LogException(e);
					co.done = true;
					return;
				}
				if (co.done) return;
				if (!moved) {
					co.stack.Pop();
					if (co.stack.Count == 0) co.done = true;
					continue;
				}
				object y = top.Current;
				if (y is IEnumerator nested) {
					co.stack.Push(nested);
					continue;
				}
				co.waitOn = y;
				co.phase = y is WaitForFixedUpdate ? Phase.Fixed : y is WaitForEndOfFrame ? Phase.EndOfFrame : Phase.Normal;
				co.serial = ++serials;
				co.resumeFrame = Time.frameCount + 1;
				co.resumeTime = y is WaitForSeconds w ? Time.timeValue + w.seconds : 0;
				return;
			}
		}

		internal static void Resume(Phase phase) {
			int limit = serials;
			foreach (var co in running.ToArray()) {
				if (co.done || co.phase != phase || co.serial > limit) continue;
				if (!Object.Alive(co.owner) || co.owner.tornDown) {
					co.done = true;
					continue;
				}
				if (phase == Phase.Normal) {
					if (Time.frameCount < co.resumeFrame || Time.timeValue < co.resumeTime) continue;
					if (co.waitOn is Coroutine c && !c.done) continue;
					if (co.waitOn is AsyncOperation op && !op.isDone) continue;
				}
				Advance(co);
			}
			running.RemoveAll(c => c.done);
		}

		internal static void Stop(MonoBehaviour owner, Predicate<Coroutine> match) {
			foreach (var co in running) if (co.owner == (object)owner && match(co)) co.done = true;
		}
		internal static void StopAll(MonoBehaviour owner) => Stop(owner, c => true);
		internal static void Clear() => running.Clear();
	}
}

// Engine stand-in: Resources (what the Host registered, else text files beside the program) and TextAsset.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine {
	public class TextAsset : Object {
		readonly byte[] data;
		public TextAsset() : this("") { }
		public TextAsset(string text) => data = Encoding.UTF8.GetBytes(text ?? "");
		internal TextAsset(byte[] bytes, string name) {
			data = bytes;
			this.name = name;
		}
		public string text => Encoding.UTF8.GetString(data).TrimStart('\uFEFF');
		public byte[] bytes => data;
		public override string ToString() => text;
	}

	public static class Resources {
		internal static readonly Dictionary<string, Object> registered = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
		static readonly Dictionary<string, TextAsset> files = new Dictionary<string, TextAsset>(StringComparer.OrdinalIgnoreCase);

		static string Normalize(string path) => path.Replace('\\', '/').Trim('/');

		public static Object Load(string path) => Load(path, typeof(Object));
		public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
		public static Object Load(string path, Type systemTypeInstance) {
			string key = Normalize(path);
			if (registered.TryGetValue(key, out var obj)) {
				if (systemTypeInstance.IsInstanceOfType(obj)) return obj;
				if (obj is GameObject go && typeof(Component).IsAssignableFrom(systemTypeInstance)) return go.GetComponent(systemTypeInstance);
				return null;
			}
			if (!systemTypeInstance.IsAssignableFrom(typeof(TextAsset))) return null;
			if (files.TryGetValue(key, out var cached)) return cached;
			string dir = Path.Combine(AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(key) ?? "");
			if (!Directory.Exists(dir)) return null;
			string file = Directory.GetFiles(dir, Path.GetFileName(key) + ".*").Where(f => !f.EndsWith(".meta")).OrderBy(f => f).FirstOrDefault();
			if (file == null) return null;
			return files[key] = new TextAsset(File.ReadAllBytes(file), Path.GetFileName(key));
		}

		// The registered assets of the type under the folder `path` (MoonSharp's Unity script loader asks for its scripts so).
		public static Object[] LoadAll(string path, Type systemTypeInstance) {
			// Only registered assets are searched here in this stub, not the text files that Load
			// finds beside the program, unlike Unity, which loads every asset of the type in that
			// Resources folder.
			string folder = Normalize(path) + "/";
			return registered.Where(r => r.Key.StartsWith(folder, StringComparison.OrdinalIgnoreCase) && systemTypeInstance.IsInstanceOfType(r.Value)).Select(r => r.Value).ToArray();
		}

		/// <summary>
		/// This stub unloads nothing and hands back an operation that is already done, unlike
		/// Unity, which frees unreferenced assets over the following frames.
		/// </summary>
		public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation { progress = 1f, isDone = true };

		// A GameObject registered here becomes an asset: out of the loaded objects, not updated, not destroyed by loads.
		internal static void Register(string path, Object obj) {
			registered[Normalize(path)] = obj;
			GameObject go = obj as GameObject ?? (obj as Component)?.gameObject;
			if (go == null) return;
			go.isAsset = true;
			MarkAsset(go);
		}
		static void MarkAsset(GameObject go) {
			go.registered = false;
			GameObject.Live.Remove(go);
			foreach (var c in go.components) if (c is MonoBehaviour m) Lifecycle.behaviours.Remove(m);
			foreach (var child in go.transform.children) MarkAsset(child.gameObject);
		}
	}
}
